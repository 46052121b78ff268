using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess.Importacion;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties;
using LORVAVEX.PROCNASA;
using LORVAVEX.PROCNASA.BusinessLayer;
using LORVAVEX.PROCNASA.Classes;
using LORVAVEX.PROCNASA.DataAccess;
using Xunit;

namespace AuditaNETCore.Tests.Import
{
    /// <summary>
    /// The CFDI import: CLS_ImportarCFDISATv2 over a folder (the save needs SQL Server, so the run ends there and the test
    /// checks the import tables the loader filled), then the loader's rules: version detection, a UUID already stored, a
    /// file that cannot be loaded.
    /// </summary>
    public class ImportTests : IDisposable
    {
        // A short connect timeout: the save's SQL Server connection (there is none here) fails after it.
        private const string Conn = "Data Source=127.0.0.1;Initial Catalog=auditanet;User ID=auditanet;Password=auditanet;Connect Timeout=3";
        private const string UuidFactura = "6F1A2B3C-4D5E-4F60-8A9B-0C1D2E3F4A5B";
        private const string UuidNomina = "A1B2C3D4-E5F6-4A7B-8C9D-0E1F2A3B4C5D";
        private const string UuidLocales = "0C3E5A7B-9D1F-4B2C-8E4A-6F8B0D2E4A6C";

        private readonly string carpeta = Path.Combine(Path.GetTempPath(), "import_" + Guid.NewGuid().ToString("N"));
        private readonly string errores;
        private readonly CLS_Config99 configAnterior = GLOBAL.CONFIG;
        private readonly CLS_USUARIO usuarioAnterior = GLOBAL.gUsuario;
        private readonly object carpetaAnterior;

        public ImportTests()
        {
            errores = carpeta + "\\Errores";
            Directory.CreateDirectory(carpeta);
            GLOBAL.CONFIG = new CLS_Config99(string.Empty, AppDomain.CurrentDomain.BaseDirectory)
            {
                SystemConnectionString = Conn,
                LicenseSerial = string.Empty,
                Username = "admin",
                ProjectCode = "1"
            };
            GLOBAL.gUsuario = new CLS_USUARIO { Login = "admin", Iniciales = "ADM" };
            carpetaAnterior = SqlHelper.ExecuteScalar("SELECT FolderFacturasEmitidas FROM ConfiguracionGeneral", null, Conn);
            CarpetaEmitidas(carpeta);
            SqlHelper.ExecuteNonQuery("DELETE FROM impCfdiMaestra", Conn);
        }

        public void Dispose()
        {
            CarpetaEmitidas(carpetaAnterior);
            SqlHelper.ExecuteNonQuery("DELETE FROM impCfdiMaestra", Conn);
            GLOBAL.CONFIG = configAnterior;
            GLOBAL.gUsuario = usuarioAnterior;
            if (Directory.Exists(carpeta)) Directory.Delete(carpeta, true);
        }

        private static void CarpetaEmitidas(object ruta)
        {
            SqlHelper.ExecuteNonQuery("UPDATE ConfiguracionGeneral SET FolderFacturasEmitidas = @Ruta", new Hashtable { { "@Ruta", ruta } }, Conn);
        }

        private string Copiar(string archivo)
        {
            string destino = Path.Combine(carpeta, archivo);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Import", "Data", archivo), destino);
            return destino;
        }

        private static DataRow Renglon(DataSet ds, string tabla, string uuid)
        {
            return ds.Tables[tabla].Rows.Cast<DataRow>().Single(r => r["UUID"].ToString() == uuid);
        }

