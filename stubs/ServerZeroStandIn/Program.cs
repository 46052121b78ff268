// Stand-in for the maker's "ServerZero" monitoring server, as a console program:
//   mono ServerZeroStandIn.exe <port>
// It prints each client that registers or leaves, and reads commands from its standard input, one a line:
//   clientes                 lists the registered clients
//   estado [clientId]        asks the client (or every client) for its status (request type 0) and prints the answer
//   avance [clientId]        asks for the progress text (request type 1, RequestFedBack)
// When its input ends it keeps serving until it is stopped.
using System;
using System.Linq;
using System.Threading;

namespace ServerZeroStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("Uso: ServerZeroStandIn.exe <puerto>");
                return 2;
            }
            var servidor = new ServidorServerZero(port);
            servidor.Registrado += c => Console.WriteLine($"REGISTRADO {c.Id} {c.Module}/{c.Name} alias={c.Alias} monitorable={c.Monitorable}");
            servidor.Desconectado += c => Console.WriteLine($"DESCONECTADO {c.Id}");
            servidor.Start();
            Console.WriteLine($"ServerZero en 127.0.0.1:{servidor.Port}");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                int tipo;
                switch (parts[0])
                {
                    case "clientes":
                        foreach (var c in servidor.Clientes) Console.WriteLine($"CLIENTE {c.Id} {c.Module}/{c.Name} alias={c.Alias}");
                        continue;
                    case "estado": tipo = 0; break;
                    case "avance": tipo = 1; break;
                    default:
                        Console.WriteLine($"Comando desconocido: {parts[0]}");
                        continue;
                }
                var destinos = parts.Length > 1 ? new[] { parts[1] } : servidor.Clientes.Select(c => c.Id).ToArray();
                if (destinos.Length == 0) Console.WriteLine("SIN CLIENTES");
                foreach (var id in destinos)
                {
                    var r = servidor.Preguntar(id, tipo, "", 5000);
                    Console.WriteLine(r == null ? $"SIN RESPUESTA {id}" : $"RESPUESTA {id} OK={r.OK} {r.Description}");
                }
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
