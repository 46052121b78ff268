/*
 * Runs the monitoring service CLS_Service_BAL and its monitor against the SAT, monitoring-server
 * and SQL servers and the database set up by SolicitudesTestBase. The three pending queues are
 * static lists shared by every instance, so the constructor and Dispose empty them to keep one
 * test from seeing another's requests. Reflection helpers set and read the monitor's private
 * fields, letting a test give it a configuration and project BALs without starting the service.
 * The first test runs the whole service and then stops it. The others call single monitor steps:
 * queue admission, one queue step, the multi-company pass, and the send step for requests without
 * a SAT id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AuditaNETCore.Tests.Engine;
using AuditaNETCore.Tests.SatWs;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Service;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.MonitorSAT;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties;
using LORVAVEX.PROCNASA;
using LORVAVEX.PROCNASA.BusinessLayer;
using LORVAVEX.PROCNASA.DataAccess;
using ServerZeroStandIn;
using Xunit;
using Accion = LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess.CLS_AccionInfo.Acciones;
using Estatus = LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess.CLS_SolicitudInfo.Estatus;

namespace AuditaNETCore.Tests.Service
{
    /// <summary>
    /// The monitoring service (CLS_Service_BAL and its monitor CLS_MonitorSolicitudesSat_BAL) against the SAT stand-in, the
    /// monitoring-server stand-in, the SQL Server stand-in and the database, in the environment of SolicitudesTestBase.
    /// </summary>
    public class ServiceTests : SolicitudesTestBase
    {
        /// <summary>
        /// The monitor file the service writes on Start. Other tests write a default one only when
        /// it is absent, so an existing file is kept.
        /// </summary>
        private readonly string archivoMonitor = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Resources.ConfigMonitorSatFileName);

        public ServiceTests() : base("service_")
        {
            Colas().ForEach(c => c.Clear());
        }

        public override void Dispose()
        {
            base.Dispose();
            // Clearing again after base.Dispose keeps requests added during this test out of the
            // next one.
            Colas().ForEach(c => c.Clear());
        }

        /// <summary>
        /// Returns the monitor's own static lists rather than copies, so Clear on them empties the
        /// real queues.
        /// </summary>
        private static List<List<CLS_SolicitudInfo>> Colas()
        {
            return new List<List<CLS_SolicitudInfo>>
            {
                CLS_DescargasPendientes_BAL._SolicitudesSat, CLS_ExtraccionesPendientes_BAL._SolicitudesSat, CLS_ImportacionesPendientes_BAL._SolicitudesSat
            };
        }

        /// <summary>A user request for the company's issued CFDI of January 2024, stored with its first SAT request (Nueva).</summary>
        private static CLS_SolicitudInfo Nueva()
        {
            return Nueva(new DateTime(2024, 1, 1), new DateTime(2024, 1, 31, 23, 59, 59));
        }

        /// <summary>
        /// Polls every 200 ms until the limit passes. The extra check after the loop still counts a
        /// condition that turned true during the last sleep; with 5 seconds that is about 25
        /// checks.
        /// </summary>
        private static bool Esperar(Func<bool> condicion, int segundos)
        {
            var reloj = Stopwatch.StartNew();
            while (reloj.Elapsed.TotalSeconds < segundos)
            {
                if (condicion()) return true;
                Thread.Sleep(200);
            }
            return condicion();
        }

        private static void Campo(object objeto, string nombre, object valor)
        {
            // Only private instance fields are found; a wrong name makes GetField return null, and
            // this line then throws.
            objeto.GetType().GetField(nombre, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(objeto, valor);
        }

        private static T Campo<T>(object objeto, string nombre)
        {
            return (T)objeto.GetType().GetField(nombre, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(objeto);
        }

        /// <summary>The program's configuration file and project store beside the program, as the service ships them.</summary>
        private static void ArchivosDelPrograma()
        {
            // Each file is written only when missing, so a configuration already beside the
            // program is left untouched.
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CLS_Config99.FileName);
            if (!File.Exists(config))
            {
                File.WriteAllText(config, "<Config99><Server>127.0.0.1</Server><Username>auditanet</Username><Password>auditanet</Password>" +
                    "<DbSystem>auditanet</DbSystem><DbPass>auditanet</DbPass><DbEstuder>auditanet</DbEstuder><ProjectCode>1</ProjectCode>" +
                    "<ProjectName>AuditaNET local</ProjectName></Config99>");
            }
            string proyectos = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Projects.sys");
            if (!File.Exists(proyectos))
            {
                // A single project with Id 1, matching the ProjectCode in the configuration file
                // above.
                File.WriteAllText(proyectos, "<Projects><Project><Id>1</Id><ConfigurationName>AuditaNET local</ConfigurationName></Project></Projects>");
            }
        }

        [Fact]
        public void Service_LlevaSolicitudNuevaHastaFinalizadoYRespondeAlServidorDeMonitoreo()
        {
            ArchivosDelPrograma();
            File.Delete(archivoMonitor);
            CLS_SolicitudInfo solicitud = Nueva();
            // With the configuration cleared, the service has to load it from the file on login;
            // the ProjectCode assert after Start checks that it did.
            GLOBAL.CONFIG = null;
            var servidor = new ServidorServerZero(0);
            servidor.Start();
            // These static settings are read by the service, so they are set before it is created
            // and started.
            CLS_Service_BAL.UserLogin = "admin";
            CLS_Service_BAL.UserPassword = "admin";
            CLS_Service_BAL.ServiceAlias = "Pruebas";
            CLS_Service_BAL.ServerZeroHostName = "127.0.0.1";
            // The port is taken from the started monitoring server, so the service connects to
            // this test's instance.
            CLS_Service_BAL.ServerZeroPort = servidor.Port;
            var servicio = new CLS_Service_BAL();
            try
            {
                servicio.Start();

                // Logged in (the configuration file beside the program) and wrote its monitor file.
                Assert.Equal("1", GLOBAL.CONFIG.ProjectCode);
                Assert.True(File.Exists(archivoMonitor));
                // Single() also asserts that the service registered exactly once.
                ClienteRegistrado cliente = servidor.Clientes.Single();
                Assert.Equal("AuditaNetService", cliente.Name);
                Respuesta estado = servidor.Preguntar(cliente.Id, (int)CLS_ServerZeroClient.eRequestType.Ping, "", 5000);
                Assert.True(estado.OK);
                Assert.Equal("Servicio en ejecución", estado.Description);

                // By itself, the monitor takes the request along its route to the end: its CFDI saved (SQL Server stand-in).
                Assert.True(Esperar(() => Leer(solicitud.Id).EstatusAuditaNET == Estatus.Finalizado, 180), "Estatus: " + Leer(solicitud.Id).EstatusAuditaNET);
                string idSolicitud = Leer(solicitud.Id).IdSolicitud;
                // The CFDI are counted by the SAT request id the monitor stored, not by the
                // database id.
                Assert.Equal(3L, SqlHelper.ExecuteScalar("SELECT count(*) FROM impCfdiMaestra WHERE IdSolicitud = @Id", new Hashtable { { "@Id", idSolicitud } }, Conn));
                // The stand-in packs the three CFDI of the company two to a package.
                Assert.Equal(2, Directory.GetFiles(Path.Combine(carpeta, idSolicitud), "*.zip").Length);
            }
            finally
            {
                // Stopped in finally, so a failed assert does not leave the service running into
                // other tests.
                servicio.Stop();
            }

            // Stopped: the service leaves the monitoring server and the monitor takes no new request.
            Assert.True(Esperar(() => servidor.Clientes.Count == 0, 5));
            Thread.Sleep(2000);
            // The request is created only after the service has stopped, and its status is checked
            // after the wait: still Nueva means no monitor pass ran.
            CLS_SolicitudInfo otra = Nueva();
            Thread.Sleep(7000);
            Assert.Equal(Estatus.Nueva, Leer(otra.Id).EstatusAuditaNET);
            servidor.Stop();
        }

        [Fact]
        public void Monitor_ColaDeDescargas_LimiteYEstatusGuardado()
        {
            // The monitor is never started. It gets a configuration allowing one simultaneous
            // download and one project BAL for project 1 on this database.
            var monitor = new CLS_MonitorSolicitudesSat_BAL();
            var config = new MonitorSAT();
            config.Configuracion.DescargasSimultaneas = 1;
            Campo(monitor, "_ConfigMonitor", config);
            Campo<List<SolicitudSAT_BAL>>(monitor, "_SolicitudesBAL").Add(new SolicitudSAT_BAL(Conn) { ProjectId = 1 });
            var solicitudBAL = new CLS_Solicitud_BAL(Conn);
            var descargas = new List<CLS_SolicitudInfo>();
            // Three requests stored as Descargando, each with a random SAT id. ProjectId is set to
            // 1 in memory so the queue can pair each request with the project BAL.
            for (int i = 0; i < 3; i++)
            {
                CLS_SolicitudInfo s = Nueva();
                s.EstatusAuditaNET = Estatus.Descargando;
                s.IdSolicitud = Guid.NewGuid().ToString();
                solicitudBAL.Save(s);
                s.ProjectId = 1;
                descargas.Add(s);
            }
            var cola = CLS_DescargasPendientes_BAL._SolicitudesSat;
            // The project's request BAL re-reads the stored status from the project's database, whatever the system one is.
            GLOBAL.CONFIG = new CLS_Config99(string.Empty, AppDomain.CurrentDomain.BaseDirectory)
            {
                SystemConnectionString = "Data Source=127.0.0.1;Initial Catalog=sin_base;User ID=auditanet;Password=auditanet",
                ProjectCode = "1"
            };

            monitor.AddDescarga(descargas[0]);
            // A second add of the same request leaves one entry.
            monitor.AddDescarga(descargas[0]);
            Assert.Equal(new[] { descargas[0] }, cola);

            // The limit admits one more than DescargasSimultaneas, then no other.
            monitor.AddDescarga(descargas[1]);
            monitor.AddDescarga(descargas[2]);
            Assert.Equal(new[] { descargas[0], descargas[1] }, cola);

            // A queued download stays while it is stored as Descargando and leaves once its stored status moves on.
            new CLS_DescargasPendientes_BAL().Remove(descargas[1]);
            CLS_SolicitudInfo guardada = Leer(descargas[0].Id);
            guardada.EstatusAuditaNET = Estatus.Descargada;
            solicitudBAL.Save(guardada);
            // This call drops descargas[0], now stored as Descargada, and does not queue it again.
            monitor.AddDescarga(descargas[0]);
            Assert.Empty(cola);
        }

        [Fact]
        public void Monitor_PasoDeUnaCola_LiberaLaSolicitudYLaSacaDeSuLista()
        {
            if (!File.Exists(archivoMonitor)) new MonitorSAT().SaveToFile(archivoMonitor);
            CLS_SolicitudInfo solicitud = Nueva();
            solicitud.EstatusAuditaNET = Estatus.Extrayendo;
            solicitud.IdSolicitud = Guid.NewGuid().ToString();
            new CLS_Solicitud_BAL(Conn).Save(solicitud);
            solicitud.ProjectId = 1;
            // Procesando marks the request as taken. The step has to clear it, as the assert below
            // checks.
            solicitud.Procesando = true;
            new CLS_ExtraccionesPendientes_BAL().Add(solicitud);

            // No package was downloaded: the extraction fails, and the request leaves the extraction list.
            new CLS_PerformAction().ExecuteSmart(new CLS_smartEngineBAL(Conn) { ProjectId = 1 }, solicitud);

            Assert.Equal(Estatus.ExtraccionFallida, Leer(solicitud.Id).EstatusAuditaNET);
            Assert.False(solicitud.Procesando);
            Assert.Empty(CLS_ExtraccionesPendientes_BAL._SolicitudesSat);
        }

        [Fact]
        public void Monitor_MultiEmpresa_UnProyectoQueFallaDejaLaCadenaDelSistema()
        {
            if (!File.Exists(archivoMonitor)) new MonitorSAT().SaveToFile(archivoMonitor);
            // An active project whose database "sin_base" the login cannot open, linked to user
            // ADM. With MultiEmpresa on and the login ADM, the monitor pass has to go through this
            // failing project.
            object proyecto = SqlHelper.ExecuteScalar("INSERT INTO CNF_PROYECTO (Nombre, EbookServer, EbookUser, EbookPassword, " +
                "EbookDatabase, EstuderPassword, Activo) VALUES ('SIN BASE', '127.0.0.1', 'auditanet', 'auditanet', 'sin_base', 'auditanet', @Activo) RETURNING Id",
                new Hashtable { { "@Activo", true } }, Conn);
            SqlHelper.ExecuteNonQuery("INSERT INTO CNF_PROYECTO_USUARIO (IdProyecto, cINICIALES) VALUES (@Id, 'ADM')", new Hashtable { { "@Id", proyecto } }, Conn);
            string usuario = CLS_Service_BAL.UserLogin;
            object multiEmpresa = Settings.Default["MultiEmpresa"];
            Settings.Default["MultiEmpresa"] = true;
            CLS_Service_BAL.UserLogin = "ADM";
            try
            {
                new CLS_MonitorSolicitudesSat_BAL().CheckingRequests(MonitorSAT.LoadFromFile(archivoMonitor), GLOBAL.CONFIG);

                // After the failing project, the system connection string in GLOBAL.CONFIG is
                // still this database's.
                Assert.Equal(Conn, GLOBAL.CONFIG.SystemConnectionString);
            }
            finally
            {
                // Settings and login are restored and the rows deleted, the user link before the
                // project, even when the pass or the assert fails.
                Settings.Default["MultiEmpresa"] = multiEmpresa;
                CLS_Service_BAL.UserLogin = usuario;
                SqlHelper.ExecuteNonQuery("DELETE FROM CNF_PROYECTO_USUARIO WHERE IdProyecto = @Id", new Hashtable { { "@Id", proyecto } }, Conn);
                SqlHelper.ExecuteNonQuery("DELETE FROM CNF_PROYECTO WHERE Id = @Id", new Hashtable { { "@Id", proyecto } }, Conn);
            }
        }

        [Fact]
        public void Monitor_SolicitudesNuevasSinIdDelSat_CadaUnaDaUnPaso()
        {
            // Without the company's e.firma the send fails and leaves each request without a SAT id.
            SatStandInFixture.DeleteFiel();
            if (!File.Exists(archivoMonitor)) new MonitorSAT().SaveToFile(archivoMonitor);
            CLS_SolicitudInfo primera = Nueva();
            CLS_SolicitudInfo segunda = Nueva();
            var monitor = new CLS_MonitorSolicitudesSat_BAL();
            // Gives the monitor the configuration a started service would have loaded, before the
            // pass.
            Campo(monitor, "_ConfigMonitor", MonitorSAT.LoadFromFile(archivoMonitor));

            monitor.CheckingRequests(MonitorSAT.LoadFromFile(archivoMonitor), GLOBAL.CONFIG);

            // One pass records exactly one Enviar for each request, so the first failed send does
            // not stop the second from getting its step.
            Assert.Equal(new List<Accion> { Accion.Enviar }, Acciones(primera.IdSolicitudUsuario));
            Assert.Equal(new List<Accion> { Accion.Enviar }, Acciones(segunda.IdSolicitudUsuario));
            Assert.Null(Leer(primera.Id).IdSolicitud);
            // Both failed sends leave the same stored status.
            Assert.Equal(Leer(primera.Id).EstatusAuditaNET, Leer(segunda.Id).EstatusAuditaNET);
        }
    }
}