        [Fact]
        public void ImportaUnaCarpetaDeCfdiHastaElGuardadoEnSqlServer()
        {
            foreach (string archivo in new[] { "factura40.xml", "nomina33.xml", "implocal33.xml", "pedido.xml" })
            {
                Copiar(archivo);
            }
            var solicitud = new CLS_SolicitudInfo { Id = 7, IdSolicitud = "REQ-7", ImportEmployes = true, ImportEmployesProduct = true };
            var importador = new CLS_ImportarCFDISATv2(Conn);
            DataSet ds = null;
            Action<DataSet> registrar = d => ds = d;
            CLS_LoaderDataSet.ResultadoRegistrado += registrar;
            string mensaje;
            try
            {
                mensaje = importador.StartImport(solicitud, carpeta);
            }
            finally
            {
                CLS_LoaderDataSet.ResultadoRegistrado -= registrar;
            }

            // The run reaches the save, whose SQL Server connection fails (no SQL Server here: SQL network error 40), and
            // nothing failed earlier.
            Assert.False(string.IsNullOrEmpty(mensaje));
            Assert.DoesNotContain(Strings.Errors.processAbortedDueToError, mensaje);
            Assert.Contains("error: 40", mensaje);
            Assert.Equal(Resources.MsgImporting, importador.Message.Title);

            // One result row per file: the three CFDI loaded, the order is no CFDI and went to the errors folder.
            DataTable resultados = ds.Tables[Resources.TableResultados];
            Assert.Equal(4, resultados.Rows.Count);
            Assert.Equal(3, resultados.Rows.Cast<DataRow>().Count(r => (int)r[Resources.COLSuccesufl] == 1));
            DataRow fallo = resultados.Rows.Cast<DataRow>().Single(r => (int)r[Resources.COLFallos] == 1);
            Assert.Contains(Resources.MsgErrXmlMinErp, fallo[Resources.COLAddenda].ToString());
            Assert.True(File.Exists(Path.Combine(errores, "pedido.xml")));
            Assert.Empty(Directory.GetFiles(carpeta, "*.xml"));

            // CFDI 4.0 invoice: header, concepts and their taxes.
            Assert.Equal(3, ds.Tables["cfdiMaestra"].Rows.Count);
            DataRow factura = Renglon(ds, "cfdiMaestra", UuidFactura);
            Assert.Equal("4.0", factura["Version"]);
            Assert.Equal(1500.00m, factura["SubTotal"]);
            Assert.Equal(1640.00m, factura["Total"]);
            Assert.Equal(240.00m, factura["IVATrasladado"]);
            Assert.Equal(100.00m, factura["ISRRetenido"]);
            Assert.Equal("EKU9003173C9", factura["RfcEmisor"]);
            Assert.Equal("86991", factura["DomicilioFiscalReceptor"]);
            Assert.Equal(new DateTime(2024, 3, 5, 10, 16, 2), factura["FechaTimbrado"]);
            Assert.Equal("REQ-7", factura["IdSolicitud"]);
            var conceptos = ds.Tables["cfdiMaestraDetalle"].Rows.Cast<DataRow>().Where(r => Equals(r["idMaestra"], factura["id"])).ToList();
            Assert.Equal(new[] { 1000.00m, 500.00m }, conceptos.Select(r => (decimal)r["Importe"]));
            Assert.Equal(new[] { 160.00m, 80.00m }, conceptos.Select(r => (decimal)r["IVATrasladado"]));
            Assert.Equal(new[] { 100.00m, 0m }, conceptos.Select(r => (decimal)r["ISRRetenido"]));

            // CFDI 3.3 payroll receipt: header, the employee and the payroll concepts with their amounts.
            DataRow nomina = Renglon(ds, "cfdiMaestra", UuidNomina);
            Assert.Equal("N", nomina["TipoDeComprobante"]);
            Assert.Equal(2100.00m, nomina["Descuento"]);
            Assert.Equal(9900.00m, nomina["Total"]);
            DataRow empleado = ds.Tables["catEmpleados"].Rows.Cast<DataRow>().Single();
            Assert.Equal("0001", empleado["NumEmpleado"]);
            Assert.Equal("XOJI740919MDFDMN09", empleado["Curp"]);
            Assert.Equal(750.00m, empleado["SalarioDiarioIntegrado"]);
            var conceptosNomina = ds.Tables["catConceptosNomina"].Rows.Cast<DataRow>().Select(r => Tuple.Create(r["Tipo"] + r["Clave"].ToString(), (decimal)r["Importe"]));
            Assert.Equal(new[] { Tuple.Create("P001", 11000m), Tuple.Create("P010", 500m), Tuple.Create("D002", 1500m), Tuple.Create("D001", 600m),
                Tuple.Create("O002", 500m) }, conceptosNomina);

            // CFDI 3.3 with local taxes: the complement's rows and the totals in the header.
            DataRow locales = Renglon(ds, "cfdiMaestra", UuidLocales);
            Assert.Equal(60.00m, locales["TotalTrasladosLocales"]);
            Assert.Equal(40.00m, locales["TotalRetencionesLocales"]);
            Assert.Equal(2340.00m, locales["Total"]);
            DataRow traslado = ds.Tables["tblTrasImpLocales"].Rows.Cast<DataRow>().Single();
            Assert.Equal("ISH", traslado["_ImpLocal"]);
            Assert.Equal(60.00m, traslado["_ImporteTraslad"]);
            Assert.Equal(locales["id"], traslado["id"]);
            DataRow retencion = ds.Tables["tblRetImpLocales"].Rows.Cast<DataRow>().Single();
            Assert.Equal("Cedular", retencion["_ImpLocalReten"]);
            Assert.Equal(40.00m, retencion["_Importeret"]);
            Assert.Equal(60.00m, ds.Tables["tblEncImpLocales"].Rows[0]["_TotImptras"]);

            // Before the save the importer stamps each mapped table with its book (ebLibros).
            object libro = SqlHelper.ExecuteScalar("SELECT Id FROM ebLibros WHERE Clave = 'CFDIMAESTRA'", null, Conn);
            Assert.All(ds.Tables["cfdiMaestra"].Rows.Cast<DataRow>(), r => Assert.Equal(Convert.ToInt32(libro), r["_ETbBookID"]));
        }

