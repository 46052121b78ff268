// Stand-in for the maker's LORVAVEX.PROCNASA.BusinessLayer.CLS_ServerZeroClient (the "ServerZero" monitoring server's
// client). A small TCP client: it registers with the server, answers the server's requests through OnResquest and
// SendResponse, and disconnects. Wire format (one line per message, fields separated by '|', each field
// Uri-escaped): client -> server "HELLO|Id|Module|Name|Alias|Description|Monitorable", "RES|Id|OK|Description|Data",
// "BYE"; server -> client "REQ|Id|RequestType(int)|Data". stubs/ServerZeroStandIn is the server side.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LORVAVEX.PROCNASA.BusinessLayer
{
    public class CLS_ServerZeroClient
    {
        public delegate void ServerZeroRequestHandler(CLS_ServerZeroClient sender, Request e);

        public event ServerZeroRequestHandler OnResquest;

        public enum eRequestType
        {
            Ping = 0,
            RequestFedBack = 1
        }

        public class Client_Info
        {
            public string Id { get; set; }
            public string Module { get; set; }
            public string Name { get; set; }
            public string Alias { get; set; }
            public string Description { get; set; }
            public bool Monitorable { get; set; }
        }

        public class Request
        {
            public string Id { get; set; }
            public eRequestType ResquestType { get; set; }
            public string Data { get; set; }
        }

        public class Response
        {
            public Response() { Id = Guid.NewGuid().ToString(); }
            public Response(string id) { Id = id; }
            public string Id { get; set; }
            public bool OK { get; set; }
            public string Description { get; set; }
            public string Data { get; set; }
        }

        private readonly Client_Info _info;
        private TcpClient _tcp;
        private StreamWriter _writer;
        private Thread _reader;
        private readonly object _lock = new object();

        public CLS_ServerZeroClient(Client_Info info)
        {
            _info = info;
        }

        public void Connect(string host, int port, int timeoutMs)
        {
            var tcp = new TcpClient();
            var ar = tcp.BeginConnect(host, port, null, null);
            if (!ar.AsyncWaitHandle.WaitOne(timeoutMs))
            {
                tcp.Close();
                throw new TimeoutException($"No fue posible conectar con {host}:{port}");
            }
            try
            {
                tcp.EndConnect(ar);
            }
            catch
            {
                tcp.Close();
                throw;
            }
            _tcp = tcp;
            var stream = tcp.GetStream();
            _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            Send("HELLO", _info.Id, _info.Module, _info.Name, _info.Alias, _info.Description, _info.Monitorable.ToString());
            var reader = new StreamReader(stream, Encoding.UTF8);
            _reader = new Thread(() => ReadLoop(reader)) { IsBackground = true, Name = "ServerZeroClient" };
            _reader.Start();
        }

        public void SendResponse(Response response)
        {
            Send("RES", response.Id, response.OK.ToString(), response.Description, response.Data);
        }

        public void Disconnect()
        {
            var tcp = _tcp;
            try { Send("BYE"); }
            finally
            {
                _tcp = null;
                tcp?.Close();
            }
        }

        private void Send(params string[] fields)
        {
            if (_tcp == null) throw new InvalidOperationException("El cliente no está conectado");
            var line = string.Join("|", Array.ConvertAll(fields, f => Uri.EscapeDataString(f ?? "")));
            lock (_lock) { _writer.WriteLine(line); }
        }

        private void ReadLoop(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var f = Array.ConvertAll(line.Split('|'), Uri.UnescapeDataString);
                    if (f[0] != "REQ" || f.Length < 4) continue;
                    var request = new Request { Id = f[1], ResquestType = (eRequestType)int.Parse(f[2]), Data = f[3] };
                    OnResquest?.Invoke(this, request);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }
    }
}
