using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using AuditaNETCore.Tests.Import;
using AuditaNETCore.Tests.SatWs;
using Ionic.Zip;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Classes;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using LORVAVEX.PROCNASA;
using LORVAVEX.PROCNASA.BusinessLayer;
using LORVAVEX.PROCNASA.DataAccess;
using Xunit;
using Response = LORVAVEX.PROCNASA.BusinessLayer.CLS_ServerZeroClient.Response;

namespace AuditaNETCore.Tests.Cli
{
    /// <summary>
    /// The command line as its start program runs it: CLS_Execute.ExecuteOption with the typed arguments and a base
    /// folder holding the program's configuration file (Config99.xml as AuditaNETCli ships it), with the seed user
    /// admin/admin of db/40_cli.sql, the SAT and SQL Server stand-ins and the download folder in a temporary folder.
    /// </summary>
    public class ExecuteTests : IDisposable
    {
        /// <summary>
        /// The same connection string serves the direct setup queries, the business classes and
        /// SqlServerStandInFixture.Start.
        /// </summary>
        private const string Conn = SatStandInFixture.ConnectionString;
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so every test instance gets a new
        /// folder. Dispose deletes it with everything under it.
        /// </summary>
        private readonly string carpeta = Path.Combine(Path.GetTempPath(), "cli_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured before the constructor body sets GLOBAL.CONFIG to null, so Dispose can put back
        /// whatever an earlier test or run left there.
        /// </summary>
        private readonly CLS_Config99 configAnterior = GLOBAL.CONFIG;
        private readonly object zipAnterior;

        public ExecuteTests()
        {
            Directory.CreateDirectory(carpeta);
            // Copies the configuration shipped beside the test assembly under Cli into carpeta.
            // Ejecutar passes carpeta as the base folder.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cli", CLS_Config99.FileName), Path.Combine(carpeta, CLS_Config99.FileName));
            // Nothing from an earlier run may stay loaded. The project-switch test reads
            // GLOBAL.CONFIG afterwards to see what the run loaded.
            GLOBAL.CONFIG = null;
            CLS_SATWSProcess.ConnectionString = null;
            zipAnterior = SqlHelper.ExecuteScalar("SELECT DownloadZipPath FROM ConfiguracionGeneral", null, Conn);
            // The download and import tests look for packages under carpeta/ZIP/<IdSolicitud>, so
            // the path must point inside this test's folder.
            SqlHelper.ExecuteNonQuery("UPDATE ConfiguracionGeneral SET DownloadZipPath = @Ruta", new Hashtable { { "@Ruta", Path.Combine(carpeta, "ZIP") } }, Conn);
            // Emptied so that the Single() lookups and the day counts in the tests see only rows
            // made by the test itself.
            foreach (string tabla in new[] { "SATWSSolicitud", "SATWSSolicitudUsuario", "SATWSControlSolicitud", "SatCfdiDiario" })
            {
                SqlHelper.ExecuteNonQuery("DELETE FROM " + tabla, Conn);
            }
            SqlServerStandInFixture.Start(Conn);
        }

        public void Dispose()
        {
            // Restores the path read in the constructor before the folder it pointed to is
            // deleted.
            SqlHelper.ExecuteNonQuery("UPDATE ConfiguracionGeneral SET DownloadZipPath = @Ruta", new Hashtable { { "@Ruta", zipAnterior } }, Conn);
            GLOBAL.CONFIG = configAnterior;
            // Reset rather than restored; the download test sets it so it can call
            // CLS_SATWSProcess directly.
            CLS_SATWSProcess.ConnectionString = null;
            if (Directory.Exists(carpeta)) Directory.Delete(carpeta, true);
        }

        private Response Ejecutar(string args)
        {
            // The first argument is always empty and carpeta is the base folder. The cast assumes
            // that every option answers with a Response.
            return (Response)new CLS_Execute().ExecuteOption(string.Empty, args, carpeta);
        }

        /// <summary>The company's stored request of January 2024 (issued CFDI, keeping the XML), as CLS_EnvioSolicitudUsuario leaves it.</summary>
        private static CLS_SolicitudInfo Guardada()
        {
            // Start returns the id of the new user request. The stored SAT request is then found
            // by that id among all requests, and Single() fails if there is not exactly one.
            int idUsuario = new CLS_EnvioSolicitudUsuario { ConnectionString = Conn }.Start(new CLS_SolicitudUsuario_Info
            {
                FechaInicial = new DateTime(2024, 1, 1),
                FechaFinal = new DateTime(2024, 1, 31, 23, 59, 59),
                TipoComprobante = CLS_SolicitudUsuario_Info.Tipo_Comprobante.Emitidos,
                KeepFiles = true
            });
            return new CLS_Solicitud_BAL(Conn).GetSolicitudInfo().Single(s => s.IdSolicitudUsuario == idUsuario);
        }

        private static string[] Xml(string folder, string patron)
        {
            return Directory.GetFiles(SatStandInFixture.CfdiFolder, patron).Select(f =>
            {
                string destino = Path.Combine(folder, Path.GetFileName(f));
                File.Copy(f, destino);
                return destino;
            }).ToArray();
        }

        [Fact]
        public void Pd_GuardaLaCantidadDeCfdiPorDiaDeLosMetadatosDelSat()
        {
            SatStandInFixture.Start();
            SatStandInFixture.StoreFiel();

            // The range 2024-01-04 to 2024-01-11 is inclusive: Enumerable.Range(4, 8) gives days 4
            // through 11, so eight rows are expected, one per day, including days with a count of
            // zero.
            Response r = Ejecutar("admin admin -pd 2024-01-04 2024-01-11 0 0");

            Assert.True(r.OK, r.Description);
            Assert.Equal("EL PROCESO FINALIZO SIN ERRORES.", r.Description);
            DataTable dias = SqlHelper.ExecuteDatatable("SELECT Fecha, Cantidad FROM SatCfdiDiario WHERE TipoComprobante = 0 ORDER BY Fecha", Conn);
            Assert.Equal(Enumerable.Range(4, 8).Select(d => new DateTime(2024, 1, d)), dias.Rows.Cast<DataRow>().Select(d => Convert.ToDateTime(d["Fecha"])));
            // Issued on the 5th and the 10th (type I); the credit note of the 20th is out of the range.
            Assert.Equal(new[] { 0, 1, 0, 0, 0, 0, 1, 0 }, dias.Rows.Cast<DataRow>().Select(d => Convert.ToInt32(d["Cantidad"])));
        }

        [Fact]
        public void De_GuardaLaSolicitudDeUsuarioYSuPrimeraSolicitudAlSat()
        {
            // Only one user request and one SAT request may exist afterwards, because the
            // constructor emptied both tables.
            Response r = Ejecutar("admin admin -de 2024-01-01 2024-01-31 1 1 0 0");

            Assert.True(r.OK, r.Description);
            DataRow usuario = SqlHelper.ExecuteDatatable("SELECT * FROM SATWSSolicitudUsuario", Conn).Rows.Cast<DataRow>().Single();
            Assert.StartsWith("Se registró la solicitud de usuario " + usuario["Id"], r.Description);
            Assert.Equal((int)CLS_SolicitudUsuario_Info.Tipo_Comprobante.Recibidos, Convert.ToInt32(usuario["TipoComprobante"]));
            CLS_SolicitudInfo solicitud = new CLS_Solicitud_BAL(Conn).GetSolicitudInfo().Single();
            Assert.Equal(Convert.ToInt32(usuario["Id"]), solicitud.IdSolicitudUsuario);
            Assert.Equal(CLS_SolicitudInfo.Estatus.Nueva, solicitud.EstatusAuditaNET);
            Assert.Equal(new DateTime(2024, 1, 1), solicitud.FechaInicial);
            Assert.Equal(new DateTime(2024, 1, 31, 23, 59, 59), solicitud.FechaFinal);
            Assert.Equal(SatStandInFixture.Rfc, solicitud.RFCReceptor);
            Assert.True(solicitud.Overwrite);
            Assert.False(solicitud.KeepFiles);
        }

        /// <summary>
        /// Trace of the two cases: "0 3" gives a start of Today-4 and an end of Today minus one
        /// second (the last second of yesterday); adding "1" moves the start to Today-1, so only
        /// that last day remains. The 2000 dates typed in the arguments are overridden in both
        /// cases.
        /// </summary>
        [Theory]
        [InlineData("0 3", -4)]
        [InlineData("0 3 1", -1)]
        public void De_DiasAnterioresAyerYSoloUltimoDiaFijanElRango(string parametros, int diasInicial)
        {
            Response r = Ejecutar("admin admin -de 2000-01-01 2000-01-31 0 0 " + parametros);

            Assert.True(r.OK, r.Description);
            CLS_SolicitudInfo solicitud = new CLS_Solicitud_BAL(Conn).GetSolicitudInfo().Single();
            Assert.Equal(DateTime.Today.AddDays(diasInicial), solicitud.FechaInicial);
            Assert.Equal(DateTime.Today.AddSeconds(-1), solicitud.FechaFinal);
        }

        [Fact]
        public void X_DescargaLosPaquetesDeUnaSolicitudGuardada()
        {
            SatStandInFixture.Start();
            SatStandInFixture.StoreFiel();
            CLS_SolicitudInfo solicitud = Guardada();
            // The request is sent and verified directly, with ref updating solicitud (its SAT id
            // among other fields), and then saved. After that, -x only has to download the
            // packages.
            CLS_SATWSProcess.ConnectionString = Conn;
            Assert.Equal(string.Empty, CLS_SATWSProcess.SendRequestWSSAT(ref solicitud));
            new CLS_Verificacion_BAL(Conn).SaveVerificacionInfo(CLS_SATWSProcess.VerifyRequestWSSAT(ref solicitud));
            new CLS_Solicitud_BAL(Conn).Save(solicitud);

            Response r = Ejecutar("admin admin -x " + solicitud.Id);

            Assert.True(r.OK, r.Description);
            // Three issued CFDI in January, two per package.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(carpeta, "ZIP", solicitud.IdSolicitud), "*.zip").Length);
        }

        [Fact]
        public void Pi_ExtraeLosPaquetesYLosImporta()
        {
            CLS_SolicitudInfo solicitud = Guardada();
            solicitud.IdSolicitud = Guid.NewGuid().ToString().ToUpperInvariant();
            solicitud.EstatusAuditaNET = CLS_SolicitudInfo.Estatus.Descargada;
            new CLS_Solicitud_BAL(Conn).Save(solicitud);
            string paquetes = Path.Combine(carpeta, "ZIP", solicitud.IdSolicitud);
            Directory.CreateDirectory(Path.Combine(paquetes, "xml"));
            using (var zip = new ZipFile())
            {
                // Files are added without their folder path (false), at the root of the archive.
                // Removing the xml folder afterwards means the .xml files counted later can only
                // come from extraction.
                zip.AddFiles(Xml(Path.Combine(paquetes, "xml"), "emitido_*.xml"), false, string.Empty);
                zip.Save(Path.Combine(paquetes, solicitud.IdSolicitud + "_01.zip"));
            }
            Directory.Delete(Path.Combine(paquetes, "xml"), true);

            Response r = Ejecutar("admin admin -pi " + solicitud.Id);

            Assert.True(r.OK, r.Description);
            Assert.Equal(3, Directory.GetFiles(paquetes, "*.xml").Length);
            Assert.Equal(3L, SqlHelper.ExecuteScalar("SELECT count(*) FROM impCfdiMaestra WHERE IdSolicitud = @Id", new Hashtable { { "@Id", solicitud.IdSolicitud } }, Conn));
        }

        [Fact]
        public void Pxm_ImportaUnaCarpeta()
        {
            string xml = Path.Combine(carpeta, "xml");
            Directory.CreateDirectory(xml);
            Xml(xml, "*.xml");

            // Arguments after the folder are flags; the existing comment below names the third
            // one.
            Response r = Ejecutar("admin admin -pxm " + xml + " 1 1 0 0 0 0 0 0");

            // Saved, and the files kept (third parameter).
            Assert.True(r.OK, r.Description);
            Assert.Equal(5L, SqlHelper.ExecuteScalar("SELECT count(*) FROM impCfdiMaestra", null, Conn));
            Assert.Equal(5, Directory.GetFiles(xml, "*.xml").Length);
        }

        [Theory]
        [InlineData("admin mala -pd", "El login o la contraseña no son correctos.")]
        [InlineData("admin", "No se ingresó el usuario y la contraseña.")]
        [InlineData("admin admin", "No se ingresó la opcion a realizar.")]
        [InlineData("admin admin -zz 1", "La opción <<-zz>> no existe. Por favor valide las opciones del programa.")]
        public void Login_YOpcion_ErroresRespondenOkFalso(string args, string mensaje)
        {
            Response r = Ejecutar(args);

            Assert.False(r.OK);
            Assert.Equal(mensaje, r.Description);
            // The answer package: one row of ten columns, the message in the third.
            var paquete = new DataSet();
            // r.Data holds an XML DataSet. Read without a schema, every column is inferred as a
            // string, so "1" and "False" are compared as text.
            paquete.ReadXml(new StringReader(r.Data));
            Assert.Equal(new object[] { "1", "False", mensaje }, paquete.Tables["DGG_EMP_PAGO"].Rows[0].ItemArray.Take(3));
        }

        [Theory]
        [InlineData("admin admin -pd 2024-01-04 2024-01-11 2 0", "Los parámetros de selección de emisión del CFDI como emisor o receptor no son válidos")]
        [InlineData("admin admin -de 2024-01-01 2024-01-31 1", "debe ingresar todos los parámetros requeridos")]
        [InlineData("admin admin -x 1 -MinetraLicense_42", "El servicio de licencias rechazó la solicitud del proyecto con Id : 42.")]
        public void Parametros_NoValidosRespondenOkFalso(string args, string mensaje)
        {
            Response r = Ejecutar(args);

            Assert.False(r.OK);
            Assert.Contains(mensaje, r.Description);
        }

        [Fact]
        public void MinetraLicense_ProyectoSinConexionRespondeOkFalso()
        {
            // Projects.sys beside the test assembly is the local project store. Project 2 is
            // appended with an EbookDatabase that the connection cannot open, and the finally
            // block restores the file even when an assertion fails.
            string proyectos = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Projects.sys");
            string original = File.ReadAllText(proyectos);
            File.WriteAllText(proyectos, original.Replace("</Projects>", "<Project><Id>2</Id><ConfigurationName>Sin base</ConfigurationName>" +
                "<PasswordServer>127.0.0.1</PasswordServer><PasswordUser>auditanet</PasswordUser><PasswordPassword>auditanet</PasswordPassword>" +
                "<PasswordDatabase>auditanet</PasswordDatabase><EbookDatabase>sin_base</EbookDatabase><EstuderDatabase>auditanet</EstuderDatabase></Project></Projects>"));
            try
            {
                Response r = Ejecutar("admin admin -x 1 -MinetraLicense_2");

                Assert.False(r.OK);
                Assert.Equal("No se pudo realizar la conexión con la configuración del proyecto con Id :2.", r.Description);
            }
            finally
            {
                File.WriteAllText(proyectos, original);
            }
        }

        [Fact]
        public void MinetraLicense_CambiaAlProyectoDelAlmacenLocal()
        {
            // Request 999999 does not exist, so the run fails. GLOBAL.CONFIG must still hold
            // project 1's values, which shows the switch came first.
            Response r = Ejecutar("admin admin -x 999999 -MinetraLicense_1");

            // The switch happens before the option runs; the option then fails on the missing request.
            Assert.Contains("No existe la solicitud 999999.", r.Description);
            Assert.Equal("1", GLOBAL.CONFIG.ProjectCode);
            Assert.Equal("AuditaNET local", GLOBAL.CONFIG.ProjectName);
            Assert.Equal("000001", GLOBAL.CONFIG.CLAVE_SISTEMA);
            Assert.Equal("Data Source=127.0.0.1;Initial Catalog=auditanet;User ID=auditanet;Password=auditanet;", GLOBAL.CONFIG.SystemConnectionString);
        }
    }
}