        private CLS_LoaderDataSet Cargador(bool sobrescribir)
        {
            var cargador = new CLS_LoaderDataSet();
            cargador.SetConfigImport(new CLS_LoaderSettings
            {
                ImportType = CLS_LoaderDataSet.ImportType.WebService,
                Overwrite = sobrescribir,
                FolderErrorsDefault = errores,
                RFCCompany = "AAA010101AAA"
            });
            cargador.SetLoaderQuery(Conn, Strings.Core.Global.Catalogs.impFormatoMaestra, Strings.Core.Global.Catalogs.impClaseConceptosFormatoMaestra);
            cargador.Message = new CLS_ImportMessage();
            cargador.SetConfig(new CLS_SolicitudInfo());
            return cargador;
        }

        private const string Cfdi32 =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?><cfdi:Comprobante xmlns:cfdi=\"http://www.sat.gob.mx/cfd/3\" version=\"{0}\" " +
            "fecha=\"2016-05-02T09:00:00\" subTotal=\"100.00\" total=\"116.00\" tipoDeComprobante=\"ingreso\" formaDePago=\"PAGO EN UNA SOLA EXHIBICION\" " +
            "metodoDePago=\"01\" LugarExpedicion=\"42501\"><cfdi:Emisor rfc=\"EKU9003173C9\" nombre=\"ESCUELA KEMPER URGATE\"/>" +
            "<cfdi:Receptor rfc=\"XAXX010101000\"/><cfdi:Conceptos><cfdi:Concepto cantidad=\"1\" unidad=\"pieza\" descripcion=\"Libro\" " +
            "valorUnitario=\"100.00\" importe=\"100.00\"/></cfdi:Conceptos><cfdi:Impuestos totalImpuestosTrasladados=\"16.00\"><cfdi:Traslados>" +
            "<cfdi:Traslado impuesto=\"IVA\" tasa=\"16.00\" importe=\"16.00\"/></cfdi:Traslados></cfdi:Impuestos><cfdi:Complemento>" +
            "<tfd:TimbreFiscalDigital xmlns:tfd=\"http://www.sat.gob.mx/TimbreFiscalDigital\" version=\"1.0\" UUID=\"5D7E9A1B-3C5D-4E6F-8A0B-2C4D6E8F0A1B\" " +
            "FechaTimbrado=\"2016-05-02T09:01:00\" noCertificadoSAT=\"00001000000104896520\"/></cfdi:Complemento></cfdi:Comprobante>";

