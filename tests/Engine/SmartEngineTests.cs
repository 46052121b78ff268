/*
 * Drives the request engine one Processing call at a time against requests created through the
 * base class. After every call it reads the request back from the database, so each assertion sees
 * the status that was saved and not an object held in memory. Pasos collects one status per step,
 * and Poner forces a request into the status an earlier step would have left. The tests chain
 * these to follow the success path, the failure paths, work without a connection, an engine built
 * without a connection string, and the split of a date range. GLOBAL.gUsuario is replaced for each
 * test and put back in Dispose before the base cleanup runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AuditaNETCore.Tests.SatWs;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.MonitorSAT;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties;
using LORVAVEX.PROCNASA;
using LORVAVEX.PROCNASA.Classes;
using LORVAVEX.PROCNASA.DataAccess;
using Xunit;
using Accion = LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess.CLS_AccionInfo.Acciones;
using Estatus = LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess.CLS_SolicitudInfo.Estatus;

namespace AuditaNETCore.Tests.Engine
{
    /// <summary>
    /// The request engine (CLS_smartEngineBAL.Processing, one step per call, as the monitor calls it) on a request stored
    /// by CLS_EnvioSolicitudUsuario.Start, in the environment of SolicitudesTestBase.
    /// </summary>
    public class SmartEngineTests : SolicitudesTestBase
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the user the
        /// process had before the body overwrites GLOBAL.gUsuario.
        /// </summary>
        private readonly CLS_USUARIO usuarioAnterior = GLOBAL.gUsuario;

        public SmartEngineTests() : base("engine_")
        {
            // The executing user, as CLS_PerformAction sets it before it calls the engine.
            GLOBAL.gUsuario = new CLS_USUARIO { Login = "admin", Iniciales = "ADM" };
            // The monitor configuration file beside the test binaries is read later for
            // HorasDeVida. It is written from a new MonitorSAT only when absent, so an existing
            // file and its values are kept.
            string monitor = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Resources.ConfigMonitorSatFileName);
            if (!File.Exists(monitor))
            {
                new MonitorSAT().SaveToFile(monitor);
            }
        }

        public override void Dispose()
        {
            // Puts the user back first; base.Dispose then restores the configuration and removes
            // the download folder.
            GLOBAL.gUsuario = usuarioAnterior;
            base.Dispose();
        }

        private CLS_smartEngineBAL Motor()
        {
            // Every call builds a new engine with project 1, and its ExecutionPath is this test's
            // own download folder.
            return new CLS_smartEngineBAL(Conn) { ProjectId = 1, ExecutionPath = carpeta };
        }

        /// <summary>Puts the stored request in a status (and SAT id), as an earlier step would have left it.</summary>
        private static void Poner(CLS_SolicitudInfo solicitud, Estatus estatus, string idSolicitud = null)
        {
            // Save writes the whole object, so a caller passing a freshly read request keeps every
            // other stored column; a null idSolicitud leaves the SAT id as it was.
            solicitud.EstatusAuditaNET = estatus;
            if (idSolicitud != null) solicitud.IdSolicitud = idSolicitud;
            new CLS_Solicitud_BAL(Conn).Save(solicitud);
        }

        /// <summary>Runs the given number of steps on the stored request, each on a fresh read, and returns the statuses.</summary>
        private static List<Estatus> Pasos(CLS_smartEngineBAL motor, int id, int pasos)
        {
            // There is one entry per step; for example, pasos = 3 gives three statuses, each the
            // one saved after its call.
            var estatus = new List<Estatus>();
            for (int i = 0; i < pasos; i++)
            {
                // The engine is given a fresh read each time, so it acts on the stored state; the
                // second Leer reports what that step saved.
                motor.Processing(Leer(id));
                estatus.Add(Leer(id).EstatusAuditaNET);
            }
            return estatus;
        }

        private static List<Estatus> Lista(params Estatus[] estatus)
        {
            // A list, so Assert.Equal compares the expected and actual statuses element by
            // element.
            return estatus.ToList();
        }

        private static CLS_SolicitudUsuario_Info.Estatus_Solicitud EstatusUsuario(int idUsuario)
        {
            // This is the user request's own status, which the engine sets when the SAT request
            // ends (Completado or Detenido below).
            return new CLS_SolicitudUsuario_BAL(Conn).getSolicitudUsuarioInfobyId(idUsuario).EstatusSolicitud;
        }

        [Fact]
        public void Processing_LlevaUnaSolicitudNuevaHastaFinalizado()
        {
            // This range ends up as three XML files further on, so the request can go through
            // every step.
            CLS_SolicitudInfo solicitud = Nueva(new DateTime(2024, 1, 1), new DateTime(2024, 1, 31, 23, 59, 59));
            CLS_smartEngineBAL motor = Motor();

            // Nueva is absent because each entry is the status after a step; eleven steps take the
            // request from the send to the start of the import.
            Assert.Equal(Lista(
                Estatus.Aceptada, Estatus.Terminada, Estatus.EnColaDescarga, Estatus.PorDescargar, Estatus.Descargando,
                Estatus.Descargada, Estatus.PorExtraer, Estatus.Extrayendo, Estatus.Extraido, Estatus.PorImportar, Estatus.Importando), Pasos(motor, solicitud.Id, 11));
            // The SAT id is assigned only at the send, so it is read back here; the downloaded and
            // extracted files sit in a folder under carpeta named after it.
            string idSolicitud = Leer(solicitud.Id).IdSolicitud;
            Assert.Equal(3, Directory.GetFiles(Path.Combine(carpeta, idSolicitud), "*.xml").Length);

            // The import saves them (SQL Server stand-in) in the import tables.
            Assert.Equal(Lista(Estatus.Importada), Pasos(motor, solicitud.Id, 1));
            // count(*) comes back as a long, hence 3L rather than 3.
            Assert.Equal(3L, SqlHelper.ExecuteScalar("SELECT count(*) FROM impCfdiMaestra WHERE IdSolicitud = @Id", new Hashtable { { "@Id", idSolicitud } }, Conn));
            // The control table logs one action per step in Id order: twelve steps so far, twelve
            // actions.
            Assert.Equal(new List<Accion>
            {
                Accion.Enviar, Accion.Verificar, Accion.PrepararDescarga, Accion.Esperar, Accion.Descargar, Accion.ValidarAvance,
                Accion.MarcarDescargada, Accion.Extraer, Accion.ValidarAvanceExtraccion, Accion.MarcarExtraido, Accion.Importar,
                Accion.ValidarImportacion
            }, Acciones(solicitud.IdSolicitudUsuario));
            // This step records MarcarImportado as the latest action.
            Assert.Equal(Lista(Estatus.aFinalizar), Pasos(motor, solicitud.Id, 1));
            Assert.Equal(Accion.MarcarImportado, Acciones(solicitud.IdSolicitudUsuario).Last());
            // Finishing marks the user request Completado and empties its action log, which the
            // two assertions after this one check.
            Assert.Equal(Lista(Estatus.Finalizado), Pasos(motor, solicitud.Id, 1));
            Assert.Equal(CLS_SolicitudUsuario_Info.Estatus_Solicitud.Completado, EstatusUsuario(solicitud.IdSolicitudUsuario));
            Assert.Empty(Acciones(solicitud.IdSolicitudUsuario));
            // A further step on a finished request leaves it Finalizado.
            Assert.Equal(Lista(Estatus.Finalizado), Pasos(motor, solicitud.Id, 1));
        }

        [Fact]
        public void Processing_RutasDeFalla()
        {
            // One engine instance serves every scenario below, each on its own request.
            CLS_smartEngineBAL motor = Motor();

            // Rejected by the SAT (no CFDI in the range): stopped, and the user request with it.
            CLS_SolicitudInfo rechazada = Nueva(new DateTime(2023, 6, 1), new DateTime(2023, 6, 30, 23, 59, 59));
            // Four steps: the send is accepted, the verification rejects it, the request stops,
            // then it finishes. The user request is left Detenido.
            Assert.Equal(Lista(Estatus.Aceptada, Estatus.Rechazada, Estatus.Detenido, Estatus.Finalizado), Pasos(motor, rechazada.Id, 4));
            Assert.Equal(CLS_SolicitudUsuario_Info.Estatus_Solicitud.Detenido, EstatusUsuario(rechazada.IdSolicitudUsuario));

            // Accepted longer ago than HorasDeVida and still accepted by the SAT: expired, to be split.
            CLS_SolicitudInfo vencida = Nueva(new DateTime(2024, 1, 1), new DateTime(2024, 1, 31, 23, 59, 59));
            // One step gives the request its SAT id and the Aceptada status that the expiry check
            // needs.
            Assert.Equal(Lista(Estatus.Aceptada), Pasos(motor, vencida.Id, 1));
            vencida = Leer(vencida.Id);
            int horasDeVida = MonitorSAT.LoadFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Resources.ConfigMonitorSatFileName)).Configuracion.HorasDeVida;
            // Backdated by one hour more than its life; for example, with HorasDeVida = 72 the
            // request looks 73 hours old.
            vencida.FechaSolicitud = DateTime.Now.AddHours(-(horasDeVida + 1));
            new CLS_Solicitud_BAL(Conn).Save(vencida);
            // The running fixture is set so that the next verification does not report the request
            // as finished; with the backdated date, this gives Vencida.
            SatStandInFixture.Start().ConsultasEnProceso = 1;
            Assert.Equal(Lista(Estatus.Vencida, Estatus.PorDividir), Pasos(motor, vencida.Id, 2));

            // A package the SAT does not have (5007): the download fails with the SAT's code, and the request is split.
            CLS_SolicitudInfo descarga = Nueva(new DateTime(2024, 1, 1), new DateTime(2024, 1, 31, 23, 59, 59));
            // A new id, so the verification row saved next is the only record the engine has for
            // this request.
            string idDescarga = Guid.NewGuid().ToString().ToUpperInvariant();
            // Saved as a finished verification with one CFDI and one package, id + "_01", so that
            // the Descargando step asks for that package.
            new CLS_Verificacion_BAL(Conn).SaveVerificacionInfo(new CLS_VerificacionInfo
            {
                IdSolicitud = idDescarga, RFCSolicitante = SatStandInFixture.Rfc, EstadoSolicitud = "3", CodigoEstadoSolicitud = "5000",
                CodEstatus = "5000", NumeroCFDIs = 1, IdsPaquete = idDescarga + "_01", EstatusAuditaNET = 3
            });
            Poner(descarga, Estatus.Descargando, idDescarga);
            Assert.Equal(Lista(Estatus.DescargaFallida), Pasos(motor, descarga.Id, 1));
            // CodEstatus keeps the code the SAT gave for the failed download.
            Assert.Equal("5007", Leer(descarga.Id).CodEstatus);
            // With that code, the next step splits the request instead of queueing the download
            // again.
            Assert.Equal(Lista(Estatus.PorDividir), Pasos(motor, descarga.Id, 1));

            // A damaged package: the extraction fails (1003), the package counts as incomplete and is downloaded again.
            CLS_SolicitudInfo extraccion = Nueva(new DateTime(2024, 1, 1), new DateTime(2024, 1, 31, 23, 59, 59));
            string idExtraccion = Guid.NewGuid().ToString().ToUpperInvariant();
            // Plain text written under the package's .zip name, so the extraction finds the file
            // but cannot open it.
            Directory.CreateDirectory(Path.Combine(carpeta, idExtraccion));
            File.WriteAllText(Path.Combine(carpeta, idExtraccion, idExtraccion + "_01.zip"), "no es un zip");
            Poner(extraccion, Estatus.Extrayendo, idExtraccion);
            // Three steps: the extraction fails, the package counts as incomplete, and the
            // download is queued again.
            Assert.Equal(Lista(Estatus.ExtraccionFallida, Estatus.PaqueteIcompleto, Estatus.EnColaDescarga), Pasos(motor, extraccion.Id, 3));

            // No extracted files: the import fails; twice the package counts as incomplete (1005), the third time the
            // request is split (1006).
            CLS_SolicitudInfo importacion = Nueva(new DateTime(2024, 1, 1), new DateTime(2024, 1, 31, 23, 59, 59));
            // No folder is created for this id, so the import finds nothing extracted.
            string idImportacion = Guid.NewGuid().ToString().ToUpperInvariant();
            // Each round resets the request to Importando from a fresh read. The outcome changes
            // on the third round, so the earlier failures are kept in what is stored for the
            // request.
            foreach (Estatus esperado in Lista(Estatus.PaqueteIcompleto, Estatus.PaqueteIcompleto, Estatus.PorDividir))
            {
                Poner(Leer(importacion.Id), Estatus.Importando, idImportacion);
                Assert.Equal(Lista(Estatus.ImportacionFallida, esperado), Pasos(motor, importacion.Id, 2));
                // Each failed import ends with DeterminarFallaImportacion in the action log.
                Assert.Equal(Accion.DeterminarFallaImportacion, Acciones(importacion.IdSolicitudUsuario).Last());
            }
            Assert.Equal("1006", Leer(importacion.Id).CodEstatus);
        }

        [Fact]
        public void Processing_SinConexion_NoEnviaNiVerificaYLaDescargaSeReintenta()
        {
            CLS_smartEngineBAL motor = Motor();
            CLS_SolicitudInfo anterior = Nueva(new DateTime(2024, 1, 1), new DateTime(2024, 1, 31, 23, 59, 59));
            CLS_SolicitudInfo solicitud = Nueva(new DateTime(2024, 1, 1), new DateTime(2024, 1, 31, 23, 59, 59));
            // Settings.Default is shared by every test, so the probe URL is saved here and
            // restored in finally.
            object sonda = Settings.Default["ConnectivityProbeUrl"];
            try
            {
                // Each time, the engine's step before was on another request that got on.
                Assert.Equal(Lista(Estatus.Aceptada), Pasos(motor, anterior.Id, 1));
                // An address the test expects to be unreachable, so the engine finds no
                // connection.
                Settings.Default["ConnectivityProbeUrl"] = "http://127.0.0.1:1/";
                // Without a connection, the new request is not sent and stays Nueva.
                Assert.Equal(Lista(Estatus.Nueva), Pasos(motor, solicitud.Id, 1));

                Settings.Default["ConnectivityProbeUrl"] = sonda;
                // The probe is restored so that the first request can verify and reach Terminada.
                Assert.Equal(Lista(Estatus.Terminada), Pasos(motor, anterior.Id, 1));
                Settings.Default["ConnectivityProbeUrl"] = "http://127.0.0.1:1/";
                // Forced to Aceptada with a new SAT id so the next step would verify. Without a
                // connection it stays Aceptada.
                Poner(Leer(solicitud.Id), Estatus.Aceptada, Guid.NewGuid().ToString().ToUpperInvariant());
                Assert.Equal(Lista(Estatus.Aceptada), Pasos(motor, solicitud.Id, 1));

                // The download fails for lack of connection (1001) and is queued again.
                Poner(Leer(solicitud.Id), Estatus.Descargando);
                // Two steps: the download fails, then it is queued again.
                Assert.Equal(Lista(Estatus.DescargaFallida, Estatus.EnColaDescarga), Pasos(motor, solicitud.Id, 2));
            }
            finally
            {
                // Runs even when an assertion throws, so a later test does not inherit the
                // unreachable probe.
                Settings.Default["ConnectivityProbeUrl"] = sonda;
            }
        }

        [Fact]
        public void Processing_MotorSinCadenaDeConexion_GuardaLaVerificacion()
        {
            CLS_SolicitudInfo solicitud = Nueva(new DateTime(2024, 1, 1), new DateTime(2024, 1, 31, 23, 59, 59));
            // The first step runs on a full engine to get an accepted request with a SAT id.
            Assert.Equal(Lista(Estatus.Aceptada), Pasos(Motor(), solicitud.Id, 1));
            // This second engine has neither a connection string nor a ProjectId; reaching
            // Terminada shows the verification was still saved.
            Assert.Equal(Lista(Estatus.Terminada), Pasos(new CLS_smartEngineBAL { ExecutionPath = carpeta }, solicitud.Id, 1));
        }

        [Theory]
        [InlineData("2024-01-01T00:00:00", "2024-01-31T23:59:59", "2024-01-16T23:59:59", "2024-01-17T00:00:00")]
        [InlineData("2024-01-05T00:00:00", "2024-01-05T12:00:00", "2024-01-05T06:00:00", "2024-01-05T06:00:01")]
        public void Processing_DivideElRangoEnDos(string inicial, string final, string finPrimera, string inicioSegunda)
        {
            // In the first row, a 31-day range splits into a half that ends at the last second of
            // its 16th day and a half that starts at the next midnight. In the second row, a
            // 12-hour range splits at 6 hours and the second half starts one second later, so the
            // halves never overlap.
            CLS_SolicitudInfo solicitud = Nueva(DateTime.Parse(inicial), DateTime.Parse(final));
            // The split needs a SAT id, because both halves store it as their Padre.
            Poner(solicitud, Estatus.PorDividir, Guid.NewGuid().ToString().ToUpperInvariant());

            // A single step creates the halves and finishes the parent.
            Assert.Equal(Lista(Estatus.Finalizado), Pasos(Motor(), solicitud.Id, 1));

            // The halves are the user request's other requests, ordered by Id so that the earlier
            // half comes first.
            List<CLS_SolicitudInfo> hijas = Solicitudes(solicitud.IdSolicitudUsuario).Where(s => s.Id != solicitud.Id).OrderBy(s => s.Id).ToList();
            Assert.Equal(2, hijas.Count);
            Assert.All(hijas, h => Assert.Equal(Estatus.Nueva, h.EstatusAuditaNET));
            Assert.All(hijas, h => Assert.Equal(solicitud.IdSolicitud, h.Padre));
            Assert.Equal(DateTime.Parse(inicial), hijas[0].FechaInicial);
            Assert.Equal(DateTime.Parse(finPrimera), hijas[0].FechaFinal);
            Assert.Equal(DateTime.Parse(inicioSegunda), hijas[1].FechaInicial);
            Assert.Equal(DateTime.Parse(final), hijas[1].FechaFinal);
            // The Dividir row in the control table carries the parent's SAT id.
            object idDividida = SqlHelper.ExecuteScalar("SELECT IdSolicitud FROM SATWSControlSolicitud WHERE Accion = @Accion AND IdSolicitudUsuario = @U",
                new Hashtable { { "@Accion", (int)Accion.Dividir }, { "@U", solicitud.IdSolicitudUsuario } }, Conn);
            Assert.Equal(solicitud.IdSolicitud, idDividida);
        }
    }
}
