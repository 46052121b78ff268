// Stand-in for the maker's "ServerZero" monitoring server (server side of stubs/MakerLibs/ServerZero/CLS_ServerZeroClient):
// listens on 127.0.0.1, keeps the clients that register ("HELLO|Id|Module|Name|Alias|Description|Monitorable"), asks a
// client with "REQ|Id|Tipo|Data" and waits for its "RES|Id|OK|Description|Data". Fields are Uri-escaped, one message a line.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ServerZeroStandIn
{
    /// <summary>
    /// Registration begins when a connection sends HELLO: Atender, on that connection's own thread,
    /// adds a ClienteRegistrado carrying the connection's writer to a locked list and raises
    /// Registrado. Preguntar finds a registered client by Id and writes a REQ under a new Guid. It
    /// then waits on a BlockingCollection kept under that Guid until the connection's thread adds
    /// the RES bearing the same Id, or until the timeout passes. When BYE arrives or the connection
    /// ends, the client is removed and Desconectado fires, and Stop closes the listener and every
    /// client connection.
    /// </summary>
    public class ClienteRegistrado
    {
        public string Id, Module, Name, Alias, Description;
        public bool Monitorable;
        internal StreamWriter Writer;
        internal TcpClient Tcp;
    }

    public class Respuesta
    {
        public string Id, Description, Data;
        public bool OK;
    }

    public class ServidorServerZero
    {
        private readonly TcpListener _listener;
        private readonly List<ClienteRegistrado> _clientes = new List<ClienteRegistrado>();
        private readonly ConcurrentDictionary<string, BlockingCollection<Respuesta>> _esperas = new ConcurrentDictionary<string, BlockingCollection<Respuesta>>();

        public event Action<ClienteRegistrado> Registrado;
        public event Action<ClienteRegistrado> Desconectado;

        public ServidorServerZero(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public List<ClienteRegistrado> Clientes
        {
            get { lock (_clientes) return _clientes.ToList(); }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Aceptar) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
            foreach (var c in Clientes) c.Tcp.Close();
        }

        /// <summary>Sends a request of the given type to the client and waits for its answer (null on timeout).</summary>
        public Respuesta Preguntar(string clientId, int tipo, string data, int timeoutMs)
        {
            var cliente = Clientes.FirstOrDefault(c => c.Id == clientId);
            if (cliente == null) return null;
            var id = Guid.NewGuid().ToString();
            var espera = _esperas.GetOrAdd(id, _ => new BlockingCollection<Respuesta>());
            try
            {
                lock (cliente.Writer) cliente.Writer.WriteLine(Linea("REQ", id, tipo.ToString(), data));
                return espera.TryTake(out var r, timeoutMs) ? r : null;
            }
            finally { _esperas.TryRemove(id, out _); }
        }

        private void Aceptar()
        {
            try
            {
                while (true)
                {
                    var tcp = _listener.AcceptTcpClient();
                    new Thread(() => Atender(tcp)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Atender(TcpClient tcp)
        {
            ClienteRegistrado cliente = null;
            try
            {
                var stream = tcp.GetStream();
                var reader = new StreamReader(stream, Encoding.UTF8);
                var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var f = Array.ConvertAll(line.Split('|'), Uri.UnescapeDataString);
                    switch (f[0])
                    {
                        case "HELLO":
                            cliente = new ClienteRegistrado
                            {
                                Id = f[1], Module = f[2], Name = f[3], Alias = f[4], Description = f[5],
                                Monitorable = bool.Parse(f[6]), Writer = writer, Tcp = tcp
                            };
                            lock (_clientes) _clientes.Add(cliente);
                            Registrado?.Invoke(cliente);
                            break;
                        case "RES":
                            if (_esperas.TryGetValue(f[1], out var espera))
                                espera.Add(new Respuesta { Id = f[1], OK = bool.Parse(f[2]), Description = f[3], Data = f[4] });
                            break;
                        case "BYE":
                            return;
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                tcp.Close();
                if (cliente != null)
                {
                    lock (_clientes) _clientes.Remove(cliente);
                    Desconectado?.Invoke(cliente);
                }
            }
        }

        private static string Linea(params string[] campos)
        {
            return string.Join("|", Array.ConvertAll(campos, c => Uri.EscapeDataString(c ?? "")));
        }
    }
}
