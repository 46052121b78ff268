/*
 * Drives CLS_SATWSProcess through send, verify and download against the SatStandInFixture server,
 * with the test e.firma stored in its database. Each test gets its own temporary folder for
 * downloads. The constructor points the static ConnectionString at the fixture database, and
 * Dispose resets it and deletes the folder. Calls must go in order: the send sets IdSolicitud
 * through the ref argument, verify lists the packages, and the verification has to be saved before
 * DownloadFromSWSAT fetches anything. The remaining tests cover a refused send, a period with no
 * CFDI, an unknown package and a missing e.firma.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AuditaNET.Requester;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using Xunit;

namespace AuditaNETCore.Tests.SatWs
{
    /// <summary>The SAT client (send, verify, download) against the SAT stand-in, with the test e.firma in the database.</summary>
    public class SatWsProcessTests : IDisposable
    {
        /// <summary>
        /// A GUID-named folder under the temp path, so files from one test never mix with
        /// another's.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "satws_" + Guid.NewGuid().ToString("N"));

        public SatWsProcessTests()
        {
            SatStandInFixture.Start();
            SatStandInFixture.StoreFiel();
            // The connection string is static and shared by every caller, which is why Dispose
            // sets it back to null.
            CLS_SATWSProcess.ConnectionString = SatStandInFixture.ConnectionString;
        }

        public void Dispose()
        {
            CLS_SATWSProcess.ConnectionString = null;
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        /// <summary>
        /// Covers one January, from the 1st at 00:00:00 to the 31st at 23:59:59. The caller leaves
        /// either RFCEmisor or RFCReceptor empty to ask for issued or for received CFDI.
        /// </summary>
        private static CLS_SolicitudInfo Solicitud(string rfcEmisor, string rfcReceptor, int anio = 2024)
        {
            return new CLS_SolicitudInfo
            {
                RFCSolicitante = SatStandInFixture.Rfc,
                RFCEmisor = rfcEmisor,
                RFCReceptor = rfcReceptor,
                FechaSolicitud = DateTime.Now,
                FechaInicial = new DateTime(anio, 1, 1),
                FechaFinal = new DateTime(anio, 1, 31, 23, 59, 59)
            };
        }

        private static List<string> Entradas(string zip)
        {
            // ToList runs the lazy Select before the using block disposes the archive, so the
            // names are read while it is still open.
            using (var file = Ionic.Zip.ZipFile.Read(zip))
            {
                return file.Entries.Select(e => e.FileName).ToList();
            }
        }

        [Fact]
        public void EnviarVerificarYDescargar_GuardaCadaPaqueteEnLaCarpetaDeLaSolicitud()
        {
            var solicitud = Solicitud(SatStandInFixture.Rfc, string.Empty);

            // The return value is an error text, empty on success. Results come back through the
            // ref request: CodEstatus, and an IdSolicitud that later calls need.
            Assert.Equal(string.Empty, CLS_SATWSProcess.SendRequestWSSAT(ref solicitud));
            Assert.Equal("5000", solicitud.CodEstatus);
            Assert.False(string.IsNullOrEmpty(solicitud.IdSolicitud));

            // Verification updates EstatusAuditaNET on the request and returns the package list:
            // here 3 CFDI in 2 packages.
            CLS_VerificacionInfo verificacion = CLS_SATWSProcess.VerifyRequestWSSAT(ref solicitud);
            Assert.Equal(CLS_SolicitudInfo.Estatus.Terminada, solicitud.EstatusAuditaNET);
            Assert.Equal(3, verificacion.NumeroCFDIs);
            Assert.Equal(2, verificacion.Paquetes.Count);
            // DownloadFromSWSAT needs this saved verification; the unknown-package test shows that
            // without one it returns nothing and reports "Sin respuesta".
            new CLS_Verificacion_BAL(SatStandInFixture.ConnectionString).SaveVerificacionInfo(verificacion);

            string error = string.Empty;
            // Each package is written to folder/IdSolicitud/IdPaquete.zip, and the returned list
            // keeps the verification's package order.
            List<CLS_DescargaInfo> descargas = CLS_SATWSProcess.DownloadFromSWSAT(ref solicitud, folder, ref error);
            Assert.Equal(string.Empty, error);
            Assert.Equal(verificacion.Paquetes.Select(p => p.IdPaquete), descargas.Select(d => d.IdPaquete));
            // Gathers the XML entries of both packages; sorting before the comparison ignores how
            // they are split between the zips.
            var xml = descargas.SelectMany(d => Entradas(Path.Combine(folder, solicitud.IdSolicitud, d.IdPaquete + ".zip")));
            Assert.Equal(new[] { "5C7B0B8E-1E44-4A8E-9A55-0F1D2C3B4A01.xml", "5C7B0B8E-1E44-4A8E-9A55-0F1D2C3B4A02.xml", "5C7B0B8E-1E44-4A8E-9A55-0F1D2C3B4A03.xml" },
                xml.OrderBy(x => x));

            string zip = Path.Combine(folder, solicitud.IdSolicitud, verificacion.Paquetes[1].IdPaquete + ".zip");
            // The zip is deleted first, so the single download below has to write it again at the
            // same path.
            File.Delete(zip);
            CLS_DescargaInfo una = CLS_SATWSProcess.DownloadFromSWSATOneByOne(ref solicitud, folder, ref error, verificacion.Paquetes[1]);
            Assert.Equal(string.Empty, error);
            Assert.Equal("5000", una.CodEstatus);
            // The second package holds one entry, so the 3 CFDI are packed 2 + 1.
            Assert.Single(Entradas(zip));
        }

        [Fact]
        public void SolicitudDeMetadata_DescargaLasLineasDeMetadatosDeLosRecibidos()
        {
            // An empty emitter with the company as receiver asks for received CFDI, and the
            // Metadata type asks for metadata lines instead of XML.
            var solicitud = Solicitud(string.Empty, SatStandInFixture.Rfc);

            Assert.Equal(string.Empty, CLS_SATWSProcess.SendRequestWSSAT(ref solicitud, TipoDescargaMasivaTerceros.Metadata));
            CLS_VerificacionInfo verificacion = CLS_SATWSProcess.VerifyRequestWSSAT(ref solicitud);
            string error = string.Empty;
            // Single() also asserts that the metadata request produced exactly one package.
            CLS_DescargaInfo descarga = CLS_SATWSProcess.DownloadFromSWSATOneByOne(ref solicitud, folder, ref error, verificacion.Paquetes.Single());

            Assert.Equal(string.Empty, error);
            using (var zip = Ionic.Zip.ZipFile.Read(Path.Combine(folder, solicitud.IdSolicitud, descarga.NombreZip)))
            using (var reader = new StreamReader(zip.Entries.Single().OpenReader()))
            {
                // Splitting on CRLF with empty entries removed leaves 3 lines. The assert checks
                // the second, whose fields are separated by '~'.
                string[] lineas = reader.ReadToEnd().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(3, lineas.Length);
                Assert.Equal("5C7B0B8E-1E44-4A8E-9A55-0F1D2C3B4A04~BBB010101BB1~PROVEEDOR UNO~AAA010101AAA~EMPRESA DE PRUEBA~SAT970701NN3~2024-01-12 16:45:00~2024-01-12 16:45:59~348.00~I~1~",
                    lineas[1]);
            }
        }

        [Fact]
        public void SolicitudRechazada_SinIdSolicitud_YLaDeUnPeriodoSinCfdiSeVerificaRechazada()
        {
            // Asking for another RFC's issued CFDI returns no error text, but the send is refused:
            // the code differs from the accepted one and IdSolicitud is empty rather than null.
            var ajena = Solicitud("BBB010101BB1", string.Empty);
            Assert.Equal(string.Empty, CLS_SATWSProcess.SendRequestWSSAT(ref ajena));
            Assert.Equal("5001", ajena.CodEstatus);
            Assert.Equal(string.Empty, ajena.IdSolicitud);

            // A January 2023 request is accepted at send, but verification ends Rechazada with no
            // packages.
            var vacia = Solicitud(SatStandInFixture.Rfc, string.Empty, 2023);
            Assert.Equal(string.Empty, CLS_SATWSProcess.SendRequestWSSAT(ref vacia));
            CLS_VerificacionInfo verificacion = CLS_SATWSProcess.VerifyRequestWSSAT(ref vacia);
            Assert.Equal(CLS_SolicitudInfo.Estatus.Rechazada, vacia.EstatusAuditaNET);
            Assert.Equal("5004", verificacion.CodigoEstadoSolicitud);
            Assert.Empty(verificacion.Paquetes);
        }

        [Fact]
        public void PaqueteQueNoExiste_NoSeGuarda_YSinVerificacionGuardadaNoSeDescargaNada()
        {
            var solicitud = Solicitud(SatStandInFixture.Rfc, string.Empty);
            // An uppercase GUID that was never sent, so the server knows neither it nor its
            // package.
            solicitud.IdSolicitud = Guid.NewGuid().ToString().ToUpperInvariant();
            string error = string.Empty;

            // The package id follows the IdSolicitud + "_01" form. The server's code reaches the
            // error text, RutaZip stays null and no file is written anywhere under the folder.
            CLS_DescargaInfo descarga = CLS_SATWSProcess.DownloadFromSWSATOneByOne(ref solicitud, folder, ref error,
                new CLS_PaqueteInfo { IdPaquete = solicitud.IdSolicitud + "_01" });
            Assert.Contains("CodEstatus: 5007", error);
            Assert.Null(descarga.RutaZip);
            Assert.Empty(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));

            // The error is passed by ref, so it is cleared first; the "Sin respuesta" found
            // afterwards then comes only from this call.
            error = string.Empty;
            Assert.Empty(CLS_SATWSProcess.DownloadFromSWSAT(ref solicitud, folder, ref error));
            Assert.Contains("Sin respuesta", error);
        }

        [Fact]
        public void SinEFirmaGuardada_NoSeEnviaNiSeVerifica()
        {
            // With the stored e.firma deleted, the send returns a message instead of failing and
            // IdSolicitud stays null. Verify then returns null rather than a result.
            SatStandInFixture.DeleteFiel();
            var solicitud = Solicitud(SatStandInFixture.Rfc, string.Empty);

            Assert.Contains("No se encontró información para sacar el CSD", CLS_SATWSProcess.SendRequestWSSAT(ref solicitud));
            Assert.Null(solicitud.IdSolicitud);
            Assert.Null(CLS_SATWSProcess.VerifyRequestWSSAT(ref solicitud));
        }
    }
}
