/*
 * Builds the empty DataSet and DataTable shapes that the CFDI import fills. The generic set holds
 * the per-file result table, the header, detail, related, property-account and local-tax tables,
 * and the catalog tables. Separate builders return the table of already stored UUIDs and an
 * additional-books set described by a control table. Every table is declared through Tabla from a
 * flat list of name/type pairs, and the local-tax tables get Auditoria's fixed column block placed
 * first. Each call returns new objects, so nothing is shared between loads.
 */
using System;
using System.Data;
using System.Globalization;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess.Importacion
{
    /// <summary>
    /// Estructura de las tablas de importación que llena la carga de CFDI (CLS_LoaderDataSet) y que el importador copia a
    /// sus libros (impCamposImportacion). En las tablas de libros la columna 2 es el id local del renglón, que el importador
    /// convierte en folio; las columnas idMaestra ligan con el id local del encabezado.
    /// </summary>
    public static class CLS_SchemaTables
    {
        /// <summary>
        /// These constants are both the names given to the DataTables created below and public
        /// keys, so code that looks tables up by them stays in step with this schema.
        /// </summary>
        public const string TablaEncabezado = "cfdiMaestra";
        public const string TablaDetalle = "cfdiMaestraDetalle";
        public const string TablaRelacionados = "cfdiMaestraRelacionados";
        public const string TablaCuentaPredial = "cfdiMaestraCuentaPredial";
        public const string TablaClientes = "catClientes";
        public const string TablaProveedores = "catProveedores";
        public const string TablaEmpleados = "catEmpleados";
        public const string TablaProductosVenta = "catProductosVenta";
        public const string TablaProductosCompra = "catProductosCompra";
        public const string TablaConceptosNomina = "catConceptosNomina";

        public static DataSet StructureGenericDataset()
        {
            // Tables added to the set take this locale, so string comparison, sorting and
            // expression evaluation do not depend on the machine's culture.
            DataSet ds = new DataSet("Importacion") { Locale = CultureInfo.InvariantCulture };

            // Resultado de la carga: un renglón por archivo (Resources.TableResultados).
            Tabla(ds, Resources.TableResultados,
                Resources.COLintIDRegistro, typeof(int), Resources.COLSuccesufl, typeof(int), Resources.COLIdUsuario, typeof(int),
                Resources.COLFechaUsuario, typeof(DateTime), "IdClienteEmpresa", typeof(int), Resources.COLUsuarioUsuario, typeof(string),
                "IdProveedorEmpresa", typeof(int), "IdIntermediarioEmpresa", typeof(int), Resources.COLResultado, typeof(int),
                Resources.COLEstatus, typeof(int), Resources.COLFallos, typeof(int), Resources.COLRuta, typeof(string),
                Resources.COLXML, typeof(string), Resources.COLAddenda, typeof(string), Resources.COLDescripcion, typeof(string),
                Resources.COLUUID, typeof(string), "Version", typeof(string), "Total", typeof(decimal));

            // The header, detail and related tables all start with _pos, _stt and id in that
            // order. No DataRelation or constraint is declared, so matching idMaestra to the
            // header id is left to the code that fills the tables.
            Tabla(ds, TablaEncabezado,
                "_pos", typeof(int), "_stt", typeof(int), "id", typeof(int), "UUID", typeof(string), "Version", typeof(string),
                "Serie", typeof(string), "Folio", typeof(string), "Fecha", typeof(DateTime), "FechaTimbrado", typeof(DateTime),
                "FechaRegistro", typeof(DateTime), "TipoDeComprobante", typeof(string), "FormaPago", typeof(string),
                "MetodoPago", typeof(string), "Moneda", typeof(string), "TipoCambio", typeof(decimal), "SubTotal", typeof(decimal),
                "Descuento", typeof(decimal), "Total", typeof(decimal), "LugarExpedicion", typeof(string), "Exportacion", typeof(string),
                "RfcEmisor", typeof(string), "NombreEmisor", typeof(string), "RegimenFiscalEmisor", typeof(string),
                "RfcReceptor", typeof(string), "NombreReceptor", typeof(string), "UsoCFDI", typeof(string),
                "DomicilioFiscalReceptor", typeof(string), "RegimenFiscalReceptor", typeof(string),
                "TotalImpuestosTrasladados", typeof(decimal), "TotalImpuestosRetenidos", typeof(decimal),
                "IVATrasladado", typeof(decimal), "IEPSTrasladado", typeof(decimal), "IVARetenido", typeof(decimal), "ISRRetenido", typeof(decimal),
                "TotalTrasladosLocales", typeof(decimal), "TotalRetencionesLocales", typeof(decimal),
                "NoCertificadoSAT", typeof(string), "RfcProvCertif", typeof(string), "Complementos", typeof(string),
                "Emitido", typeof(bool), "IdSolicitud", typeof(string), "SolicitudId", typeof(int), "RutaXML", typeof(string));

            // The detail repeats the per-tax columns of the header (IVATrasladado, IEPSTrasladado,
            // IVARetenido, ISRRetenido) at the level of each concept.
            Tabla(ds, TablaDetalle,
                "_pos", typeof(int), "_stt", typeof(int), "id", typeof(int), "idMaestra", typeof(int), "ClaveProdServ", typeof(string),
                "NoIdentificacion", typeof(string), "Cantidad", typeof(decimal), "ClaveUnidad", typeof(string), "Unidad", typeof(string),
                "Descripcion", typeof(string), "ValorUnitario", typeof(decimal), "Importe", typeof(decimal), "Descuento", typeof(decimal),
                "ObjetoImp", typeof(string), "IVATrasladado", typeof(decimal), "IEPSTrasladado", typeof(decimal),
                "IVARetenido", typeof(decimal), "ISRRetenido", typeof(decimal), "NumeroPedimento", typeof(string),
                "ComplementoConcepto", typeof(string));

            // Besides idMaestra, each related row also carries the UUID of its own comprobante
            // next to the UUIDRelacionado it points to.
            Tabla(ds, TablaRelacionados,
                "_pos", typeof(int), "_stt", typeof(int), "id", typeof(int), "idMaestra", typeof(int), "UUID", typeof(string),
                "TipoRelacion", typeof(string), "UUIDRelacionado", typeof(string));

            // El id de una cuenta predial es el id local del concepto al que pertenece.
            Tabla(ds, TablaCuentaPredial, "_pos", typeof(int), "_stt", typeof(int), "id", typeof(int), "Numero", typeof(string));

            // Impuestos locales (CLS_LoaderDataSet.LoadImpuestoLocales): id es el id local del encabezado y ParentId la
            // posición del renglón de tblEncImpLocales.
            Tabla(ds, "tblEncImpLocales", Auditoria("id", typeof(int), "_TotImpret", typeof(decimal), "_TotImptras", typeof(decimal),
                "_ImpLocalVersion", typeof(string)));
            // The retention and transfer tables have the same shape: id, ParentId, then four
            // columns that differ only in name.
            Tabla(ds, "tblRetImpLocales", Auditoria("id", typeof(int), "ParentId", typeof(int), "_ImpLocal", typeof(string),
                "_ImpLocalReten", typeof(string), "_TasaReten", typeof(decimal), "_Importeret", typeof(decimal)));
            Tabla(ds, "tblTrasImpLocales", Auditoria("id", typeof(int), "ParentId", typeof(int), "_ImpLocal", typeof(string),
                "_ImpLocalTraslad", typeof(string), "_TasaTraslad", typeof(decimal), "_ImporteTraslad", typeof(decimal)));

            // Catálogos que se llenan según las banderas de la carga; ClaveRegistro es el id del resultado del archivo.
            Tabla(ds, TablaClientes, "ClaveRegistro", typeof(string), "Rfc", typeof(string), "Nombre", typeof(string),
                "UsoCFDI", typeof(string), "RegimenFiscal", typeof(string), "DomicilioFiscal", typeof(string));
            Tabla(ds, TablaProveedores, "ClaveRegistro", typeof(string), "Rfc", typeof(string), "Nombre", typeof(string),
                "RegimenFiscal", typeof(string));
            Tabla(ds, TablaEmpleados, "ClaveRegistro", typeof(string), "NumEmpleado", typeof(string), "Rfc", typeof(string),
                "Nombre", typeof(string), "Curp", typeof(string), "NumSeguridadSocial", typeof(string), "Puesto", typeof(string),
                "Departamento", typeof(string), "FechaInicioRelLaboral", typeof(DateTime), "PeriodicidadPago", typeof(string),
                "SalarioDiarioIntegrado", typeof(decimal));
            // Both product catalogs are built from this single column list, so adding or changing
            // a column here changes both tables.
            foreach (string tabla in new[] { TablaProductosVenta, TablaProductosCompra })
            {
                Tabla(ds, tabla, "ClaveRegistro", typeof(string), "ClaveProdServ", typeof(string), "NoIdentificacion", typeof(string),
                    "Descripcion", typeof(string), "ClaveUnidad", typeof(string), "Unidad", typeof(string), "ValorUnitario", typeof(decimal));
            }
            // Tipo: P percepción, D deducción, O otro pago.
            Tabla(ds, TablaConceptosNomina, "ClaveRegistro", typeof(string), "Tipo", typeof(string), "TipoSAT", typeof(string),
                "Clave", typeof(string), "Concepto", typeof(string), "Importe", typeof(decimal));

            // Every table here has no primary key, so duplicate rows are not rejected at this
            // level.
            return ds;
        }

        /// <summary>Comprobantes ya guardados que la carga vuelve a cargar (sobrescribir): su Id y su UUID.</summary>
        public static DataTable UUIDExistentes()
        {
            // The table has only two columns and no key, so the same UUID or Id may appear more
            // than once unless the caller prevents it.
            DataTable dt = new DataTable("UUIDsExistentes") { Locale = CultureInfo.InvariantCulture };
            dt.Columns.Add(Resources.COLId, typeof(int));
            dt.Columns.Add(Resources.COLUUID, typeof(string));
            return dt;
        }

        /// <summary>
        /// Libros adicionales: la tabla de control (una fila por tabla: tabla destino, columna y condición de la
        /// asociación con el comprobante guardado) y sus tablas.
        /// </summary>
        public static DataSet StructureAditionalsDataset()
        {
            DataSet ds = new DataSet("Adicionales") { Locale = CultureInfo.InvariantCulture };

            // The control table's column order (TableName, FieldsTbl, FKColumn, PKColumn,
            // WhereSentence) is the positional order that Rows.Add below must follow.
            DataTable control = Tabla(ds, Strings.Core.Global.Catalogs.bookdsAditionals, "TableName", typeof(string), "FieldsTbl", typeof(string),
                "FKColumn", typeof(string), "PKColumn", typeof(string), "WhereSentence", typeof(string));
            // With TableName as key, a second control row for the same table throws
            // ConstraintException, and Rows.Find can fetch a row by table name.
            control.PrimaryKey = new[] { control.Columns["TableName"] };

            // This book table is named with the same constant that the control row uses as its
            // TableName, which is what ties the row to the table.
            Tabla(ds, Strings.Core.Global.Catalogs.impcfdiMaestraCuentaPredialAduana, Strings.Core.Global.Catalogs.impUUID, typeof(string),
                "Tipo", typeof(string), "Numero", typeof(string));
            // Values are positional: FieldsTbl is "impCuentaPredialAduana", FKColumn is left
            // empty, PKColumn is "IdCfdiMaestra", and the condition compares UUID between the
            // aliases m and a.
            control.Rows.Add(Strings.Core.Global.Catalogs.impcfdiMaestraCuentaPredialAduana, "impCuentaPredialAduana", string.Empty,
                "IdCfdiMaestra", "m.UUID = a.UUID");

            return ds;
        }

        /// <summary>
        /// Returns one flat array for Tabla with the 11 fixed pairs first and the caller's pairs
        /// after. For tblEncImpLocales, 22 fixed items plus 8 given items make 30, so Tabla adds 15
        /// columns.
        /// </summary>
        private static object[] Auditoria(params object[] columnas)
        {
            object[] auditoria = { "_pos", typeof(int), "_jer", typeof(int), "_pln", typeof(int), "_FchImp", typeof(DateTime),
                "_FchUltMod", typeof(DateTime), "_UsrImp", typeof(string), "_UsrUltMod", typeof(string), "_cns", typeof(int),
                "_FchReg", typeof(int), "_FchEli", typeof(int), "_stt", typeof(int) };
            // A new array is allocated on each call, so the fixed block is never modified by a
            // caller.
            object[] todas = new object[auditoria.Length + columnas.Length];
            auditoria.CopyTo(todas, 0);
            // The caller's pairs start right after the last fixed item, at index auditoria.Length.
            columnas.CopyTo(todas, auditoria.Length);
            return todas;
        }

        /// <summary>Agrega una tabla con sus columnas, dadas como pares nombre, tipo.</summary>
        private static DataTable Tabla(DataSet ds, string nombre, params object[] columnas)
        {
            // DataTableCollection.Add throws DuplicateNameException if the set already has a table
            // with this name, so each name may be used only once per set.
            DataTable dt = ds.Tables.Add(nombre);
            // The loop steps by two, reading a name at even indexes and its type at the next
            // index. An odd-length list makes columnas[i + 1] throw IndexOutOfRangeException.
            for (int i = 0; i < columnas.Length; i += 2)
            {
                // A name slot that is not a string, or a type slot that is not a Type, throws
                // InvalidCastException. A repeated column name throws DuplicateNameException.
                dt.Columns.Add((string)columnas[i], (Type)columnas[i + 1]);
            }
            return dt;
        }
    }
}