        /// <summary>The version comes from the root's version attribute: a 3.2 file (same namespace as 3.3) is read with the
        /// 3.2 model, a version the loader does not know is rejected.</summary>
        [Theory]
        [InlineData("3.2", true)]
        [InlineData("2.0", false)]
        public void LaVersionSeTomaDelAtributoDelComprobante(string version, bool carga)
        {
            string archivo = Path.Combine(carpeta, "v" + version + ".xml");
            File.WriteAllText(archivo, string.Format(Cfdi32, version));

            DataSet ds = Cargador(false).Load(new List<string> { archivo });

            DataRow resultado = ds.Tables[Resources.TableResultados].Rows.Cast<DataRow>().Single();
            if (carga)
            {
                DataRow enc = ds.Tables["cfdiMaestra"].Rows.Cast<DataRow>().Single();
                Assert.Equal("3.2", enc["Version"]);
                Assert.Equal(116.00m, enc["Total"]);
                Assert.Equal(16.00m, enc["IVATrasladado"]);
                Assert.Equal("Libro", ds.Tables["cfdiMaestraDetalle"].Rows[0]["Descripcion"]);
                Assert.Equal(1, resultado[Resources.COLSuccesufl]);
            }
            else
            {
                Assert.Empty(ds.Tables["cfdiMaestra"].Rows);
                Assert.Contains(Resources.MsgErrVersionNoSoportada, resultado[Resources.COLAddenda].ToString());
                Assert.True(File.Exists(Path.Combine(errores, Path.GetFileName(archivo))));
            }
        }

        /// <summary>A UUID already stored is skipped (and its file dropped, not sent to the errors folder), unless the load
        /// overwrites: then it loads and the stored id is queued for deletion.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UnUuidYaGuardadoSeOmiteOSeSobrescribe(bool sobrescribir)
        {
            SqlHelper.ExecuteNonQuery("INSERT INTO impCfdiMaestra (Id, UUID) VALUES (@Id, @UUID)", new Hashtable { { "@Id", 900 }, { "@UUID", UuidFactura } }, Conn);
            string archivo = Copiar("factura40.xml");
            CLS_LoaderDataSet cargador = Cargador(sobrescribir);

            DataSet ds = cargador.Load(new List<string> { archivo });

            Assert.False(File.Exists(archivo));
            Assert.False(Directory.Exists(errores) && Directory.GetFiles(errores).Any());
            if (sobrescribir)
            {
                Assert.Equal(UuidFactura, ds.Tables["cfdiMaestra"].Rows[0]["UUID"]);
                DataRow existente = cargador.dtUUIDsExistentes.Rows.Cast<DataRow>().Single();
                Assert.Equal(900, existente[Resources.COLId]);
                Assert.Equal(UuidFactura, existente[Resources.COLUUID]);
            }
            else
            {
                Assert.Empty(ds.Tables["cfdiMaestra"].Rows);
                Assert.Empty(cargador.dtUUIDsExistentes.Rows);
                Assert.Equal(Resources.MsgErrComple, ds.Tables[Resources.TableResultados].Rows[0][Resources.COLAddenda]);
            }
        }

        /// <summary>A file that cannot be loaded goes to the errors folder with its message; one that fails half-way through
        /// the mapping leaves none of its rows behind.</summary>
        [Theory]
        [InlineData("<cfdi:Comprobante xmlns:cfdi=\"http://www.sat.gob.mx/cfd/4\" Version=\"4.0\">", "XML inválido: ")]
        [InlineData("implocal33.xml", "Error al mapear el comprobante: ")]
        public void UnArchivoQueNoSeCargaVaALaCarpetaDeErrores(string contenido, string error)
        {
            string archivo = Path.Combine(carpeta, "malo.xml");
            if (contenido.EndsWith(".xml"))
            {
                File.WriteAllText(archivo, File.ReadAllText(Copiar(contenido)).Replace("TotaldeTraslados=\"60.00\"", "TotaldeTraslados=\"sesenta\""));
            }
            else
            {
                File.WriteAllText(archivo, contenido);
            }

            DataSet ds = Cargador(false).Load(new List<string> { archivo });

            Assert.True(File.Exists(Path.Combine(errores, "malo.xml")));
            DataRow resultado = ds.Tables[Resources.TableResultados].Rows.Cast<DataRow>().Single();
            Assert.Equal(1, resultado[Resources.COLFallos]);
            Assert.Contains(error, resultado[Resources.COLAddenda].ToString());
            Assert.Empty(ds.Tables["cfdiMaestra"].Rows);
            Assert.Empty(ds.Tables["cfdiMaestraDetalle"].Rows);
            Assert.Empty(ds.Tables["tblTrasImpLocales"].Rows);
        }
    }
}
