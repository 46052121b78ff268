using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using LORVAVEX.PROCNASA.DataAccess;
using SatStandIn;

namespace AuditaNETCore.Tests.SatWs
{
    /// <summary>
    /// The SAT stand-in shared by every test that reaches the SAT web services (SAT client, engine, command line,
    /// service): one instance, started on first use on <see cref="Port"/> (the port tests/app.config points the WCF
    /// endpoints and the SolicitaDescargaServiceUrl / ConnectivityProbeUrl settings at), serving the CFDI files of
    /// tests/SatWs/Data/Cfdi. Call <see cref="Start"/> at the start of a test: it starts the server if needed and puts
    /// its knobs back to the defaults below. <see cref="StoreFiel"/> keeps the test e.firma (RFC <see cref="Rfc"/>) in
    /// the database, as the program reads it.
    /// </summary>
    public static class SatStandInFixture
    {
        public const int Port = 18231;
        /// <summary>RFC of the test company: the test e.firma's, the emitter of the emitido_* files and the receiver of the recibido_* files.</summary>
        public const string Rfc = "AAA010101AAA";
        public const string FielPassword = "12345678a";
        public const string ConnectionString = "Data Source=127.0.0.1;Initial Catalog=auditanet;User ID=auditanet;Password=auditanet";
        /// <summary>CFDI per package: small, so that a month of the test files comes in more than one package.</summary>
        public const int CfdisPorPaquete = 2;

        private static readonly object displayLock = new object();

        private static readonly Lazy<SatStandInServer> server = new Lazy<SatStandInServer>(() =>
        {
            var s = new SatStandInServer();
            s.Start(CfdiFolder, Port);
            AppDomain.CurrentDomain.DomainUnload += (o, e) => s.Stop();
            return s;
        });

        public static string DataFolder { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SatWs", "Data"); } }

        /// <summary>
        /// The test CFDI (January 2024): emitted by <see cref="Rfc"/>: 2024-01-05 I 116.00, 2024-01-10 I 232.00,
        /// 2024-01-20 E 58.00 (all 4.0); received by it: 2024-01-12 I 348.00 (4.0), 2024-01-25 I 464.00 (3.3).
        /// </summary>
        public static string CfdiFolder { get { return Path.Combine(DataFolder, "Cfdi"); } }

        /// <summary>
        /// Starts the shared stand-in if needed and restores its defaults (folder, package size, no "in process" answers).
        /// Also gives the process an X display (see <see cref="EnsureDisplay"/>): the download calls Application.DoEvents.
        /// </summary>
        public static SatStandInServer Start()
        {
            EnsureDisplay();
            var s = server.Value;
            s.Folder = CfdiFolder;
            s.CfdisPorPaquete = CfdisPorPaquete;
            s.MetadatosPorPaquete = 1000000;
            s.ConsultasEnProceso = 0;
            return s;
        }

        /// <summary>
        /// Windows Forms under Mono needs an X display even for Application.DoEvents: without DISPLAY, starts Xvfb on a
        /// free display (killed when the test process ends) and points DISPLAY at it.
        /// </summary>
        public static void EnsureDisplay()
        {
            lock (displayLock)
            {
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")) || !File.Exists("/usr/bin/Xvfb"))
                    return;
                int display = Enumerable.Range(90, 10).First(DisplayFree);
                string socket = string.Format("/tmp/.X11-unix/X{0}", display);
                if (File.Exists(socket)) File.Delete(socket);
                var xvfb = Process.Start(new ProcessStartInfo("/usr/bin/Xvfb", string.Format(":{0} -nolisten tcp -screen 0 640x480x8", display))
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true
                });
                AppDomain.CurrentDomain.ProcessExit += (o, e) => { try { xvfb.Kill(); } catch (Exception) { } };
                AppDomain.CurrentDomain.DomainUnload += (o, e) => { try { xvfb.Kill(); } catch (Exception) { } };
                for (int i = 0; i < 100 && !File.Exists(socket); i++)
                    Thread.Sleep(100);
                Environment.SetEnvironmentVariable("DISPLAY", ":" + display);
            }
        }

        /// <summary>No X server holds the display: no lock file, or one left by a server that is gone (Xvfb then takes it over).</summary>
        private static bool DisplayFree(int display)
        {
            string lockFile = string.Format("/tmp/.X{0}-lock", display);
            if (!File.Exists(lockFile)) return true;
            int pid;
            return int.TryParse(File.ReadAllText(lockFile).Trim(), out pid) && !Directory.Exists("/proc/" + pid);
        }

        /// <summary>Keeps the test e.firma (fiel.cer, fiel.key, password) as the company's only one in the Fiel table.</summary>
        public static void StoreFiel(string connectionString = ConnectionString)
        {
            DeleteFiel(connectionString);
            var parameters = new Hashtable
            {
                { "@Rfc", Rfc },
                { "@Certificado", Convert.ToBase64String(File.ReadAllBytes(Path.Combine(DataFolder, "fiel.cer"))) },
                { "@LlavePrivada", Convert.ToBase64String(File.ReadAllBytes(Path.Combine(DataFolder, "fiel.key"))) },
                { "@Password", FielPassword },
                { "@FechaRegistro", DateTime.Now }
            };
            SqlHelper.ExecuteNonQuery("INSERT INTO Fiel (Rfc, Certificado, LlavePrivada, Password, FechaRegistro) VALUES (@Rfc, @Certificado, @LlavePrivada, @Password, @FechaRegistro)",
                parameters, connectionString);
        }

        public static void DeleteFiel(string connectionString = ConnectionString)
        {
            SqlHelper.ExecuteNonQuery("DELETE FROM Fiel", connectionString);
        }
    }
}
