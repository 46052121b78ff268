// Stand-in for the SAT's bulk-download web services ("Descarga Masiva de CFDI"): Autenticacion (Autentica),
// SolicitaDescargaService (SolicitaDescargaRecibidos / SolicitaDescargaEmitidos and the pre-2022 SolicitaDescarga),
// VerificaSolicitudDescargaService (VerificaSolicitudDescarga) and DescargaMasivaService (Descargar), as SOAP 1.1 over
// plain HTTP on 127.0.0.1. It answers from a folder of CFDI XML files: each request is kept, the files are filtered by
// its dates, RFCs and type, counted and split into packages, which are zipped when downloaded (a Metadata request gets
// the '~'-separated metadata text built from the same files). Calls without a live token from Autentica are refused
// with a SOAP fault. A plain GET is answered too (connectivity probe).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace SatStandIn
{
    public class SatStandInServer
    {
        private const string NsSoap = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string NsAutenticacion = "http://DescargaMasivaTerceros.gob.mx";
        private const string NsSolicitud = "http://DescargaMasivaTerceros.sat.gob.mx/";
        private const string NsDescarga = "http://DescargaMasivaTerceros.sat.gob.mx";

        /// <summary>Header line of the SAT metadata file; each row follows it with the same fields.</summary>
        public const string EncabezadoMetadata = "Uuid~RfcEmisor~NombreEmisor~RfcReceptor~NombreReceptor~RfcPac~FechaEmision~FechaCertificacionSat~Monto~EfectoComprobante~Estatus~FechaCancelacion";

        private readonly object _sync = new object();
        private readonly Dictionary<string, DateTime> _tokens = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, Solicitud> _solicitudes = new Dictionary<string, Solicitud>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Paquete> _paquetes = new Dictionary<string, Paquete>(StringComparer.OrdinalIgnoreCase);
        private HttpListener _listener;
        private Thread _thread;

        /// <summary>Folder whose *.xml CFDI files the requests are answered from (read again on every request).</summary>
        public string Folder { get; set; }
        public int Port { get; private set; }
        /// <summary>CFDI per package of a CFDI request (the SAT's limit is 200,000).</summary>
        public int CfdisPorPaquete { get; set; } = 200000;
        /// <summary>Metadata rows per package of a Metadata request (the SAT's limit is 1,000,000).</summary>
        public int MetadatosPorPaquete { get; set; } = 1000000;
        /// <summary>How many verifications of a request answer Aceptada (1) / EnProceso (2) before it is Terminada.</summary>
        public int ConsultasEnProceso { get; set; }
        /// <summary>Lifetime of a token from Autentica (the SAT's is 5 minutes).</summary>
        public TimeSpan VigenciaToken { get; set; } = TimeSpan.FromMinutes(5);
        /// <summary>Where each call is logged (one line); null logs nothing.</summary>
        public TextWriter Log { get; set; }

        public bool IsRunning { get { return _listener != null && _listener.IsListening; } }
        public string BaseUrl { get { return string.Format("http://127.0.0.1:{0}/", Port); } }

        /// <summary>mono SatStandIn.exe &lt;folder of CFDI XML&gt; &lt;port&gt;</summary>
        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Uso: SatStandIn.exe <carpeta de CFDI XML> <puerto>");
                Environment.Exit(2);
            }
            var server = new SatStandInServer { Log = Console.Out };
            server.Start(args[0], int.Parse(args[1], CultureInfo.InvariantCulture));
            Console.WriteLine("SAT stand-in en {0}, CFDI de {1}", server.BaseUrl, Path.GetFullPath(args[0]));
            using (var stop = new ManualResetEvent(false))
            {
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            server.Stop();
        }

        public void Start(string folder, int port)
        {
            if (!Directory.Exists(folder)) throw new DirectoryNotFoundException(folder);
            Folder = folder;
            Port = port;
            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "SatStandIn" };
            _thread.Start();
        }

        public void Stop()
        {
            var listener = _listener;
            _listener = null;
            if (listener == null) return;
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
        }

        private void Listen()
        {
            var listener = _listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        #region Dispatch

        private void Handle(HttpListenerContext context)
        {
            string operation = "?";
            try
            {
                if (context.Request.HttpMethod != "POST")
                {
                    Write(context, 200, "text/html; charset=utf-8", "<html><body>SAT stand-in</body></html>");
                    return;
                }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                XElement call;
                try
                {
                    var document = XDocument.Parse(body);
                    call = Child(Child(document.Root, "Body"), null);
                }
                catch (XmlException)
                {
                    call = null;
                }
                if (call == null)
                {
                    Fault(context, "s:Client", "XML Mal Formado");
                    return;
                }
                operation = call.Name.LocalName;
                string path = context.Request.Url.AbsolutePath.TrimEnd('/');
                string expectedPath = PathOf(operation);
                if (expectedPath == null || !path.Equals(expectedPath, StringComparison.OrdinalIgnoreCase))
                {
                    Write(context, 404, "text/plain; charset=utf-8", "Operación no disponible en " + path);
                    return;
                }
                // Any well-formed Autentica call gets a token in this stub. The SAT first checks
                // the WS-Security header, a timestamp signed with the caller's e.firma
                // certificate, and refuses the call when that signature does not verify.
                if (operation == "Autentica")
                {
                    Reply(context, null, new XElement(XName.Get("AutenticaResponse", NsAutenticacion),
                        new XElement(XName.Get("AutenticaResult", NsAutenticacion), NewToken())));
                    return;
                }
                // From here on the token is the only check in this stub. The SAT also requires
                // every solicitud and peticionDescarga to carry an XML signature made with the
                // requester's e.firma, and it refuses the request when the signature is missing or
                // does not match; this code never looks at a signature.
                if (!ValidToken(context.Request.Headers["Authorization"]))
                {
                    Fault(context, "s:Client", "Token invalido.");
                    return;
                }
                switch (operation)
                {
                    case "VerificaSolicitudDescarga":
                        Reply(context, null, Verifica(Child(call, "solicitud")));
                        break;
                    case "PeticionDescargaMasivaTercerosEntrada":
                        Descarga(context, Child(call, "peticionDescarga"));
                        break;
                    default:
                        Reply(context, null, Solicita(operation, Child(call, "solicitud")));
                        break;
                }
            }
            catch (Exception ex)
            {
                try { Fault(context, "s:Server", ex.Message); } catch (Exception) { }
            }
            finally
            {
                Log?.WriteLine("{0:HH:mm:ss} {1} {2} -> {3}", DateTime.Now, context.Request.HttpMethod, operation, context.Response.StatusCode);
            }
        }

        private static string PathOf(string operation)
        {
            switch (operation)
            {
                case "Autentica": return "/Autenticacion/Autenticacion.svc";
                case "SolicitaDescarga":
                case "SolicitaDescargaRecibidos":
                case "SolicitaDescargaEmitidos": return "/SolicitaDescargaService.svc";
                case "VerificaSolicitudDescarga": return "/VerificaSolicitudDescargaService.svc";
                case "PeticionDescargaMasivaTercerosEntrada": return "/DescargaMasivaService.svc";
                default: return null;
            }
        }

        private string NewToken()
        {
            string token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
            lock (_sync) _tokens[token] = DateTime.UtcNow.Add(VigenciaToken);
            return token;
        }

        private bool ValidToken(string authorization)
        {
            var match = Regex.Match(authorization ?? string.Empty, "^WRAP access_token=\"([^\"]*)\"$");
            if (!match.Success) return false;
            string token = WebUtility.UrlDecode(match.Groups[1].Value);
            lock (_sync)
            {
                DateTime expires;
                return _tokens.TryGetValue(token, out expires) && expires > DateTime.UtcNow;
            }
        }

        #endregion

        #region SolicitaDescarga, VerificaSolicitudDescarga, Descargar

        private XElement Solicita(string operation, XElement solicitud)
        {
            string rfcSolicitante = Attribute(solicitud, "RfcSolicitante");
            string rfcEmisor = Attribute(solicitud, "RfcEmisor");
            string tipo = Attribute(solicitud, "TipoSolicitud");
            var receptores = new List<string>();
            if (Attribute(solicitud, "RfcReceptor").Length > 0) receptores.Add(Attribute(solicitud, "RfcReceptor"));
            if (solicitud != null)
            {
                receptores.AddRange(solicitud.Descendants().Where(e => e.Name.LocalName == "RfcReceptor" && e.Value.Trim().Length > 0).Select(e => e.Value.Trim()));
            }
            DateTime fechaInicial, fechaFinal;
            string codEstatus = "5000", mensaje = "Solicitud Aceptada", idSolicitud = string.Empty;

            if (solicitud == null || rfcSolicitante.Length == 0 || (tipo != "CFDI" && tipo != "Metadata")
                || !TryParseDate(Attribute(solicitud, "FechaInicial"), out fechaInicial)
                || !TryParseDate(Attribute(solicitud, "FechaFinal"), out fechaFinal) || fechaInicial >= fechaFinal)
            {
                codEstatus = "301";
                mensaje = "XML Mal Formado";
            }
            else if (!rfcSolicitante.Equals(rfcEmisor, StringComparison.OrdinalIgnoreCase)
                     && !receptores.Any(r => r.Equals(rfcSolicitante, StringComparison.OrdinalIgnoreCase)))
            {
                codEstatus = "5001";
                mensaje = "Tercero no autorizado";
            }
            else
            {
                var cfdis = ReadFolder().Where(c => c.Fecha >= fechaInicial && c.Fecha <= fechaFinal
                        && (rfcEmisor.Length == 0 || c.RfcEmisor.Equals(rfcEmisor, StringComparison.OrdinalIgnoreCase))
                        && (receptores.Count == 0 || receptores.Any(r => r.Equals(c.RfcReceptor, StringComparison.OrdinalIgnoreCase))))
                    .OrderBy(c => c.Fecha).ThenBy(c => c.Uuid).ToList();
                idSolicitud = Guid.NewGuid().ToString("D").ToUpperInvariant();
                var kept = new Solicitud { IdSolicitud = idSolicitud, RfcSolicitante = rfcSolicitante, Metadata = tipo == "Metadata", Cfdis = cfdis };
                int size = Math.Max(1, kept.Metadata ? MetadatosPorPaquete : CfdisPorPaquete);
                lock (_sync)
                {
                    for (int i = 0; i * size < cfdis.Count; i++)
                    {
                        var paquete = new Paquete
                        {
                            IdPaquete = string.Format("{0}_{1:00}", idSolicitud, i + 1),
                            Solicitud = kept,
                            Cfdis = cfdis.Skip(i * size).Take(size).ToList()
                        };
                        kept.Paquetes.Add(paquete.IdPaquete);
                        // In this stub a package stays downloadable for as long as the process
                        // runs. The SAT keeps a generated package available for 72 hours only.
                        _paquetes[paquete.IdPaquete] = paquete;
                    }
                    _solicitudes[idSolicitud] = kept;
                }
            }

            var result = new XElement(XName.Get(operation + "Result", NsSolicitud),
                new XAttribute("IdSolicitud", idSolicitud), new XAttribute("CodEstatus", codEstatus), new XAttribute("Mensaje", mensaje));
            return new XElement(XName.Get(operation + "Response", NsSolicitud), result);
        }

        private XElement Verifica(XElement solicitud)
        {
            Solicitud kept;
            string idSolicitud = Attribute(solicitud, "IdSolicitud");
            int estado;
            string codigoEstado, mensaje;
            int numero = 0;
            var paquetes = new List<string>();
            lock (_sync)
            {
                if (!_solicitudes.TryGetValue(idSolicitud, out kept)
                    || !kept.RfcSolicitante.Equals(Attribute(solicitud, "RfcSolicitante"), StringComparison.OrdinalIgnoreCase))
                {
                    kept = null;
                }
                else
                {
                    kept.Consultas++;
                }
            }
            if (kept == null)
            {
                estado = 5;
                codigoEstado = "5004";
                mensaje = "No se encontró la solicitud";
            }
            else if (kept.Consultas <= ConsultasEnProceso)
            {
                estado = kept.Consultas == 1 ? 1 : 2;
                codigoEstado = "5000";
                mensaje = "Solicitud Aceptada";
            }
            else if (kept.Cfdis.Count == 0)
            {
                estado = 5;
                codigoEstado = "5004";
                mensaje = "No se encontró la información";
            }
            else
            {
                estado = 3;
                codigoEstado = "5000";
                mensaje = "Solicitud Aceptada";
                numero = kept.Cfdis.Count;
                paquetes.AddRange(kept.Paquetes);
            }
            var result = new XElement(XName.Get("VerificaSolicitudDescargaResult", NsSolicitud),
                new XAttribute("CodEstatus", "5000"), new XAttribute("EstadoSolicitud", estado),
                new XAttribute("CodigoEstadoSolicitud", codigoEstado), new XAttribute("NumeroCFDIs", numero),
                new XAttribute("Mensaje", mensaje),
                paquetes.Select(p => new XElement(XName.Get("IdsPaquetes", NsSolicitud), p)));
            return new XElement(XName.Get("VerificaSolicitudDescargaResponse", NsSolicitud), result);
        }

        private void Descarga(HttpListenerContext context, XElement peticion)
        {
            Paquete paquete;
            lock (_sync)
            {
                if (!_paquetes.TryGetValue(Attribute(peticion, "IdPaquete"), out paquete)
                    || !paquete.Solicitud.RfcSolicitante.Equals(Attribute(peticion, "RfcSolicitante"), StringComparison.OrdinalIgnoreCase))
                {
                    paquete = null;
                }
            }
            string codEstatus = paquete == null ? "5007" : "5000";
            string mensaje = paquete == null ? "No existe el paquete solicitado" : "Solicitud Aceptada";
            string contenido = paquete == null ? string.Empty : Convert.ToBase64String(Zip(paquete));
            var header = new XElement(XName.Get("respuesta", NsDescarga),
                new XAttribute(XNamespace.Xmlns + "h", NsDescarga),
                new XAttribute("CodEstatus", codEstatus), new XAttribute("Mensaje", mensaje));
            var body = new XElement(XName.Get("RespuestaDescargaMasivaTercerosSalida", NsDescarga),
                new XElement(XName.Get("Paquete", NsDescarga), contenido));
            Reply(context, header, body);
        }

        /// <summary>The package as a zip: the CFDI XML files named by UUID, or one metadata text file.</summary>
        private static byte[] Zip(Paquete paquete)
        {
            using (var zip = new Ionic.Zip.ZipFile(Encoding.UTF8))
            {
                if (paquete.Solicitud.Metadata)
                {
                    var text = new StringBuilder();
                    text.Append(EncabezadoMetadata).Append("\r\n");
                    foreach (var c in paquete.Cfdis)
                    {
                        // Estatus is always written as 1 and FechaCancelacion is always empty
                        // here, so every CFDI in the metadata shows as in force. The SAT's
                        // metadata gives 0 and the cancellation date for a cancelled CFDI.
                        text.Append(string.Join("~", c.Uuid, c.RfcEmisor, c.NombreEmisor, c.RfcReceptor, c.NombreReceptor, c.RfcPac,
                            c.Fecha.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                            c.FechaTimbrado.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                            c.Total, c.TipoDeComprobante, "1", string.Empty)).Append("\r\n");
                    }
                    zip.AddEntry(paquete.IdPaquete + ".txt", Encoding.UTF8.GetBytes(text.ToString()));
                }
                else
                {
                    foreach (var c in paquete.Cfdis)
                    {
                        zip.AddEntry(c.Uuid + ".xml", File.ReadAllBytes(c.Path));
                    }
                }
                using (var buffer = new MemoryStream())
                {
                    zip.Save(buffer);
                    return buffer.ToArray();
                }
            }
        }

        #endregion

        #region CFDI folder

        /// <summary>The CFDI (3.3 or 4.0, stamped) in the folder; files that are not CFDI are left out.</summary>
        private List<Cfdi> ReadFolder()
        {
            var list = new List<Cfdi>();
            foreach (string file in Directory.GetFiles(Folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
            {
                XElement comprobante;
                try { comprobante = XDocument.Load(file).Root; }
                catch (XmlException) { continue; }
                DateTime fecha;
                if (comprobante == null || comprobante.Name.LocalName != "Comprobante" || !TryParseDate(Attribute(comprobante, "Fecha"), out fecha))
                    continue;
                var emisor = Child(comprobante, "Emisor");
                var receptor = Child(comprobante, "Receptor");
                var timbre = comprobante.Descendants().FirstOrDefault(e => e.Name.LocalName == "TimbreFiscalDigital");
                DateTime timbrado;
                TryParseDate(Attribute(timbre, "FechaTimbrado"), out timbrado);
                list.Add(new Cfdi
                {
                    Path = file,
                    Uuid = timbre == null ? System.IO.Path.GetFileNameWithoutExtension(file) : Attribute(timbre, "UUID").ToUpperInvariant(),
                    Fecha = fecha,
                    FechaTimbrado = timbrado,
                    RfcPac = Attribute(timbre, "RfcProvCertif"),
                    TipoDeComprobante = Attribute(comprobante, "TipoDeComprobante"),
                    Total = Attribute(comprobante, "Total"),
                    RfcEmisor = Attribute(emisor, "Rfc"),
                    NombreEmisor = Attribute(emisor, "Nombre"),
                    RfcReceptor = Attribute(receptor, "Rfc"),
                    NombreReceptor = Attribute(receptor, "Nombre")
                });
            }
            return list;
        }

        private static bool TryParseDate(string text, out DateTime value)
        {
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out value);
        }

        #endregion

        #region SOAP

        private static XElement Child(XElement element, string localName)
        {
            return element?.Elements().FirstOrDefault(e => localName == null || e.Name.LocalName == localName);
        }

        private static string Attribute(XElement element, string localName)
        {
            return element?.Attributes().FirstOrDefault(a => a.Name.LocalName == localName)?.Value ?? string.Empty;
        }

        private static void Reply(HttpListenerContext context, XElement header, XElement body)
        {
            XNamespace s = NsSoap;
            var envelope = new XElement(s + "Envelope", new XAttribute(XNamespace.Xmlns + "s", NsSoap),
                header == null ? null : new XElement(s + "Header", header),
                new XElement(s + "Body", body));
            Write(context, 200, "text/xml; charset=utf-8", envelope.ToString(SaveOptions.DisableFormatting));
        }

        private static void Fault(HttpListenerContext context, string code, string message)
        {
            string envelope = string.Format("<s:Envelope xmlns:s=\"{0}\"><s:Body><s:Fault><faultcode>{1}</faultcode><faultstring xml:lang=\"es-MX\">{2}</faultstring></s:Fault></s:Body></s:Envelope>",
                NsSoap, code, SecurityElement.Escape(message));
            Write(context, 500, "text/xml; charset=utf-8", envelope);
        }

        private static void Write(HttpListenerContext context, int status, string contentType, string text)
        {
            byte[] bytes = new UTF8Encoding(false).GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }

        #endregion

        private class Solicitud
        {
            public string IdSolicitud;
            public string RfcSolicitante;
            public bool Metadata;
            public List<Cfdi> Cfdis;
            public readonly List<string> Paquetes = new List<string>();
            public int Consultas;
        }

        private class Paquete
        {
            public string IdPaquete;
            public Solicitud Solicitud;
            public List<Cfdi> Cfdis;
        }

        private class Cfdi
        {
            public string Path, Uuid, RfcPac, TipoDeComprobante, Total, RfcEmisor, NombreEmisor, RfcReceptor, NombreReceptor;
            public DateTime Fecha, FechaTimbrado;
        }
    }
}
