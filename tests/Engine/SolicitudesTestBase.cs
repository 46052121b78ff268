/*
 * Gives each engine test a known starting state. The constructor starts the fixtures, points
 * GLOBAL.CONFIG at the test connection, records ConfiguracionGeneral's DownloadZipPath and EsDemo,
 * puts a per-test temporary folder in their place, and deletes every stored request, user request
 * and control row. Dispose writes back the recorded values and the previous configuration, clears
 * the static process connection string, and removes the folder. The static helpers create a user
 * request through CLS_EnvioSolicitudUsuario.Start and read requests and logged actions back for
 * subclasses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using AuditaNETCore.Tests.Import;
using AuditaNETCore.Tests.SatWs;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using LORVAVEX.PROCNASA;
using LORVAVEX.PROCNASA.BusinessLayer;
using LORVAVEX.PROCNASA.DataAccess;
using Accion = LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess.CLS_AccionInfo.Acciones;

namespace AuditaNETCore.Tests.Engine
{
    /// <summary>
    /// What the engine and service tests share: the SAT and SQL Server stand-ins, the test e.firma, the configuration on
    /// the test database, the download folder (ConfiguracionGeneral.DownloadZipPath) in a temporary folder, and no stored
    /// requests. Each test puts the configuration and ConfiguracionGeneral back when it ends.
    /// </summary>
    public abstract class SolicitudesTestBase : IDisposable
    {
        protected const string Conn = SatStandInFixture.ConnectionString;
        protected readonly string carpeta;
        /// <summary>
        /// Captured before the constructor replaces GLOBAL.CONFIG, so Dispose can restore it.
        /// </summary>
        private readonly CLS_Config99 configAnterior = GLOBAL.CONFIG;
        private readonly DataRow generalAnterior;

        protected SolicitudesTestBase(string prefijoCarpeta)
        {
            // A new GUID for each instance, so no two tests share a download folder.
            carpeta = Path.Combine(Path.GetTempPath(), prefijoCarpeta + Guid.NewGuid().ToString("N"));
            SatStandInFixture.Start();
            SatStandInFixture.StoreFiel();
            SqlServerStandInFixture.Start(Conn);
            GLOBAL.CONFIG = new CLS_Config99(string.Empty, AppDomain.CurrentDomain.BaseDirectory)
            {
                SystemConnectionString = Conn,
                PassConnectionString = Conn,
                CONN_STRING_BOOK = Conn,
                ProjectCode = "1"
            };
            // Only the first row is kept, while the UPDATE in General has no WHERE and sets every
            // row.
            generalAnterior = SqlHelper.ExecuteDatatable("SELECT DownloadZipPath, EsDemo FROM ConfiguracionGeneral", Conn).Rows[0];
            General(carpeta, false);
            // With these tables emptied, Nueva's Single() and Acciones see only what this test
            // creates.
            foreach (string tabla in new[] { "SATWSSolicitud", "SATWSSolicitudUsuario", "SATWSControlSolicitud" })
            {
                SqlHelper.ExecuteNonQuery("DELETE FROM " + tabla, Conn);
            }
        }

        public virtual void Dispose()
        {
            // The saved DataRow still holds the old values after its query is done, and they are
            // written back as they were.
            General(generalAnterior["DownloadZipPath"], generalAnterior["EsDemo"]);
            GLOBAL.CONFIG = configAnterior;
            // The static ConnectionString is cleared so a value set during this test does not
            // carry into the next one.
            CLS_SATWSProcess.ConnectionString = null;
            if (Directory.Exists(carpeta)) Directory.Delete(carpeta, true);
        }

        private static void General(object downloadZipPath, object esDemo)
        {
            SqlHelper.ExecuteNonQuery("UPDATE ConfiguracionGeneral SET DownloadZipPath = @Ruta, EsDemo = @EsDemo",
                new Hashtable { { "@Ruta", downloadZipPath }, { "@EsDemo", esDemo } }, Conn);
        }

        /// <summary>A user request for the company's issued CFDI of the range, stored with its first SAT request (Nueva).</summary>
        protected static CLS_SolicitudInfo Nueva(DateTime inicial, DateTime final)
        {
            // Start stores the user request and returns its id; the first SAT request is stored
            // with it.
            int idUsuario = new CLS_EnvioSolicitudUsuario { ConnectionString = Conn }.Start(new CLS_SolicitudUsuario_Info
            {
                FechaInicial = inicial,
                FechaFinal = final,
                TipoComprobante = CLS_SolicitudUsuario_Info.Tipo_Comprobante.Emitidos,
                ModoEnvio = CLS_SolicitudUsuario_Info.Modo_Envio.Usuario
            });
            // Single() throws if Start stored no request or more than one.
            return Solicitudes(idUsuario).Single();
        }

        protected static List<CLS_SolicitudInfo> Solicitudes(int idUsuario)
        {
            // Every request is read and then filtered in memory by user request.
            return new CLS_Solicitud_BAL(Conn).GetSolicitudInfo().Where(s => s.IdSolicitudUsuario == idUsuario).ToList();
        }

        protected static CLS_SolicitudInfo Leer(int id)
        {
            return new CLS_Solicitud_BAL(Conn).GetSolicitudById(id);
        }

        protected static List<Accion> Acciones(int idUsuario)
        {
            // ORDER BY Id returns the actions in the order they were logged; the stored integer is
            // cast back to the enum.
            return SqlHelper.ExecuteDatatable("SELECT Accion FROM SATWSControlSolicitud WHERE IdSolicitudUsuario = @U ORDER BY Id",
                    new Hashtable { { "@U", idUsuario } }, Conn).Rows.Cast<DataRow>()
                .Select(r => (Accion)Convert.ToInt32(r["Accion"])).ToList();
        }
    }
}
