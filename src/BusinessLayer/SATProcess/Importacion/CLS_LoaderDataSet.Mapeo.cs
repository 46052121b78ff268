/*
 * Maps a deserialized CFDI comprobante of version 3.2, 3.3 or 4.0 into rows of the import DataSet
 * dsData, and into the additional books in dsAditionals when they exist. NuevoEncabezado must run
 * first for every comprobante. It records how many rows each table holds, then appends the header
 * row and its result row. Later steps find that header either by its local id (Encabezado) or as
 * the last header row (EncabezadoEnCurso). They append concept rows linked through idMaestra and
 * add each tax to the concept's and the header's per-type columns. If a step fails,
 * MapsDataSetLogFailedRow trims every table back to the recorded counts. InsertLog finishes the
 * file's result row and clears the record. The 3.3 mapping runs in one guarded method, while 3.2
 * and 4.0 are split into step methods that pass local ids from one step to the next.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using CFDLib.Entities.Complementos.Nomina12;
using LORVAVEX.CFD.Comprobantes.Models.ComplementoImpuestosLocales;
using Resources = LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources;
using Cfd32 = CFDlibSerializer.Entities.Cfd32;
using Cfd33 = CFDlibSerializer.Entities.Cfd33;
using Cfd40 = CFDlibSerializer.Entities.Cfd40;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess.Importacion
{
    /// <summary>
    /// Mapeo de un CFDI (3.2, 3.3 o 4.0) a las tablas de importación (CLS_SchemaTables): encabezado (cfdiMaestra),
    /// conceptos (cfdiMaestraDetalle) con sus impuestos, CFDI relacionados, cuentas prediales, información aduanera y
    /// predial de los libros adicionales, impuestos locales, el renglón de resultado del archivo y, según las banderas de
    /// la carga, los catálogos de clientes, proveedores, empleados y productos.
    /// </summary>
    public partial class CLS_LoaderDataSet
    {
        /// <summary>Origen de la importación.</summary>
        public enum ImportType
        {
            WebService
        }

        /// <summary>Avance de la importación, compartido con el importador.</summary>
        public CLS_ImportMessage Message
        {
            get { return importMessage; }
            set { importMessage = value; }
        }

        /// <summary>Las tablas de importación que llena la carga (las de LoadImpuestoLocales también).</summary>
        private DataSet _dDataBase
        {
            get { return dsData; }
        }

        /// <summary>Separador entre el mensaje y la traza de un error.</summary>
        private const string BusinessTrace = " | Traza: ";

        /// <summary>Renglones de cada tabla al empezar el comprobante en curso: lo que se quita si su mapeo falla.</summary>
        private Dictionary<DataTable, int> renglonesAlIniciar = new Dictionary<DataTable, int>();

        #region Resultado del archivo

        /// <summary>
        /// Registra el resultado de un archivo: si no hubo error, el último renglón de resultado (el que agregó el mapeo del
        /// encabezado) y su encabezado reciben la ruta y el renglón se marca exitoso; si lo hubo, se agrega un renglón de
        /// falla con el error.
        /// </summary>
        private void InsertLog(string xmlPath, string _exception)
        {
            // A null or empty error text means success. The success branch writes into the last
            // result row and the last header, so NuevoEncabezado must already have added this
            // file's pair; with an empty Resultados table, Rows[Count - 1] throws.
            if (string.IsNullOrEmpty(_exception))
            {
                DataTable resultados = dsData.Tables[Resources.TableResultados];
                DataRow resultado = resultados.Rows[resultados.Rows.Count - 1];
                resultado[Resources.COLRuta] = xmlPath;
                // The header gets the same path as its result row, so the imported comprobante can
                // be traced back to its file.
                EncabezadoEnCurso()["RutaXML"] = xmlPath;
                resultado[Resources.COLSuccesufl] = 1;
                resultado[Resources.COLResultado] = 1;
                resultado[Resources.COLFallos] = 0;
            }
            else
            {
                // On failure the four-argument overload receives XmlContent and only the file
                // name, so a path such as C:\in\a.xml is logged as a.xml.
                InsertLog(xmlPath, XmlContent, _exception, Path.GetFileName(xmlPath));
            }
            // El siguiente archivo empieza su propia cuenta: si falla, nunca quita renglones de este.
            renglonesAlIniciar = new Dictionary<DataTable, int>();
        }

        /// <summary>Quita los renglones que el comprobante en curso alcanzó a agregar.</summary>
        /// <param name="mantenerResultado">Conserva el renglón de resultado del archivo.</param>
        private void MapsDataSetLogFailedRow(int idComprobante, int idConceptos, int step, bool mantenerResultado)
        {
            // Rows are only ever appended while a comprobante is mapped, so removing from the end
            // restores each table. For example, if Detalle held 10 rows and the failing
            // comprobante added 3, rows are removed until the count is 10 again. An empty record
            // (after InsertLog or before any header) removes nothing.
            foreach (KeyValuePair<DataTable, int> tabla in renglonesAlIniciar)
            {
                // With mantenerResultado set, the result table keeps the row NuevoEncabezado
                // added, so the file still has a result row to mark as failed.
                if (mantenerResultado && tabla.Key.TableName == Resources.TableResultados)
                {
                    continue;
                }
                while (tabla.Key.Rows.Count > tabla.Value)
                {
                    tabla.Key.Rows.RemoveAt(tabla.Key.Rows.Count - 1);
                }
            }
        }

        private void DeleteTempXML(int iPos, int iDet, int step, bool mantenerResultado)
        {
            // Passes all four arguments through unchanged.
            MapsDataSetLogFailedRow(iPos, iDet, step, mantenerResultado);
        }

        #endregion

        #region Renglones comunes a las versiones

        /// <summary>
        /// Agrega el encabezado del comprobante en curso (id local = renglones + 1) y su renglón de resultado, y anota
        /// los renglones que tenía cada tabla antes de él.
        /// </summary>
        private DataRow NuevoEncabezado(string version, string xml)
        {
            // The record starts fresh for every comprobante, so a failure can only remove rows
            // added after this point.
            renglonesAlIniciar = new Dictionary<DataTable, int>();
            // The record is keyed by the DataTable instance and also covers the additional books,
            // so rows added by AgregarAdicional are trimmed on failure as well.
            foreach (DataTable tabla in dsData.Tables.Cast<DataTable>().Concat(dsAditionals == null ? new DataTable[0] : dsAditionals.Tables.Cast<DataTable>()))
            {
                renglonesAlIniciar[tabla] = tabla.Rows.Count;
            }

            DataTable encabezados = dsData.Tables[CLS_SchemaTables.TablaEncabezado];
            DataRow enc = encabezados.NewRow();
            // Both _pos and id are taken from the row count before Add. With 4 headers already
            // present, the new one gets 5. This keeps ids consecutive only because rows are
            // appended and trimmed from the end.
            enc["_pos"] = encabezados.Rows.Count + 1;
            enc["_stt"] = 1;
            enc["id"] = encabezados.Rows.Count + 1;
            // comprobanteUUID must already hold this comprobante's UUID. It is copied into the
            // result row here and used later by AgregarCfdiRelacionado and AgregarAdicional.
            enc["UUID"] = comprobanteUUID;
            enc["Version"] = version;
            enc["IdSolicitud"] = LoaderSettings.IdSolicitud;
            enc["SolicitudId"] = LoaderSettings.SolicitudId;
            encabezados.Rows.Add(enc);

            DataTable resultados = dsData.Tables[Resources.TableResultados];
            DataRow resultado = resultados.NewRow();
            // The result row's id is also its count plus one. ClaveRegistro later reads it as the
            // key of the catalog rows.
            resultado[Resources.COLintIDRegistro] = resultados.Rows.Count + 1;
            resultado[Resources.COLSuccesufl] = 0;
            // Starts as not successful. InsertLog turns it to 1 only when the whole file mapped
            // without error.
            resultado[Resources.COLFechaUsuario] = DateTime.Now;
            resultado[Resources.COLUsuarioUsuario] = LORVAVEX.PROCNASA.GLOBAL.gUsuario.Login;
            resultado[Resources.COLResultado] = 0;
            resultado[Resources.COLEstatus] = 0;
            resultado[Resources.COLFallos] = 0;
            // The full XML text is kept in the result row itself, not only its path.
            resultado[Resources.COLXML] = xml;
            resultado[Resources.COLUUID] = comprobanteUUID;
            resultado["Version"] = version;
            resultados.Rows.Add(resultado);

            return enc;
        }

        private DataRow Encabezado(int idComprobante)
        {
            // Searches all headers and takes the last match. If no header has this id, Last throws
            // InvalidOperationException and the current step fails.
            return dsData.Tables[CLS_SchemaTables.TablaEncabezado].Rows.Cast<DataRow>().Last(r => (int)r["id"] == idComprobante);
        }

        /// <summary>Los conceptos del comprobante, en el orden del XML.</summary>
        private List<DataRow> Conceptos(int idComprobante)
        {
            // Rows come back in append order, which is the XML order. Several steps pair them by
            // index with the model's Conceptos list, so both must have the same count and order.
            return dsData.Tables[CLS_SchemaTables.TablaDetalle].Rows.Cast<DataRow>().Where(r => (int)r["idMaestra"] == idComprobante).ToList();
        }

        /// <summary>El id del resultado del archivo en curso (último renglón), llave de los catálogos.</summary>
        private string ClaveRegistro()
        {
            DataTable resultados = dsData.Tables[Resources.TableResultados];
            // Returns the id as text, for example "7". It is always the latest result row, so it
            // must be read before another comprobante starts.
            return resultados.Rows[resultados.Rows.Count - 1][Resources.COLintIDRegistro].ToString();
        }

        /// <summary>Importes del comprobante.</summary>
        private void AsignarImportes(DataRow enc, decimal subTotal, decimal? descuento, decimal total, string moneda, decimal? tipoCambio,
            string formaPago, string metodoPago)
        {
            enc["SubTotal"] = subTotal;
            // A missing discount is stored as 0, and a missing exchange rate as 1.
            enc["Descuento"] = descuento ?? 0m;
            enc["Total"] = total;
            enc["Moneda"] = moneda;
            enc["TipoCambio"] = tipoCambio ?? 1m;
            enc["FormaPago"] = formaPago;
            enc["MetodoPago"] = metodoPago;
            // Also writes Total into the last result row, which is this comprobante's only while
            // no other header has been added.
            dsData.Tables[Resources.TableResultados].Rows.Cast<DataRow>().Last()["Total"] = total;
        }

        private void AsignarEmisor(DataRow enc, string rfc, string nombre, string regimen)
        {
            enc["RfcEmisor"] = rfc;
            enc["NombreEmisor"] = nombre;
            enc["RegimenFiscalEmisor"] = regimen;
            // The comparison ignores case, so "abc" and "ABC" match. Emitido is true only when the
            // emisor's RFC is the company's own RFC from LoaderSettings.
            enc["Emitido"] = string.Equals(rfc, LoaderSettings.RFCCompany, StringComparison.OrdinalIgnoreCase);
        }

        private static void AsignarReceptor(DataRow enc, string rfc, string nombre, string usoCfdi)
        {
            enc["RfcReceptor"] = rfc;
            enc["NombreReceptor"] = nombre;
            enc["UsoCFDI"] = usoCfdi;
        }

        /// <summary>
        /// Datos del timbre fiscal (complemento tfd:TimbreFiscalDigital 1.0 o 1.1) y la fecha con la que se registra el
        /// comprobante (TipoFecha: 0 emisión, 1 timbrado).
        /// </summary>
        private void AsignarTimbre(DataRow enc, IEnumerable<XmlElement> complementos)
        {
            // Matches by local name only, ignoring the namespace, so versions 1.0 and 1.1 of the
            // timbre are both found. When the complement list is null, no timbre fields are
            // written.
            XmlElement timbre = (complementos ?? new XmlElement[0]).FirstOrDefault(e => e.LocalName == "TimbreFiscalDigital");
            if (timbre != null)
            {
                // The timbre date is parsed with the invariant culture. A timbre without
                // FechaTimbrado passes null to DateTime.Parse, which throws and fails the
                // comprobante.
                enc["FechaTimbrado"] = DateTime.Parse(Atributo(timbre, "FechaTimbrado"), CultureInfo.InvariantCulture);
                enc["NoCertificadoSAT"] = Atributo(timbre, "NoCertificadoSAT");
                enc["RfcProvCertif"] = Atributo(timbre, "RfcProvCertif");
            }
            // With TipoFecha 1 and a timbre date present, FechaRegistro takes the timbre date;
            // otherwise it takes Fecha. Fecha must therefore be set before this call.
            enc["FechaRegistro"] = LoaderSettings.TipoFecha == 1 && enc["FechaTimbrado"] != DBNull.Value ? enc["FechaTimbrado"] : enc["Fecha"];
        }

        /// <summary>Nombres de los complementos del comprobante, separados por coma.</summary>
        private static void AsignarComplementos(DataRow enc, IEnumerable<XmlElement> complementos)
        {
            // Local names joined by commas, for example "TimbreFiscalDigital,ImpuestosLocales". A
            // null or empty list gives an empty string.
            enc["Complementos"] = string.Join(",", (complementos ?? new XmlElement[0]).Select(e => e.LocalName));
        }

        /// <summary>Totales del complemento de impuestos locales (implocal) en el encabezado; 0 si no lo trae.</summary>
        private static void AsignarTotalesLocales(DataRow enc, IEnumerable<XmlElement> complementos)
        {
            // Unlike the timbre lookup, this match needs both the local name and the
            // ImpuestosLocales namespace.
            XmlElement elemento = (complementos ?? new XmlElement[0])
                .FirstOrDefault(e => e.LocalName == "ImpuestosLocales" && e.NamespaceURI == ImpuestosLocales.Ns);
            ImpuestosLocales locales = elemento == null ? null : ImpuestosLocales.Deserialize(elemento);
            enc["TotalTrasladosLocales"] = locales == null ? 0m : locales.TotaldeTraslados;
            enc["TotalRetencionesLocales"] = locales == null ? 0m : locales.TotaldeRetenciones;
        }

        private static string Atributo(XmlElement elemento, string nombre)
        {
            // Attribute names are compared by local name and ignore case. The first match wins,
            // and a missing attribute gives null.
            XmlAttribute atributo = elemento.Attributes.Cast<XmlAttribute>()
                .FirstOrDefault(a => string.Equals(a.LocalName, nombre, StringComparison.OrdinalIgnoreCase));
            return atributo == null ? null : atributo.Value;
        }

        /// <summary>Agrega un concepto del comprobante (id local = renglones + 1).</summary>
        private DataRow NuevoConcepto(int idComprobante, string claveProdServ, string noIdentificacion, decimal cantidad, string claveUnidad,
            string unidad, string descripcion, decimal valorUnitario, decimal importe, decimal? descuento, string objetoImp)
        {
            DataTable conceptos = dsData.Tables[CLS_SchemaTables.TablaDetalle];
            DataRow con = conceptos.NewRow();
            // Same numbering as headers: _pos and id are both the count plus one, so concept ids
            // are consecutive within a comprobante.
            con["_pos"] = conceptos.Rows.Count + 1;
            con["_stt"] = 1;
            con["id"] = conceptos.Rows.Count + 1;
            con["idMaestra"] = idComprobante;
            con["ClaveProdServ"] = claveProdServ;
            con["NoIdentificacion"] = noIdentificacion;
            con["Cantidad"] = cantidad;
            con["ClaveUnidad"] = claveUnidad;
            con["Unidad"] = unidad;
            con["Descripcion"] = descripcion;
            con["ValorUnitario"] = valorUnitario;
            con["Importe"] = importe;
            con["Descuento"] = descuento ?? 0m;
            con["ObjetoImp"] = objetoImp;
            // The tax columns start at 0 because SumarImpuesto casts the current value to decimal
            // before adding to it.
            foreach (string columna in ColumnasImpuestos)
            {
                con[columna] = 0m;
            }
            conceptos.Rows.Add(con);
            return con;
        }

        /// <summary>
        /// The per-type tax columns, shared by header rows and concept rows.
        /// </summary>
        private static readonly string[] ColumnasImpuestos = { "IVATrasladado", "IEPSTrasladado", "IVARetenido", "ISRRetenido" };

        /// <summary>Pone en cero los impuestos por tipo del encabezado; los conceptos los acumulan.</summary>
        private static void ImpuestosEnCero(DataRow enc)
        {
            foreach (string columna in ColumnasImpuestos)
            {
                enc[columna] = 0m;
            }
        }

        /// <summary>
        /// Suma un impuesto (clave SAT 001 ISR, 002 IVA, 003 IEPS, o su nombre en 3.2) a la columna de su tipo del renglón.
        /// Los que no tienen columna (ISR trasladado, IEPS retenido) solo cuentan en los totales del encabezado.
        /// </summary>
        private static void SumarImpuesto(DataRow renglon, string impuesto, bool trasladado, decimal importe)
        {
            string nombre;
            // A null tax code becomes an empty string and hits default. The code is upper-cased,
            // so "iva" also counts. For example, ("002", trasladado, 16.00) adds 16.00 to
            // IVATrasladado, while an unknown code adds nothing.
            switch ((impuesto ?? string.Empty).ToUpperInvariant())
            {
                case "001":
                case "ISR": nombre = "ISR"; break;
                case "002":
                case "IVA": nombre = "IVA"; break;
                case "003":
                case "IEPS": nombre = "IEPS"; break;
                default: return;
            }
            string columna = nombre + (trasladado ? "Trasladado" : "Retenido");
            if (renglon.Table.Columns.Contains(columna))
            {
                // The column must already hold a decimal, set by NuevoConcepto or ImpuestosEnCero.
                // A DBNull value would make the cast throw.
                renglon[columna] = (decimal)renglon[columna] + importe;
            }
        }

        private void AgregarCfdiRelacionado(int idComprobante, string tipoRelacion, string uuidRelacionado)
        {
            DataTable relacionados = dsData.Tables[CLS_SchemaTables.TablaRelacionados];
            // Values are positional and must follow the table's column order: position, status and
            // id (both the count plus one), the comprobante's local id, its UUID, the relation
            // type and the related UUID.
            relacionados.Rows.Add(relacionados.Rows.Count + 1, 1, relacionados.Rows.Count + 1, idComprobante, comprobanteUUID, tipoRelacion, uuidRelacionado);
        }

        /// <summary>Un pedimento del concepto: en el concepto y en el libro adicional de cuentas prediales y aduanas.</summary>
        private void AgregarPedimento(DataRow concepto, string numero)
        {
            // Several pedimentos accumulate in one field separated by commas, so "A" followed by
            // "B" gives "A,B".
            concepto["NumeroPedimento"] = concepto["NumeroPedimento"] == DBNull.Value ? numero : concepto["NumeroPedimento"] + "," + numero;
            AgregarAdicional("Aduana", numero);
        }

        /// <summary>Una cuenta predial del concepto (id = id local del concepto) y su renglón del libro adicional.</summary>
        private void AgregarCuentaPredial(DataRow concepto, string numero)
        {
            DataTable prediales = dsData.Tables[CLS_SchemaTables.TablaCuentaPredial];
            // Positional row: count-based position, status 1, the concept's local id and the
            // account number.
            prediales.Rows.Add(prediales.Rows.Count + 1, 1, concepto["id"], numero);
            AgregarAdicional("Predial", numero);
        }

        /// <summary>
        /// Un renglón del libro adicional de cuentas prediales y aduanas. Solo el constructor sin solicitud crea los libros
        /// adicionales; con el otro no hay dónde agregarlo.
        /// </summary>
        private void AgregarAdicional(string tipo, string numero)
        {
            if (dsAditionals != null)
            {
                // Additional rows are keyed by the comprobante's UUID rather than its local id.
                dsAditionals.Tables[Strings.Core.Global.Catalogs.impcfdiMaestraCuentaPredialAduana].Rows.Add(comprobanteUUID, tipo, numero);
            }
        }

        #endregion

        #region Catálogos

        private void CatalogoCliente(DataRow enc, string clave)
        {
            // One client per RfcReceptor across the whole table; the first comprobante seen for an
            // RFC supplies the row. RegimenFiscalReceptor and DomicilioFiscalReceptor are filled
            // in this code only by LoadReceptorUbicacion.
            AgregarSiNoExiste(CLS_SchemaTables.TablaClientes, "Rfc", enc["RfcReceptor"], clave, enc["RfcReceptor"], enc["NombreReceptor"],
                enc["UsoCFDI"], enc["RegimenFiscalReceptor"], enc["DomicilioFiscalReceptor"]);
        }

        private void CatalogoProveedor(DataRow enc, string clave)
        {
            // One supplier per RfcEmisor, built from the emisor fields of the header.
            AgregarSiNoExiste(CLS_SchemaTables.TablaProveedores, "Rfc", enc["RfcEmisor"], clave, enc["RfcEmisor"], enc["NombreEmisor"], enc["RegimenFiscalEmisor"]);
        }

        /// <summary>Los conceptos del comprobante al catálogo de productos vendidos o comprados.</summary>
        private void CatalogoProductos(string tabla, int idComprobante, string clave)
        {
            foreach (DataRow con in Conceptos(idComprobante))
            {
                // Key built from three fields joined by "|". DBNull turns into an empty text, so a
                // missing NoIdentificacion gives "clave||descripcion". The check scans the whole
                // table, so a product already added under another key, or earlier in this same
                // comprobante, is not added again.
                string llave = con["ClaveProdServ"] + "|" + con["NoIdentificacion"] + "|" + con["Descripcion"];
                if (!dsData.Tables[tabla].Rows.Cast<DataRow>().Any(r => r["ClaveProdServ"] + "|" + r["NoIdentificacion"] + "|" + r["Descripcion"] == llave))
                {
                    dsData.Tables[tabla].Rows.Add(clave, con["ClaveProdServ"], con["NoIdentificacion"], con["Descripcion"], con["ClaveUnidad"], con["Unidad"], con["ValorUnitario"]);
                }
            }
        }

        /// <summary>El receptor de un recibo de nómina al catálogo de empleados.</summary>
        private void CatalogoEmpleado(NominaEntity nomina, DataRow enc, string clave)
        {
            // Without a nómina complement or its receptor, no employee row is added.
            if (nomina == null || nomina.Receptor == null)
            {
                return;
            }
            ReceptorEntity receptor = nomina.Receptor;
            // Keyed by Curp. An unset start date (DateTime.MinValue) is stored as DBNull, and
            // other null values become DBNull in AgregarSiNoExiste.
            AgregarSiNoExiste(CLS_SchemaTables.TablaEmpleados, "Curp", receptor.Curp, clave, receptor.NumEmpleado, enc["RfcReceptor"],
                enc["NombreReceptor"], receptor.Curp, receptor.NumSeguridadSocial, receptor.Puesto, receptor.Departamento,
                receptor.FechaInicioRelLaboral == DateTime.MinValue ? (object)DBNull.Value : receptor.FechaInicioRelLaboral,
                receptor.PeriodicidadPago, receptor.SalarioDiarioIntegrado);
        }

        /// <summary>Las percepciones, deducciones y otros pagos de un recibo de nómina con su importe.</summary>
        private void CatalogoConceptosNomina(NominaEntity nomina, string clave)
        {
            if (nomina == null)
            {
                return;
            }
            DataTable conceptos = dsData.Tables[CLS_SchemaTables.TablaConceptosNomina];
            if (nomina.Percepciones != null && nomina.Percepciones.Percepciones != null)
            {
                foreach (PercepcionEntity p in nomina.Percepciones.Percepciones)
                {
                    // A percepción is stored with its gravado and exento amounts added together,
                    // so 1000 gravado and 200 exento give 1200. The letters P, D and O mark
                    // percepción, deducción and otro pago. These rows are appended without a
                    // duplicate check.
                    conceptos.Rows.Add(clave, "P", p.TipoPercepcion, p.Clave, p.Concepto, p.ImporteGravado + p.ImporteExento);
                }
            }
            if (nomina.Deducciones != null && nomina.Deducciones.Deducciones != null)
            {
                foreach (DeduccionEntity d in nomina.Deducciones.Deducciones)
                {
                    conceptos.Rows.Add(clave, "D", d.TipoDeduccion, d.Clave, d.Concepto, d.Importe);
                }
            }
            if (nomina.OtrosPagos != null)
            {
                foreach (OtroPagoEntity o in nomina.OtrosPagos)
                {
                    conceptos.Rows.Add(clave, "O", o.TipoOtroPago, o.Clave, o.Concepto, o.Importe);
                }
            }
        }

        private void AgregarSiNoExiste(string tabla, string columnaLlave, object llave, params object[] valores)
        {
            // object.Equals compares boxed values by value. A null key never equals a stored
            // DBNull, so a row with a null key is added every time.
            if (!dsData.Tables[tabla].Rows.Cast<DataRow>().Any(r => Equals(r[columnaLlave], llave)))
            {
                // Values are positional and must match the table's column order. Nulls are
                // replaced by DBNull.Value before Add.
                dsData.Tables[tabla].Rows.Add(valores.Select(v => v ?? DBNull.Value).ToArray());
            }
        }

        /// <summary>El complemento de nómina 1.2 leído por CreateNomina12Object3_3, para los modelos de otra versión.</summary>
        private NominaEntity Nomina12(DataSet ds, List<XmlElement> complementos)
        {
            // Wraps the complement list in a 3.3 Comprobante that is built only for this call, so
            // the 3.3 nómina reader can serve 3.2 and 4.0 models.
            return CreateNomina12Object3_3(ds, new Cfd33.Comprobante { Complemento = new Cfd33.ComprobanteComplemento { Any = complementos } });
        }

        private NominaEntity CreateNomina12Object3_2(DataSet Ds, Cfd32.Comprobante Comprobante)
        {
            // Passes null when the 3.2 comprobante has no Complemento node.
            return Nomina12(Ds, Comprobante.Complemento == null ? null : Comprobante.Complemento.Any);
        }

        /// <summary>
        /// The nómina is passed as a function so it is built only when Employees or
        /// ProductEmployees is set. With both flags set, it is built twice. Every catalog row is
        /// keyed by clave, the current result id.
        /// </summary>
        private void Catalogos(DataRow enc, Func<NominaEntity> nomina, string clave)
        {
            if (LoaderSettings.Clients)
            {
                CatalogoCliente(enc, clave);
            }
            if (LoaderSettings.Suppliers)
            {
                CatalogoProveedor(enc, clave);
            }
            if (LoaderSettings.Employees)
            {
                CatalogoEmpleado(nomina(), enc, clave);
            }
            if (LoaderSettings.Products)
            {
                CatalogoProductos(CLS_SchemaTables.TablaProductosVenta, (int)enc["id"], clave);
            }
            if (LoaderSettings.ProductSuppliers)
            {
                CatalogoProductos(CLS_SchemaTables.TablaProductosCompra, (int)enc["id"], clave);
            }
            if (LoaderSettings.ProductEmployees)
            {
                CatalogoConceptosNomina(nomina(), clave);
            }
        }

        #endregion

        #region CFDI 3.2

        /// <summary>
        /// Returns the local id that the later 3.2 steps receive. Fecha is assigned before
        /// AsignarTimbre, which falls back to it for FechaRegistro.
        /// </summary>
        private int MapsDataSetComprobante32(Cfd32.Comprobante CFDmodel, DataSet dsTemp, string xml)
        {
            DataRow enc = NuevoEncabezado(CFDmodel.version, xml);
            enc["Serie"] = CFDmodel.serie;
            enc["Folio"] = CFDmodel.folio;
            enc["Fecha"] = CFDmodel.fecha;
            enc["TipoDeComprobante"] = CFDmodel.tipoDeComprobante;
            enc["LugarExpedicion"] = CFDmodel.LugarExpedicion;
            decimal tipoCambio;
            // TipoCambio is text in the 3.2 model and is parsed with the invariant culture, so
            // "20.5" becomes 20.5. Text that fails to parse, or a missing value, goes in as null
            // and is stored as 1.
            AsignarImportes(enc, CFDmodel.subTotal, CFDmodel.descuentoSpecified ? CFDmodel.descuento : (decimal?)null, CFDmodel.total, CFDmodel.Moneda,
                decimal.TryParse(CFDmodel.TipoCambio, NumberStyles.Number, CultureInfo.InvariantCulture, out tipoCambio) ? tipoCambio : (decimal?)null,
                CFDmodel.formaDePago, CFDmodel.metodoDePago);
            if (CFDmodel.Emisor != null)
            {
                // Several RegimenFiscal entries are joined by commas into one field.
                AsignarEmisor(enc, CFDmodel.Emisor.rfc, CFDmodel.Emisor.nombre,
                    CFDmodel.Emisor.RegimenFiscal == null ? null : string.Join(",", CFDmodel.Emisor.RegimenFiscal.Select(r => r.Regimen)));
            }
            if (CFDmodel.Receptor != null)
            {
                // 3.2 has no UsoCFDI, so the column is written as null.
                AsignarReceptor(enc, CFDmodel.Receptor.rfc, CFDmodel.Receptor.nombre, null);
            }
            List<XmlElement> complementos = CFDmodel.Complemento == null ? null : CFDmodel.Complemento.Any;
            AsignarTimbre(enc, complementos);
            AsignarTotalesLocales(enc, complementos);
            return (int)enc["id"];
        }

        private int MapsDataSetConceptos32(Cfd32.Comprobante CFDmodel, DataSet dsTemp, int idComprobante)
        {
            // 0 means no concept has been added yet. With 4 rows already in Detalle and 3
            // concepts, the new ids are 5, 6 and 7 and the method returns 5. Without concepts it
            // returns 0.
            int idConceptos = 0;
            foreach (Cfd32.ComprobanteConcepto c in CFDmodel.Conceptos ?? new List<Cfd32.ComprobanteConcepto>())
            {
                DataRow con = NuevoConcepto(idComprobante, null, c.noIdentificacion, c.cantidad, null, c.unidad, c.descripcion, c.valorUnitario, c.importe, null, null);
                if (idConceptos == 0)
                {
                    idConceptos = (int)con["id"];
                }
            }
            return idConceptos;
        }

        private void MapsDataSetConceptosInformacionAduanera32(Cfd32.Comprobante CFDmodel, int idConceptos)
        {
            List<Cfd32.ComprobanteConcepto> conceptos = CFDmodel.Conceptos ?? new List<Cfd32.ComprobanteConcepto>();
            DataTable detalle = dsData.Tables[CLS_SchemaTables.TablaDetalle];
            for (int i = 0; i < conceptos.Count; i++)
            {
                // Relies on consecutive concept ids: concept i is the row with id idConceptos + i.
                // For example, ids 5, 6 and 7 pair with indices 0, 1 and 2.
                DataRow con = detalle.Rows.Cast<DataRow>().Last(r => (int)r["id"] == idConceptos + i);
                foreach (Cfd32.ComprobanteConceptoInformacionAduanera aduana in conceptos[i].InformacionAduanera ?? new List<Cfd32.ComprobanteConceptoInformacionAduanera>())
                {
                    AgregarPedimento(con, aduana.numero);
                }
            }
        }

        private void MapsDataSetConceptosCuentaPredial32(Cfd32.Comprobante CFDmodel, int idComprobante)
        {
            List<DataRow> conceptos = Conceptos(idComprobante);
            for (int i = 0; i < conceptos.Count; i++)
            {
                // Pairs each row with CFDmodel.Conceptos by index, so the model must list at least
                // as many concepts as the rows found.
                if (CFDmodel.Conceptos[i].CuentaPredial != null)
                {
                    AgregarCuentaPredial(conceptos[i], CFDmodel.Conceptos[i].CuentaPredial.numero);
                }
            }
        }

        /// <summary>Los complementos del comprobante, leídos del archivo.</summary>
        private void MapsDataSetConceptosComplementos32(string xmlPath, int idComprobante)
        {
            // Loads the XML file again, because the complement names are read from the document
            // itself.
            XmlDocument doc = LeerArchivo(xmlPath);
            // Only a direct child of the root named Complemento counts, whatever its namespace.
            XmlElement complemento = doc.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "Complemento");
            AsignarComplementos(Encabezado(idComprobante), complemento == null ? null : complemento.ChildNodes.OfType<XmlElement>());
        }

        /// <summary>Los complementos de cada concepto (ComplementoConcepto), leídos del archivo.</summary>
        private void MapsDataSetConceptosComplementosParcial32(string xmlPath, int idComprobante)
        {
            XmlDocument doc = LeerArchivo(xmlPath);
            XmlElement nodoConceptos = doc.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "Conceptos");
            if (nodoConceptos == null)
            {
                return;
            }
            List<XmlElement> elementos = nodoConceptos.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "Concepto").ToList();
            List<DataRow> conceptos = Conceptos(idComprobante);
            // Pairs XML Concepto elements with concept rows by position and stops at the shorter
            // list.
            for (int i = 0; i < elementos.Count && i < conceptos.Count; i++)
            {
                XmlElement complemento = elementos[i].ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "ComplementoConcepto");
                if (complemento != null)
                {
                    // Stores the local names of the concept's complements, joined by commas.
                    conceptos[i]["ComplementoConcepto"] = string.Join(",", complemento.ChildNodes.OfType<XmlElement>().Select(e => e.LocalName));
                }
            }
        }

        /// <summary>Un CFDI 3.2 no trae impuestos por concepto: los del concepto quedan en cero.</summary>
        private void MapsDataSetConceptosImp32(Cfd32.Comprobante CFDmodel, int idComprobante)
        {
            foreach (DataRow con in Conceptos(idComprobante))
            {
                foreach (string columna in ColumnasImpuestos)
                {
                    con[columna] = 0m;
                }
            }
        }

        /// <summary>Los impuestos del comprobante 3.2 (trasladados y retenidos por impuesto, y sus totales).</summary>
        /// <param name="traslados">No lo usan los llamadores (siempre null).</param>
        /// <param name="retenciones">No lo usan los llamadores (siempre null).</param>
        private void MapsDataSetComprobanteImp32(string xmlPath, Cfd32.Comprobante CFDmodel, object traslados, object retenciones,
            int idComprobante, int idConceptos, DataSet dsTemp)
        {
            // 3.2 carries taxes only at comprobante level, so they are added straight into the
            // header. For example, traslados of 16 and 8 give 24, unless totalImpuestosTrasladados
            // is specified, which then replaces the sum.
            DataRow enc = Encabezado(idComprobante);
            ImpuestosEnCero(enc);
            decimal totalTrasladados = 0m, totalRetenidos = 0m;
            if (CFDmodel.Impuestos != null)
            {
                foreach (Cfd32.ComprobanteImpuestosTraslado t in CFDmodel.Impuestos.Traslados ?? new List<Cfd32.ComprobanteImpuestosTraslado>())
                {
                    SumarImpuesto(enc, t.impuesto, true, t.importe);
                    totalTrasladados += t.importe;
                }
                foreach (Cfd32.ComprobanteImpuestosRetencion r in CFDmodel.Impuestos.Retenciones ?? new List<Cfd32.ComprobanteImpuestosRetencion>())
                {
                    SumarImpuesto(enc, r.impuesto, false, r.importe);
                    totalRetenidos += r.importe;
                }
                if (CFDmodel.Impuestos.totalImpuestosTrasladadosSpecified)
                {
                    totalTrasladados = CFDmodel.Impuestos.totalImpuestosTrasladados;
                }
                if (CFDmodel.Impuestos.totalImpuestosRetenidosSpecified)
                {
                    totalRetenidos = CFDmodel.Impuestos.totalImpuestosRetenidos;
                }
            }
            enc["TotalImpuestosTrasladados"] = totalTrasladados;
            enc["TotalImpuestosRetenidos"] = totalRetenidos;
        }

        private void MapsDataSetReceptorComprobante(Cfd32.Comprobante CFDmodel, string clave)
        {
            // This and the other 3.2 catalog steps act on the last header, so they must run before
            // another comprobante adds its own.
            CatalogoCliente(EncabezadoEnCurso(), clave);
        }

        private void MapsDataSetEmisorComprobante(Cfd32.Comprobante CFDmodel, string clave)
        {
            CatalogoProveedor(EncabezadoEnCurso(), clave);
        }

        private void MapsDataSetNominaComprobante(DataSet dsTemp, Cfd32.Comprobante CFDmodel, string clave)
        {
            // The nómina is read from dsTemp and the 3.2 complement list through Nomina12.
            CatalogoEmpleado(CreateNomina12Object3_2(dsTemp, CFDmodel), EncabezadoEnCurso(), clave);
        }

        private void MapsDataSetConceptosVenta(Cfd32.Comprobante CFDmodel, string clave)
        {
            CatalogoProductos(CLS_SchemaTables.TablaProductosVenta, (int)EncabezadoEnCurso()["id"], clave);
        }

        private void MapsDataSetConceptosCompra(Cfd32.Comprobante CFDmodel, string clave)
        {
            CatalogoProductos(CLS_SchemaTables.TablaProductosCompra, (int)EncabezadoEnCurso()["id"], clave);
        }

        private void MapsDataSetConceptosNomina(DataSet dsTemp, Cfd32.Comprobante CFDmodel, string clave)
        {
            CatalogoConceptosNomina(CreateNomina12Object3_2(dsTemp, CFDmodel), clave);
        }

        /// <summary>El encabezado del comprobante en curso (el último agregado).</summary>
        private DataRow EncabezadoEnCurso()
        {
            DataTable encabezados = dsData.Tables[CLS_SchemaTables.TablaEncabezado];
            // Takes the last header row. If the table is empty, the index -1 throws.
            return encabezados.Rows[encabezados.Rows.Count - 1];
        }

        private static XmlDocument LeerArchivo(string xmlPath)
        {
            XmlDocument doc = new XmlDocument();
            // With DtdProcessing.Prohibit, a document containing a DTD makes the reader throw
            // XmlException. The using block closes the file once the document is loaded.
            using (XmlReader reader = XmlReader.Create(xmlPath, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
            {
                doc.Load(reader);
            }
            return doc;
        }

        #endregion

        #region CFDI 3.3

        private void MapsDataSetComprobante(DataSet dsTemp, Cfd33.Comprobante CFDmodel, string xml, string xmlPath)
        {
            // The local id of the first concept stays 0 until a concept is added.
            int _idComprobante = 0;
            int _idConceptos = 0;
            // Records the last step that completed, and passes it with the ids to
            // MapsDataSetLogFailedRow when anything fails.
            int __CurrentStep = 0;
            try
            {
                // Records table sizes before any row of this comprobante exists, so the catch
                // block can remove everything this method adds.
                DataRow enc = NuevoEncabezado(CFDmodel.Version, xml);
                _idComprobante = (int)enc["id"];
                List<XmlElement> complementos = CFDmodel.Complemento == null ? null : CFDmodel.Complemento.Any;
                enc["Serie"] = CFDmodel.Serie;
                enc["Folio"] = CFDmodel.Folio;
                enc["Fecha"] = CFDmodel.Fecha;
                enc["TipoDeComprobante"] = CFDmodel.TipoDeComprobante;
                enc["LugarExpedicion"] = CFDmodel.LugarExpedicion;
                AsignarImportes(enc, CFDmodel.SubTotal, CFDmodel.DescuentoSpecified ? CFDmodel.Descuento : (decimal?)null, CFDmodel.Total,
                    CFDmodel.Moneda, CFDmodel.TipoCambioSpecified ? CFDmodel.TipoCambio : (decimal?)null, CFDmodel.FormaPago, CFDmodel.MetodoPago);
                if (CFDmodel.Emisor != null)
                {
                    AsignarEmisor(enc, CFDmodel.Emisor.Rfc, CFDmodel.Emisor.Nombre, CFDmodel.Emisor.RegimenFiscal);
                }
                if (CFDmodel.Receptor != null)
                {
                    AsignarReceptor(enc, CFDmodel.Receptor.Rfc, CFDmodel.Receptor.Nombre, CFDmodel.Receptor.UsoCFDI);
                }
                AsignarTimbre(enc, complementos);
                AsignarComplementos(enc, complementos);
                __CurrentStep = 1;

                if (CFDmodel.CfdiRelacionados != null)
                {
                    // Every related UUID is stored with the single TipoRelacion of the 3.3 group.
                    foreach (Cfd33.ComprobanteCfdiRelacionadosCfdiRelacionado r in CFDmodel.CfdiRelacionados.CfdiRelacionado ?? new List<Cfd33.ComprobanteCfdiRelacionadosCfdiRelacionado>())
                    {
                        AgregarCfdiRelacionado(_idComprobante, CFDmodel.CfdiRelacionados.TipoRelacion, r.UUID);
                    }
                }
                __CurrentStep = 2;

                // The header's per-type columns must be zero before the concept loop adds each
                // concept's taxes to them.
                ImpuestosEnCero(enc);
                foreach (Cfd33.ComprobanteConcepto c in CFDmodel.Conceptos ?? new List<Cfd33.ComprobanteConcepto>())
                {
                    DataRow con = NuevoConcepto(_idComprobante, c.ClaveProdServ, c.NoIdentificacion, c.Cantidad, c.ClaveUnidad, c.Unidad, c.Descripcion,
                        c.ValorUnitario, c.Importe, c.DescuentoSpecified ? c.Descuento : (decimal?)null, null);
                    if (_idConceptos == 0)
                    {
                        _idConceptos = (int)con["id"];
                    }
                    if (c.Impuestos != null)
                    {
                        foreach (Cfd33.ComprobanteConceptoImpuestosTraslado t in c.Impuestos.Traslados ?? new List<Cfd33.ComprobanteConceptoImpuestosTraslado>())
                        {
                            // Each concept tax goes into both the concept row and the header, so
                            // the header ends with per-type sums over all concepts.
                            SumarImpuesto(con, t.Impuesto, true, t.Importe);
                            SumarImpuesto(enc, t.Impuesto, true, t.Importe);
                        }
                        foreach (Cfd33.ComprobanteConceptoImpuestosRetencion r in c.Impuestos.Retenciones ?? new List<Cfd33.ComprobanteConceptoImpuestosRetencion>())
                        {
                            SumarImpuesto(con, r.Impuesto, false, r.Importe);
                            SumarImpuesto(enc, r.Impuesto, false, r.Importe);
                        }
                    }
                    foreach (Cfd33.ComprobanteConceptoInformacionAduanera aduana in c.InformacionAduanera ?? new List<Cfd33.ComprobanteConceptoInformacionAduanera>())
                    {
                        AgregarPedimento(con, aduana.NumeroPedimento);
                    }
                    if (c.CuentaPredial != null)
                    {
                        AgregarCuentaPredial(con, c.CuentaPredial.Numero);
                    }
                }
                __CurrentStep = 8;

                // The totals are copied from the comprobante's Impuestos node rather than summed
                // from the concepts, and are 0 when not specified.
                enc["TotalImpuestosTrasladados"] = CFDmodel.Impuestos != null && CFDmodel.Impuestos.TotalImpuestosTrasladadosSpecified ? CFDmodel.Impuestos.TotalImpuestosTrasladados : 0m;
                enc["TotalImpuestosRetenidos"] = CFDmodel.Impuestos != null && CFDmodel.Impuestos.TotalImpuestosRetenidosSpecified ? CFDmodel.Impuestos.TotalImpuestosRetenidos : 0m;
                AsignarTotalesLocales(enc, complementos);
                __CurrentStep = 11;

                // Receives an empty list instead of null when the comprobante has no complements.
                LoadImpuestoLocales(complementos ?? new List<XmlElement>(), _idComprobante);
                __CurrentStep = 13;

                // The key is read after this comprobante's result row was added, so catalog rows
                // carry its id.
                Catalogos(enc, () => CreateNomina12Object3_3(dsTemp, CFDmodel), ClaveRegistro());
            }
            catch (Exception _Exc)
            {
                // Passes false, so the result row is removed too, then rethrows with the resource
                // prefix. The original exception stays available as the inner exception.
                MapsDataSetLogFailedRow(_idComprobante, _idConceptos, __CurrentStep, false);
                throw new Exception(Resources.LblErrComprobante + _Exc.Message, _Exc);
            }
        }

        #endregion

        #region CFDI 4.0

        /// <summary>El CFDI 4.0 se mapea con LoadData (CLS_LoaderDataSet.Cfdi40.cs) y sus pasos, que siguen.</summary>
        private void MapsDataSetComprobante40(DataSet dsTemp, Cfd40.Comprobante CFDmodel, string xml, string xmlPath)
        {
            LoadData(dsTemp, CFDmodel, xml, xmlPath);
        }

        /// <summary>
        /// LugarExpedicion and the receptor are filled by later steps (LoadEmisorUbicacion and
        /// LoadReceptor). Fecha is set here, which the later timbre step needs.
        /// </summary>
        private int CargarEncabezado(Cfd40.Comprobante XmlDoc, DataSet ds40, string IdXML)
        {
            DataRow enc = NuevoEncabezado(XmlDoc.Version, IdXML);
            enc["Serie"] = XmlDoc.Serie;
            enc["Folio"] = XmlDoc.Folio;
            enc["Fecha"] = XmlDoc.Fecha;
            enc["TipoDeComprobante"] = XmlDoc.TipoDeComprobante;
            enc["Exportacion"] = XmlDoc.Exportacion;
            if (XmlDoc.Emisor != null)
            {
                AsignarEmisor(enc, XmlDoc.Emisor.Rfc, XmlDoc.Emisor.Nombre, XmlDoc.Emisor.RegimenFiscal);
            }
            AsignarComplementos(enc, XmlDoc.Complemento == null ? null : XmlDoc.Complemento.Any);
            return (int)enc["id"];
        }

        private void LoadCfdiRelacionados(Cfd40.Comprobante XmlDoc, int iPos)
        {
            // 4.0 allows several CfdiRelacionados groups, each with its own TipoRelacion, so each
            // related UUID is stored with its group's type.
            foreach (Cfd40.ComprobanteCfdiRelacionados grupo in XmlDoc.CfdiRelacionados ?? new List<Cfd40.ComprobanteCfdiRelacionados>())
            {
                foreach (Cfd40.ComprobanteCfdiRelacionadosCfdiRelacionado r in grupo.CfdiRelacionado ?? new List<Cfd40.ComprobanteCfdiRelacionadosCfdiRelacionado>())
                {
                    AgregarCfdiRelacionado(iPos, grupo.TipoRelacion, r.UUID);
                }
            }
        }

        /// <summary>Importes del comprobante; devuelve el id local que tomará su primer concepto.</summary>
        private int CargarDetallesEncabezado(Cfd40.Comprobante XmlDoc, DataSet ds40, int iPos)
        {
            AsignarImportes(Encabezado(iPos), XmlDoc.SubTotal, XmlDoc.DescuentoSpecified ? XmlDoc.Descuento : (decimal?)null, XmlDoc.Total,
                XmlDoc.Moneda, XmlDoc.TipoCambioSpecified ? XmlDoc.TipoCambio : (decimal?)null, XmlDoc.FormaPago, XmlDoc.MetodoPago);
            // NuevoConcepto numbers concepts the same way, so this is the id the first concept
            // will get: with 10 rows already present, it returns 11. It must run before
            // LoadConcepto.
            return dsData.Tables[CLS_SchemaTables.TablaDetalle].Rows.Count + 1;
        }

        /// <summary>El timbre del comprobante en curso.</summary>
        private void LoadTimbreFiscalEncabezado(Cfd40.Comprobante XmlDoc, int iDet)
        {
            // Works on the last header, so it must run while that header is still this
            // comprobante's and after Fecha has been set.
            AsignarTimbre(EncabezadoEnCurso(), XmlDoc.Complemento == null ? null : XmlDoc.Complemento.Any);
        }

        /// <summary>El lugar de expedición (código postal del emisor), leído del archivo.</summary>
        private void LoadEmisorUbicacion(string tmpFile, int iPos)
        {
            // Reads the attribute from the root element of the file on disk rather than from the
            // model.
            Encabezado(iPos)["LugarExpedicion"] = LeerArchivo(tmpFile).DocumentElement.GetAttribute("LugarExpedicion");
        }

        /// <summary>Domicilio y régimen fiscal del receptor, leídos del archivo.</summary>
        private void LoadReceptorUbicacion(string tmpFile, int iPos)
        {
            // Takes the first direct child of the root named Receptor. When there is none, the
            // header is left unchanged.
            XmlElement receptor = LeerArchivo(tmpFile).DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "Receptor");
            if (receptor != null)
            {
                DataRow enc = Encabezado(iPos);
                enc["DomicilioFiscalReceptor"] = receptor.GetAttribute("DomicilioFiscalReceptor");
                enc["RegimenFiscalReceptor"] = receptor.GetAttribute("RegimenFiscalReceptor");
            }
        }

        private void LoadReceptor(Cfd40.Comprobante XmlDoc, int iPos)
        {
            if (XmlDoc.Receptor != null)
            {
                AsignarReceptor(Encabezado(iPos), XmlDoc.Receptor.Rfc, XmlDoc.Receptor.Nombre, XmlDoc.Receptor.UsoCFDI);
            }
        }

        private void LoadImpuestos(int iPos)
        {
            // Must run before LoadConceptoImpuestos, which adds to these columns and needs them to
            // hold decimals.
            ImpuestosEnCero(Encabezado(iPos));
        }

        private void LoadConcepto(Cfd40.Comprobante XmlDoc, int iPos, int iDet)
        {
            // Adds concepts in model order. Only 4.0 supplies ObjetoImp.
            foreach (Cfd40.ComprobanteConcepto c in XmlDoc.Conceptos ?? new List<Cfd40.ComprobanteConcepto>())
            {
                NuevoConcepto(iPos, c.ClaveProdServ, c.NoIdentificacion, c.Cantidad, c.ClaveUnidad, c.Unidad, c.Descripcion, c.ValorUnitario,
                    c.Importe, c.DescuentoSpecified ? c.Descuento : (decimal?)null, c.ObjetoImp);
            }
        }

        /// <summary>Impuestos de cada concepto, acumulados también en el encabezado.</summary>
        /// <param name="traslados">No lo usan los llamadores (siempre null).</param>
        /// <param name="retenciones">No lo usan los llamadores (siempre null).</param>
        private void LoadConceptoImpuestos(string tmpFile, object traslados, object retenciones, Cfd40.Comprobante XmlDoc, int iPos, int iDet, DataSet ds40)
        {
            DataRow enc = Encabezado(iPos);
            List<DataRow> conceptos = Conceptos(iPos);
            // Pairs concept rows with XmlDoc.Conceptos by index. Concepts without Impuestos leave
            // their columns at 0.
            for (int i = 0; i < conceptos.Count; i++)
            {
                Cfd40.ComprobanteConceptoImpuestos impuestos = XmlDoc.Conceptos[i].Impuestos;
                if (impuestos == null)
                {
                    continue;
                }
                foreach (Cfd40.ComprobanteConceptoImpuestosTraslado t in impuestos.Traslados ?? new List<Cfd40.ComprobanteConceptoImpuestosTraslado>())
                {
                    // A traslado without Importe adds 0 to both the concept and the header.
                    decimal importe = t.ImporteSpecified ? t.Importe : 0m;
                    SumarImpuesto(conceptos[i], t.Impuesto, true, importe);
                    SumarImpuesto(enc, t.Impuesto, true, importe);
                }
                foreach (Cfd40.ComprobanteConceptoImpuestosRetencion r in impuestos.Retenciones ?? new List<Cfd40.ComprobanteConceptoImpuestosRetencion>())
                {
                    SumarImpuesto(conceptos[i], r.Impuesto, false, r.Importe);
                    SumarImpuesto(enc, r.Impuesto, false, r.Importe);
                }
            }
        }

        /// <summary>Pedimentos y cuentas prediales de los conceptos.</summary>
        private void LoadConceptoAduana(Cfd40.Comprobante XmlDoc, int iPos)
        {
            List<DataRow> conceptos = Conceptos(iPos);
            for (int i = 0; i < conceptos.Count; i++)
            {
                foreach (Cfd40.ComprobanteConceptoInformacionAduanera aduana in XmlDoc.Conceptos[i].InformacionAduanera ?? new List<Cfd40.ComprobanteConceptoInformacionAduanera>())
                {
                    AgregarPedimento(conceptos[i], aduana.NumeroPedimento);
                }
                // 4.0 allows several CuentaPredial entries per concept, and each gets its own row.
                foreach (Cfd40.ComprobanteConceptoCuentaPredial predial in XmlDoc.Conceptos[i].CuentaPredial ?? new List<Cfd40.ComprobanteConceptoCuentaPredial>())
                {
                    AgregarCuentaPredial(conceptos[i], predial.Numero);
                }
            }
        }

        /// <summary>Totales de impuestos trasladados y retenidos del comprobante.</summary>
        private void LoadCatConceptoImpuestos(Cfd40.Comprobante nodo, int iPos)
        {
            DataRow enc = Encabezado(iPos);
            // As in 3.3, the totals come from the comprobante's Impuestos node and are 0 when not
            // specified.
            enc["TotalImpuestosTrasladados"] = nodo.Impuestos != null && nodo.Impuestos.TotalImpuestosTrasladadosSpecified ? nodo.Impuestos.TotalImpuestosTrasladados : 0m;
            enc["TotalImpuestosRetenidos"] = nodo.Impuestos != null && nodo.Impuestos.TotalImpuestosRetenidosSpecified ? nodo.Impuestos.TotalImpuestosRetenidos : 0m;
        }

        /// <summary>Totales de los impuestos locales trasladados y retenidos del comprobante.</summary>
        private void LoadCatConceptoRetLocales(Cfd40.Comprobante nodo, int iPos)
        {
            AsignarTotalesLocales(Encabezado(iPos), nodo.Complemento == null ? null : nodo.Complemento.Any);
        }

        private void LoadCatReceptor(Cfd40.Comprobante XmlDoc, string sMaxId)
        {
            // This and the other 4.0 catalog steps act on the last header, keyed by sMaxId.
            CatalogoCliente(EncabezadoEnCurso(), sMaxId);
        }

        private void LoadCatEmisor(Cfd40.Comprobante XmlDoc, string sMaxId)
        {
            CatalogoProveedor(EncabezadoEnCurso(), sMaxId);
        }

        private void LoadCatEmisorEmpleado(DataSet ds40, Cfd40.Comprobante XmlDoc, string sMaxId)
        {
            // The nómina is read from ds40 and the 4.0 complement list through Nomina12, so a
            // comprobante without Complemento passes null.
            CatalogoEmpleado(Nomina12(ds40, XmlDoc.Complemento == null ? null : XmlDoc.Complemento.Any), EncabezadoEnCurso(), sMaxId);
        }

        private void LoadCatConcepto(Cfd40.Comprobante XmlDoc, string sMaxId)
        {
            CatalogoProductos(CLS_SchemaTables.TablaProductosVenta, (int)EncabezadoEnCurso()["id"], sMaxId);
        }

        private void LoadCatConceptoProv(Cfd40.Comprobante XmlDoc, string sMaxId)
        {
            CatalogoProductos(CLS_SchemaTables.TablaProductosCompra, (int)EncabezadoEnCurso()["id"], sMaxId);
        }

        private void LoadCatConceptoEmpleado(DataSet ds40, Cfd40.Comprobante XmlDoc, string sMaxId)
        {
            CatalogoConceptosNomina(Nomina12(ds40, XmlDoc.Complemento == null ? null : XmlDoc.Complemento.Any), sMaxId);
        }

        #endregion
    }
}
