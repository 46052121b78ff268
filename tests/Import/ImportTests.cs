/*
 * Tests the CFDI import at two levels. StartImport runs over a folder of sample files copied from
 * the test output and is checked against the rows written to the import and payroll tables.
 * CLS_LoaderDataSet.Load runs on single files and is checked in the DataSet it returns. Each test
 * has its own folder, with an Errores subfolder for rejected files. Each test also sets
 * GLOBAL.CONFIG, GLOBAL.gUsuario and ConfiguracionGeneral.FolderFacturasEmitidas, which Dispose
 * restores after emptying impCfdiMaestra. Cargador builds every direct loader the same way, so the
 * loader tests differ only in their file and the overwrite flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using CFDLib.Entities.Complementos.Nomina12;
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
    /// The CFDI import: CLS_ImportarCFDISATv2 over a folder, saved through the SQL Server stand-in into the import tables,
    /// then the loader's rules: version detection, a UUID already stored, a file that cannot be loaded.
    /// </summary>
    public class ImportTests : IDisposable
    {
        private const string Conn = "Data Source=127.0.0.1;Initial Catalog=auditanet;User ID=auditanet;Password=auditanet;Connect Timeout=3";
        /// <summary>
        /// The UUIDs of the sample files, used to find their saved rows.
        /// </summary>
        private const string UuidFactura = "6F1A2B3C-4D5E-4F60-8A9B-0C1D2E3F4A5B";
        private const string UuidNomina = "A1B2C3D4-E5F6-4A7B-8C9D-0E1F2A3B4C5D";
        private const string UuidLocales = "0C3E5A7B-9D1F-4B2C-8E4A-6F8B0D2E4A6C";

        /// <summary>
        /// A new GUID for each instance keeps every test's files apart.
        /// </summary>
        private readonly string carpeta = Path.Combine(Path.GetTempPath(), "import_" + Guid.NewGuid().ToString("N"));
        private readonly string errores;
        private readonly CLS_Config99 configAnterior = GLOBAL.CONFIG;
        private readonly CLS_USUARIO usuarioAnterior = GLOBAL.gUsuario;
        private readonly object carpetaAnterior;

        public ImportTests()
        {
            // This path is also given to the loader as FolderErrorsDefault, so the assertions look
            // for rejected files here.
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
            // The current folder is saved so Dispose can write it back after the test points it at
            // carpeta.
            carpetaAnterior = SqlHelper.ExecuteScalar("SELECT FolderFacturasEmitidas FROM ConfiguracionGeneral", null, Conn);
            CarpetaEmitidas(carpeta);
            SqlServerStandInFixture.Start(Conn);
        }

        public void Dispose()
        {
            CarpetaEmitidas(carpetaAnterior);
            // Emptied so that a UUID saved here is not found as already stored by the next test.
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
            // File.Copy throws if the destination exists, so copying the same file twice only
            // works after the first copy is gone. The import removes it, as at the second copy in
            // the overwrite test.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Import", "Data", archivo), destino);
            return destino;
        }

        private static DataTable Tabla(string sql, Hashtable parametros = null)
        {
            return SqlHelper.ExecuteDatatable(sql, parametros, Conn);
        }

        private static DataRow Guardado(string uuid)
        {
            // Single() also fails when a UUID was saved twice.
            return Tabla("SELECT * FROM impCfdiMaestra WHERE UUID = @UUID", new Hashtable { { "@UUID", uuid } }).Rows.Cast<DataRow>().Single();
        }

        private static List<DataRow> Conceptos(object idMaestra)
        {
            // ORDER BY Id returns the concepts in the order they were saved.
            return Tabla("SELECT * FROM impCfdiMaestraDetalle WHERE idMaestra = @Id ORDER BY Id", new Hashtable { { "@Id", idMaestra } }).Rows.Cast<DataRow>().ToList();
        }

        [Fact]
        public void ImportaUnaCarpetaDeCfdiEnLasTablasDeImportacion()
        {
            // pedido.xml is a file that is no CFDI, included to see where it goes.
            foreach (string archivo in new[] { "factura40.xml", "nomina33.xml", "implocal33.xml", "pedido.xml" })
            {
                Copiar(archivo);
            }
            // The folio before the import; the saved ids must start from it.
            int folio = SqlServerStandInFixture.Folio("CFDIMAESTRA", Conn);
            // The employee and product flags are set, and the payroll tables checked below are
            // filled.
            var solicitud = new CLS_SolicitudInfo { Id = 7, IdSolicitud = "REQ-7", ImportEmployes = true, ImportEmployesProduct = true };
            var importador = new CLS_ImportarCFDISATv2(Conn);

            string mensaje = importador.StartImport(solicitud, carpeta);

            // Saved with no error; the order is no CFDI and went to the errors folder, the rest of the files are gone.
            Assert.Equal(string.Empty, mensaje);
            Assert.True(File.Exists(Path.Combine(errores, "pedido.xml")));
            // Each processed file is removed from the folder, whether it was saved or rejected.
            Assert.Empty(Directory.GetFiles(carpeta, "*.xml"));

            // The three CFDI, numbered from the book's folio, which advanced past them.
            Assert.Equal(new[] { folio, folio + 1, folio + 2 }, Tabla("SELECT Id FROM impCfdiMaestra ORDER BY Id").Rows.Cast<DataRow>().Select(r => (int)r[0]));
            Assert.Equal(folio + 3, SqlServerStandInFixture.Folio("CFDIMAESTRA", Conn));

            // CFDI 4.0 invoice: header, concepts and their taxes.
            DataRow factura = Guardado(UuidFactura);
            Assert.Equal("4.0", factura["version"]);
            Assert.Equal(1500.00m, factura["subtotal"]);
            // 1500 subtotal + 240 IVA transferred − 100 ISR withheld = 1640.
            Assert.Equal(1640.00m, factura["total"]);
            Assert.Equal(240.00m, factura["ivatrasladado"]);
            Assert.Equal(100.00m, factura["isrretenido"]);
            Assert.Equal("EKU9003173C9", factura["rfcemisor"]);
            Assert.Equal("86991", factura["domiciliofiscalreceptor"]);
            Assert.Equal(new DateTime(2024, 3, 5, 10, 16, 2), factura["fechatimbrado"]);
            Assert.Equal("REQ-7", factura["idsolicitud"]);
            object libro = SqlHelper.ExecuteScalar("SELECT Id FROM ebLibros WHERE Clave = 'CFDIMAESTRA'", null, Conn);
            Assert.Equal(libro, factura["_etbbookid"]);
            List<DataRow> conceptos = Conceptos(factura["id"]);
            // The concepts, 1000 + 500, add up to the subtotal of 1500. Their IVA, 160 + 80, gives
            // the header's 240, and only the first concept withholds ISR.
            Assert.Equal(new[] { 1000.00m, 500.00m }, conceptos.Select(r => (decimal)r["importe"]));
            Assert.Equal(new[] { 160.00m, 80.00m }, conceptos.Select(r => (decimal)r["ivatrasladado"]));
            Assert.Equal(new[] { 100.00m, 0m }, conceptos.Select(r => (decimal)r["isrretenido"]));

            // CFDI 3.3 payroll receipt: header, the employee and the payroll concepts with their amounts.
            DataRow nomina = Guardado(UuidNomina);
            Assert.Equal("N", nomina["tipodecomprobante"]);
            Assert.Equal(2100.00m, nomina["descuento"]);
            Assert.Equal(9900.00m, nomina["total"]);
            // The payroll receipt yields exactly one employee row.
            DataRow empleado = Tabla("SELECT * FROM gdEmpleados").Rows.Cast<DataRow>().Single();
            Assert.Equal("0001", empleado["numempleado"]);
            Assert.Equal("XOJI740919MDFDMN09", empleado["curp"]);
            Assert.Equal(750.00m, empleado["salariodiariointegrado"]);
            var conceptosNomina = Tabla("SELECT Tipo, Clave, Importe FROM gdProductosUsados ORDER BY Id").Rows.Cast<DataRow>()
                .Select(r => Tuple.Create(r["tipo"] + r["clave"].ToString(), (decimal)r["importe"]));
            // Perceptions 11000 + 500 = 11500, and deductions 1500 + 600 = 2100, which is the
            // header's descuento. 11500 − 2100 + 500 of other payments gives the total of 9900.
            Assert.Equal(new[] { Tuple.Create("P001", 11000m), Tuple.Create("P010", 500m), Tuple.Create("D002", 1500m), Tuple.Create("D001", 600m),
                Tuple.Create("O002", 500m) }, conceptosNomina);

            // CFDI 3.3 with local taxes: the complement's totals in the header.
            DataRow locales = Guardado(UuidLocales);
            Assert.Equal(60.00m, locales["totaltrasladoslocales"]);
            Assert.Equal(40.00m, locales["totalretencioneslocales"]);
            Assert.Equal(2340.00m, locales["total"]);
        }

        /// <summary>Imported again with overwrite, a saved CFDI is deleted with its concepts and saved anew: not doubled.</summary>
        [Fact]
        public void ConSobrescrituraUnCfdiGuardadoSeReemplaza()
        {
            Copiar("factura40.xml");
            // The first import saves the invoice, and its id is kept to compare with later.
            Assert.Equal(string.Empty, new CLS_ImportarCFDISATv2(Conn).StartImport(new CLS_SolicitudInfo { Id = 1 }, carpeta));
            object idAnterior = Guardado(UuidFactura)["id"];
            // The first import removed the file, so this copy can go ahead.
            Copiar("factura40.xml");

            // A different request Id and Overwrite set, so the saved row can be told apart from
            // the old one.
            string mensaje = new CLS_ImportarCFDISATv2(Conn).StartImport(new CLS_SolicitudInfo { Id = 2, Overwrite = true }, carpeta);

            Assert.Equal(string.Empty, mensaje);
            DataRow factura = Guardado(UuidFactura);
            // A new id shows the old row was deleted and inserted again, not updated in place.
            Assert.NotEqual(idAnterior, factura["id"]);
            Assert.Equal(2, factura["solicitudid"]);
            // The old row's concepts went with it; the new row has the file's two.
            Assert.Empty(Conceptos(idAnterior));
            Assert.Equal(2, Conceptos(factura["id"]).Count);
            // pg_tables is the PostgreSQL catalog, and no uuids_tmp table may remain after the
            // import. count comes back as a long.
            Assert.Equal(0L, SqlHelper.ExecuteScalar("SELECT count(*) FROM pg_tables WHERE tablename = 'uuids_tmp'", null, Conn));
        }

        /// <summary>A failure in the additional books (here PostgreSQL rejects their SQL Server statements) comes back in the
        /// import's message; the CFDI itself is saved.</summary>
        [Fact]
        public void UnaFallaEnLosLibrosAdicionalesSeDevuelveEnElMensaje()
        {
            string archivo = Copiar("factura40.xml");
            string xml = File.ReadAllText(archivo);
            // A CuentaPredial element goes into the last concept, just before it closes, so the
            // additional books have something to write.
            File.WriteAllText(archivo, xml.Insert(xml.LastIndexOf("</cfdi:Concepto>"), "<cfdi:CuentaPredial Numero=\"123456\"/>"));

            string mensaje = new CLS_ImportarCFDISATv2(Conn).StartImport(new CLS_SolicitudInfo { Id = 1 }, carpeta);

            Assert.StartsWith("Error al importar los datos adicionales", mensaje);
            // The serie of the saved header shows the CFDI itself went in despite the message.
            Assert.Equal("F", Guardado(UuidFactura)["serie"]);
        }

        private CLS_LoaderDataSet Cargador(bool sobrescribir)
        {
            var cargador = new CLS_LoaderDataSet();
            // Web-service import, the overwrite flag under test, this test's errors folder and a
            // company RFC.
            cargador.SetConfigImport(new CLS_LoaderSettings
            {
                ImportType = CLS_LoaderDataSet.ImportType.WebService,
                Overwrite = sobrescribir,
                FolderErrorsDefault = errores,
                RFCCompany = "AAA010101AAA"
            });
            // The loader's queries come from the two format catalogs.
            cargador.SetLoaderQuery(Conn, Strings.Core.Global.Catalogs.impFormatoMaestra, Strings.Core.Global.Catalogs.impClaseConceptosFormatoMaestra);
            cargador.Message = new CLS_ImportMessage();
            // An empty request; overwriting is taken from the settings above, not from it.
            cargador.SetConfig(new CLS_SolicitudInfo());
            return cargador;
        }

        /// <summary>
        /// A format template: {0} becomes the root's version attribute, and the attribute names are
        /// lower-case.
        /// </summary>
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
            // string.Format fills in the version under test.
            File.WriteAllText(archivo, string.Format(Cfdi32, version));

            DataSet ds = Cargador(false).Load(new List<string> { archivo });

            // Load returns one result row for each file given.
            DataRow resultado = ds.Tables[Resources.TableResultados].Rows.Cast<DataRow>().Single();
            if (carga)
            {
                DataRow enc = ds.Tables["cfdiMaestra"].Rows.Cast<DataRow>().Single();
                Assert.Equal("3.2", enc["Version"]);
                // The total of 116 is the concept's 100 plus 16 of IVA.
                Assert.Equal(116.00m, enc["Total"]);
                Assert.Equal(16.00m, enc["IVATrasladado"]);
                Assert.Equal("Libro", ds.Tables["cfdiMaestraDetalle"].Rows[0]["Descripcion"]);
                // A loaded file counts as one success.
                Assert.Equal(1, resultado[Resources.COLSuccesufl]);
            }
            else
            {
                Assert.Empty(ds.Tables["cfdiMaestra"].Rows);
                Assert.Contains(Resources.MsgErrVersionNoSoportada, resultado[Resources.COLAddenda].ToString());
                // The rejected file is moved under the same name to the errors folder.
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
            // Id 900 holds the invoice's UUID, so the loader finds it already stored.
            SqlHelper.ExecuteNonQuery("INSERT INTO impCfdiMaestra (Id, UUID) VALUES (@Id, @UUID)", new Hashtable { { "@Id", 900 }, { "@UUID", UuidFactura } }, Conn);
            string archivo = Copiar("factura40.xml");
            CLS_LoaderDataSet cargador = Cargador(sobrescribir);

            DataSet ds = cargador.Load(new List<string> { archivo });

            // The file is gone in both cases, and the errors folder is either absent or empty.
            Assert.False(File.Exists(archivo));
            Assert.False(Directory.Exists(errores) && Directory.GetFiles(errores).Any());
            if (sobrescribir)
            {
                Assert.Equal(UuidFactura, ds.Tables["cfdiMaestra"].Rows[0]["UUID"]);
                // dtUUIDsExistentes holds the stored id and UUID to be deleted before the new row
                // is saved.
                DataRow existente = cargador.dtUUIDsExistentes.Rows.Cast<DataRow>().Single();
                Assert.Equal(900, existente[Resources.COLId]);
                Assert.Equal(UuidFactura, existente[Resources.COLUUID]);
            }
            else
            {
                Assert.Empty(ds.Tables["cfdiMaestra"].Rows);
                Assert.Empty(cargador.dtUUIDsExistentes.Rows);
                // A skipped file is reported with MsgErrComple as its note.
                Assert.Equal(Resources.MsgErrComple, ds.Tables[Resources.TableResultados].Rows[0][Resources.COLAddenda]);
            }
        }

        /// <summary>The local taxes complement (implocal prefix): its totals, its withholdings and its transfers, each with its tax name.</summary>
        [Fact]
        public void LosImpuestosLocalesSeCarganConTotalesRetencionesYTraslados()
        {
            DataSet ds = Cargador(false).Load(new List<string> { Copiar("implocal33.xml") });

            DataRow encabezado = ds.Tables["tblEncImpLocales"].Rows.Cast<DataRow>().Single();
            // Convert.ToDecimal keeps the check valid whatever numeric type the column holds.
            Assert.Equal(40.00m, Convert.ToDecimal(encabezado["_TotImpret"]));
            Assert.Equal(60.00m, Convert.ToDecimal(encabezado["_TotImptras"]));
            DataRow retencion = ds.Tables["tblRetImpLocales"].Rows.Cast<DataRow>().Single();
            Assert.Equal("Cedular", retencion["_ImpLocalReten"]);
            Assert.Equal(40.00m, Convert.ToDecimal(retencion["_Importeret"]));
            DataRow traslado = ds.Tables["tblTrasImpLocales"].Rows.Cast<DataRow>().Single();
            Assert.Equal("ISH", traslado["_ImpLocal"]);
            Assert.Equal(60.00m, Convert.ToDecimal(traslado["_ImporteTraslad"]));
        }

        /// <summary>Each payroll other-payment gets only the employment subsidy or the balance compensation nested in it.</summary>
        [Fact]
        public void CadaOtroPagoDeNominaTomaSoloSuSubsidioOCompensacion()
        {
            // A second OtroPago is added after the file's own, carrying only a compensation. The
            // first carries the employment subsidy of 500.
            string xml = File.ReadAllText(Copiar("nomina33.xml")).Replace("</nomina12:OtrosPagos>",
                "<nomina12:OtroPago TipoOtroPago=\"004\" Clave=\"004\" Concepto=\"Compensacion\" Importe=\"0.00\">" +
                "<nomina12:CompensacionSaldosAFavor SaldoAFavor=\"300.00\" Año=\"2023\" RemanenteSalFav=\"100.00\"/></nomina12:OtroPago></nomina12:OtrosPagos>");
            var ds = new DataSet();
            // ReadXml infers the tables from the XML, as the loader gets them.
            ds.ReadXml(new StringReader(xml));

            // A complement with an empty element list is passed, so only the DataSet supplies
            // payroll data.
            NominaEntity nomina = new CLS_LoaderDataSet().CreateNomina12Object3_3(ds, new CFDlibSerializer.Entities.Cfd33.Comprobante
            {
                Complemento = new CFDlibSerializer.Entities.Cfd33.ComprobanteComplemento { Any = new List<XmlElement>() }
            });

            // Index 0 is the file's original payment and index 1 the one added above; each must
            // carry only its own nested element.
            Assert.Equal(500m, nomina.OtrosPagos[0].SubsidioAlEmpleo.SubsidioCausado);
            Assert.Null(nomina.OtrosPagos[0].CompensacionSaldosAFavor);
            Assert.Null(nomina.OtrosPagos[1].SubsidioAlEmpleo);
            Assert.Equal(300m, nomina.OtrosPagos[1].CompensacionSaldosAFavor.SaldoAFavor);
        }

        /// <summary>A file that cannot be loaded goes to the errors folder with its message; one that fails half-way through
        /// the mapping leaves none of its rows behind.</summary>
        [Theory]
        [InlineData("<cfdi:Comprobante xmlns:cfdi=\"http://www.sat.gob.mx/cfd/4\" Version=\"4.0\">", "XML inválido: ")]
        [InlineData("implocal33.xml", "Error al mapear el comprobante: ")]
        public void UnArchivoQueNoSeCargaVaALaCarpetaDeErrores(string contenido, string error)
        {
            string archivo = Path.Combine(carpeta, "malo.xml");
            // There are two cases: inline text with an unclosed root, or a sample file spoiled by
            // a non-numeric amount.
            if (contenido.EndsWith(".xml"))
            {
                // "sesenta" parses as no number, so the file fails during mapping, after it has
                // been read as XML.
                File.WriteAllText(archivo, File.ReadAllText(Copiar(contenido)).Replace("TotaldeTraslados=\"60.00\"", "TotaldeTraslados=\"sesenta\""));
            }
            else
            {
                File.WriteAllText(archivo, contenido);
            }

            DataSet ds = Cargador(false).Load(new List<string> { archivo });

            Assert.True(File.Exists(Path.Combine(errores, "malo.xml")));
            DataRow resultado = ds.Tables[Resources.TableResultados].Rows.Cast<DataRow>().Single();
            // The failed file counts once under COLFallos.
            Assert.Equal(1, resultado[Resources.COLFallos]);
            Assert.Contains(error, resultado[Resources.COLAddenda].ToString());
            // None of the file's rows remain, including the local-tax transfers that are mapped
            // before the bad total.
            Assert.Empty(ds.Tables["cfdiMaestra"].Rows);
            Assert.Empty(ds.Tables["cfdiMaestraDetalle"].Rows);
            Assert.Empty(ds.Tables["tblTrasImpLocales"].Rows);
        }
    }
}
