/*
 * Reads the XML complement elements of a parsed comprobante and flattens them into rows of the aud
 * DataSet tables. Each nested Complemento element becomes one tCFDXComplementos row. Its Emisor
 * and Deducciones children, and the Otropago and Deduccion entries under each Deducciones, become
 * child rows. Every table numbers new rows from its current row count, so Id values depend on rows
 * already loaded, and each child row points to its parent through idComplemento. The comprobante's
 * own row must already be the last row of tCFDXComprobantes, because this code links to that row
 * and writes UUID and FechaTimbrado back into it. Only the first complement element whose prefix
 * passes the filter is read.
 */
using System;
using System.Linq;
using System.Xml;
using System.Data;
using CFDlibSerializer.Entities.Cfd32;
using LORVAVEX.PROCNASA;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess.Importacion
{
    public partial class CLS_LoaderDataSet
    {
        /// <summary>
        /// Metodo capaz de cargar los timbres fiscales de un cfd(i) en este caso versiones 3.2 en adelante
        /// </summary>
        /// <param name="en_oComprobanteCFD"></param>
        private void Carga_TimbreFiscal(Comprobante en_oComprobanteCFD)
        {
            // Any exception raised inside is caught below and rethrown as a plain Exception that
            // keeps only the message text. This includes the one raised when the comprobante's
            // Complemento is null.
            try
            {
                // An absent or empty Any list skips the whole load, leaving every table and the
                // comprobante row untouched.
                if (en_oComprobanteCFD.Complemento.Any != null && en_oComprobanteCFD.Complemento.Any.Count > 0)
                {
                    string[] nombrenodos = new string[] { "UUID", "NoCertificadoSAT" };
                    string lc_namenode, prefix;
                    DataRow DR;
                    DataRow Dr1, Dr2, Dr3;
                    DataRow DA;
                    prefix = string.Empty;
                    int El;
                    XmlNodeList el2;
                    // sec counts the Complemento nodes handled within the current complement
                    // element, and only the first one (sec == 0) writes back to the comprobante
                    // row.
                    short sec = 0;

                    foreach (XmlElement complemento in en_oComprobanteCFD.Complemento.Any)
                    {
                        // Prefix is the namespace prefix of the element's qualified name, e.g.
                        // "TIMBRE" for an element written as TIMBRE:Something, and an empty string
                        // for an unprefixed element.
                        prefix = complemento.Prefix;

                        // String.Contains is an ordinal, case-sensitive substring test against the
                        // literal. "NOMINA", "TIMBRE", a fragment such as "NOM" and the empty
                        // prefix of an unprefixed element all pass, while a lowercase "nomina"
                        // does not.
                        if ("NOMINA,TIMBRE".Contains(prefix))
                        {
                            // The colon is appended so prefix can be joined directly to local
                            // names, e.g. "TIMBRE" becomes "TIMBRE:" and nodes are then matched as
                            // "TIMBRE:Complemento". With no prefix, names are matched bare.
                            if (prefix != string.Empty)
                            {
                                prefix = prefix + ":";
                            }
                            else
                            {
                                prefix = string.Empty;
                            }

                            #region -- obtcion de nodos, no limitando a nodos anidados --
                            // GetElementsByTagName searches the descendants of the complement
                            // element, not the element itself, by qualified name. It returns
                            // matching Complemento nodes at any depth, in document order.
                            el2 = complemento.GetElementsByTagName(prefix + "Complemento");
                            if (el2.Count == 0)
                            {
                                el2 = complemento.GetElementsByTagName(prefix + "Complemento");
                            }
                            #endregion

                            // Reset for each complement element so the write-back at the end of
                            // the inner loop fires for its first Complemento node.
                            sec = 0;
                            foreach (XmlNode nD in el2)
                            {
                                // Ids come from the current row count: with 4 rows already in
                                // tCFDXComplementos, El is 5. That value serves as Id and
                                // idInterno here and as idComplemento for the Emisor and
                                // Deducciones rows below, and it stays fixed for the whole
                                // iteration.
                                El = aud.Tables["tCFDXComplementos"].Rows.Count + 1;
                                DR = aud.Tables["tCFDXComplementos"].NewRow();
                                DR["Id"] = El;
                                DR["Clave"] = DBNull.Value;
                                DR["idInterno"] = El;
                                // Each row stamps the load time and the current user's login, and
                                // the remaining bookkeeping columns get fixed defaults.
                                DR["FechaSistema"] = DateTime.Now;
                                DR["idPadre"] = DBNull.Value;
                                DR["UsuarioSistema"] = GLOBAL.gUsuario.Login;
                                DR["Operador"] = DBNull.Value;
                                DR["Importe"] = DBNull.Value;
                                DR["TipoCambio"] = 0;
                                DR["Pormenor"] = 0;
                                DR["idMoneda"] = 1;
                                DR["Version"] = "3,3";

                                // This is the row count of tCFDXComprobantes, e.g. 3 when three
                                // comprobantes are loaded. It equals the 1-based position of the
                                // last comprobante row, the same row updated when sec is 0.
                                DR["idComplemento"] = aud.Tables["tCFDXComprobantes"].Rows.Count;
                                // Attribute names are lowercased before matching, so "UUID",
                                // "Uuid" and "uuid" all land in the UUID column. Attributes with
                                // no case below, such as other namespace declarations, are
                                // ignored, and values are stored as the raw attribute strings.
                                foreach (XmlAttribute atrib in nD.Attributes)
                                {
                                    lc_namenode = atrib.Name.ToLower();
                                    switch (lc_namenode)
                                    {
                                        // The qualified name is matched, so schemaLocation is
                                        // picked up only when written with the xsi prefix.
                                        case "xsi:schemalocation":
                                            DR["SchemaLocation"] = atrib.Value;
                                            break;
                                        case "xmlns": // default namespace
                                            DR["NameSpaceDefault"] = atrib.Value;
                                            break;
                                        case "curp":
                                            DR["CURP"] = atrib.Value;
                                            break;

                                        case "numseguridadsocial":
                                            DR["NumeroSeguridadSocial"] = atrib.Value;
                                            break;

                                        case "numempleado":
                                            DR["NumEmpleado"] = atrib.Value;
                                            break;

                                        case "fechainiciorellaboral":
                                            DR["FechaInicioRelacionLaboral"] = atrib.Value;
                                            break;

                                        case "departamento":
                                            DR["Departamento"] = atrib.Value;
                                            break;

                                        case "puesto":
                                            DR["Puesto"] = atrib.Value;
                                            break;

                                        case "totalpercepciones":
                                            DR["TotalPercepciones"] = atrib.Value;
                                            break;

                                        case "totaldeducciones":
                                            DR["TotalDeducciones"] = atrib.Value;
                                            break;

                                        case "totalotrospagos":
                                            DR["TotalOtrosPagos"] = atrib.Value;
                                            break;

                                        // This UUID is the value copied onto the comprobante row
                                        // when sec is 0.
                                        case "uuid":

                                            DR["UUID"] = atrib.Value;
                                            break;

                                        case "nocertificadosat":
                                            DR["NoCertificado"] = atrib.Value;
                                            break;

                                        case "fechatimbrado":
                                            DR["FechaTimbrado"] = atrib.Value;
                                            break;

                                        case "sellosat":
                                            DR["SelloSAT"] = atrib.Value;
                                            break;

                                        default:
                                            break;
                                    }
                                }

                                // The row is added before any child node is read, and El was
                                // computed from the count just before this add, so El is this
                                // row's Id.
                                DR.Table.Rows.Add(DR);

                                // Only direct children whose name equals prefix + "Emisor" exactly
                                // (case-sensitive, e.g. "TIMBRE:Emisor") are read, and each one
                                // yields its own tCFDXEmisor row pointing to El.
                                foreach (XmlNode subnode in nD.ChildNodes)
                                {
                                    if (subnode.Name == prefix + "Emisor")
                                    {
                                        // Aseguramos una correcta extracción
                                        // del idComplemento del renglón respectivo.
                                        int idInterno = aud.Tables["tCFDXEmisor"].Rows.Count + 1;
                                        // Emisor rows are numbered from the tCFDXEmisor count,
                                        // independently of the Complementos numbering. Two Emisor
                                        // children added to an empty table get Ids 1 and 2.
                                        Dr1 = aud.Tables["tCFDXEmisor"].NewRow();
                                        Dr1["Id"] = idInterno;
                                        Dr1["Clave"] = DBNull.Value;
                                        Dr1["idInterno"] = idInterno;
                                        Dr1["FechaSistema"] = DateTime.Now;
                                        Dr1["idPadre"] = DBNull.Value;
                                        Dr1["UsuarioSistema"] = GLOBAL.gUsuario.Login;
                                        Dr1["Operador"] = DBNull.Value;
                                        Dr1["Importe"] = DBNull.Value;
                                        Dr1["TipoCambio"] = 0;
                                        Dr1["Pormenor"] = 0;
                                        Dr1["idMoneda"] = 1;
                                        Dr1["idComplemento"] = El;

                                        foreach (XmlAttribute atrib in subnode.Attributes)
                                        {
                                            lc_namenode = atrib.Name.ToLower();
                                            switch (lc_namenode)
                                            {
                                                case "origenrecurso":
                                                    // Only OrigenRecurso is trimmed; the other values
                                                    // keep any surrounding whitespace.
                                                    Dr1["OrigenRecurso"] = Convert.ToString(atrib.Value).Trim();
                                                    break;

                                                case "montorecursopropio":
                                                    Dr1["MontoRecursoPropio"] = atrib.Value;
                                                    break;

                                                case "regimencontratacion":
                                                    Dr1["RegimenContratacion"] = atrib.Value;
                                                    break;

                                                case "riesgopuesto":
                                                    Dr1["RiesgoPuesto"] = atrib.Value;
                                                    break;

                                                case "periodicidadpago":
                                                    Dr1["PeriodicidadPago"] = atrib.Value;
                                                    break;
                                                case "banco":
                                                    Dr1["Banco"] = atrib.Value;
                                                    break;
                                                case "cuentabancaria":
                                                    Dr1["CuentaBancaria"] = atrib.Value;
                                                    break;
                                                case "salariobasecotapor":
                                                    Dr1["SalarioBaseCotApor"] = atrib.Value;
                                                    break;
                                                case "salariodiariointegrado":

                                                    Dr1["SaliarioDiarioIntegrado"] = atrib.Value;
                                                    break;

                                                case "claveentfed":
                                                    Dr1["ClaveEntfed"] = atrib.Value;
                                                    break;

                                                default:
                                                    break;
                                            }
                                        }

                                        // Each Emisor row is added as soon as its attributes are
                                        // mapped, so the next Emisor child sees a count one
                                        // higher.
                                        Dr1.Table.Rows.Add(Dr1);
                                    }
                                }

                                // A second pass over the same children picks up Deducciones nodes.
                                // Because it runs after the Emisor pass, all Emisor rows of this
                                // Complemento are added before any deduction rows.
                                foreach (XmlNode subnode in nD.ChildNodes)
                                {
                                    if (subnode.Name == prefix + "Deducciones")
                                    {
                                        // Aseguramos una correcta extracción
                                        // del idComplemento del renglón respectivo.
                                        int idInterno = aud.Tables["tCFDxDeducciones"].Rows.Count + 1;
                                        // The local idInterno is this Deducciones row's Id. It is
                                        // reused below as idComplemento for its Otropago and
                                        // Deduccion children, linking them to this row rather than
                                        // to the Complementos row.
                                        Dr3 = aud.Tables["tCFDxDeducciones"].NewRow();
                                        Dr3["Id"] = idInterno;
                                        Dr3["Clave"] = DBNull.Value;
                                        Dr3["idInterno"] = idInterno;
                                        Dr3["FechaSistema"] = DateTime.Now;
                                        Dr3["idPadre"] = DBNull.Value;
                                        Dr3["UsuarioSistema"] = GLOBAL.gUsuario.Login;
                                        Dr3["Operador"] = DBNull.Value;
                                        Dr3["Importe"] = DBNull.Value;
                                        Dr3["TipoCambio"] = 0;
                                        Dr3["Pormenor"] = 0;
                                        Dr3["idMoneda"] = 1;
                                        Dr3["idComplemento"] = El;

                                        foreach (XmlAttribute atrib in subnode.Attributes)
                                        {
                                            lc_namenode = atrib.Name.ToLower();
                                            switch (lc_namenode)
                                            {
                                                case "totalotrasdeducciones":
                                                    Dr3["TotalOtrasDeducciones"] = atrib.Value;
                                                    break;

                                                case "totalimpuestosretenidos":
                                                    Dr3["TotalImpuestosRetenidos"] = atrib.Value;
                                                    break;

                                                default:
                                                    break;
                                            }
                                        }

                                        Dr3.Table.Rows.Add(Dr3);

                                        // Each Deducciones node is scanned twice, first for prefix
                                        // + "Otropago" and then for prefix + "Deduccion". All its
                                        // Otropago rows therefore precede its Deduccion rows in
                                        // the tables, whatever their document order.
                                        if (subnode.HasChildNodes)
                                        {
                                            foreach (XmlNode hijo in subnode.ChildNodes)
                                            {
                                                // Names are compared case-sensitively with the
                                                // prefixed name, e.g. "TIMBRE:Otropago", so a child
                                                // spelled any other way is skipped.
                                                if (hijo.Name == prefix + "Otropago")
                                                {
                                                    // The new Id is the count plus one, e.g. 7 existing
                                                    // rows give Id 8. This row is added before the next
                                                    // child is read, so consecutive Otropago entries get
                                                    // consecutive Ids.
                                                    int idOtroPago = aud.Tables["tCFDxOtrosPagos"].Rows.Count;
                                                    DA = aud.Tables["tCFDxOtrosPagos"].NewRow();
                                                    DA["Id"] = idOtroPago + 1;
                                                    DA["Clave"] = DBNull.Value;
                                                    DA["idInterno"] = idOtroPago + 1;
                                                    DA["FechaSistema"] = DateTime.Now;
                                                    DA["idPadre"] = DBNull.Value;
                                                    DA["UsuarioSistema"] = GLOBAL.gUsuario.Login;
                                                    DA["Operador"] = DBNull.Value;
                                                    DA["Importe"] = DBNull.Value;
                                                    DA["TipoCambio"] = 0;
                                                    DA["Pormenor"] = 0;
                                                    DA["idMoneda"] = 1;
                                                    DA["idComplemento"] = idInterno;

                                                    foreach (XmlAttribute atrib in hijo.Attributes)
                                                    {
                                                        lc_namenode = atrib.Name.ToLower();
                                                        switch (lc_namenode)
                                                        {
                                                            case "tipo":
                                                                // The tipo code becomes a label, matched exactly
                                                                // against "001", "002" and "003". Any other text,
                                                                // such as "1", leaves Tipo at the column's default
                                                                // value.
                                                                switch (atrib.Value.ToString())
                                                                {
                                                                    case "001":
                                                                        DA["Tipo"] = "ISR";
                                                                        break;
                                                                    case "002":
                                                                        DA["Tipo"] = "IMSS";
                                                                        break;
                                                                    case "003":
                                                                        DA["Tipo"] = "Otro";
                                                                        break;
                                                                    default:
                                                                        break;
                                                                }
                                                                break;
                                                            // "idd" is the lowercased form of an attribute
                                                            // written as idD, IdD or any other casing.
                                                            case "idd":
                                                                DA["idD"] = atrib.Value;
                                                                break;
                                                            default:
                                                                break;
                                                        }
                                                    }

                                                    DA.Table.Rows.Add(DA);
                                                }
                                            }
                                        }

                                        if (subnode.HasChildNodes)
                                        {
                                            foreach (XmlNode hijo in subnode.ChildNodes)
                                            {
                                                if (hijo.Name == prefix + "Deduccion")
                                                {
                                                    // Uses the same count-plus-one numbering as the
                                                    // Otropago rows, but on tCFDxDeduccion, and links
                                                    // each row to the parent Deducciones row through
                                                    // idInterno.
                                                    int idDeduccion = aud.Tables["tCFDxDeduccion"].Rows.Count;
                                                    Dr2 = aud.Tables["tCFDxDeduccion"].NewRow();
                                                    Dr2["Id"] = idDeduccion + 1;
                                                    Dr2["Clave"] = DBNull.Value;
                                                    Dr2["idInterno"] = idDeduccion + 1;
                                                    Dr2["FechaSistema"] = DateTime.Now;
                                                    Dr2["idPadre"] = DBNull.Value;
                                                    Dr2["UsuarioSistema"] = GLOBAL.gUsuario.Login;
                                                    Dr2["Operador"] = DBNull.Value;
                                                    Dr2["Importe"] = DBNull.Value;
                                                    Dr2["TipoCambio"] = 0;
                                                    Dr2["Pormenor"] = 0;
                                                    Dr2["idMoneda"] = 1;
                                                    Dr2["idComplemento"] = idInterno;

                                                    foreach (XmlAttribute atrib in hijo.Attributes)
                                                    {
                                                        lc_namenode = atrib.Name.ToLower();
                                                        switch (lc_namenode)
                                                        {
                                                            case "tipo":
                                                                switch (atrib.Value.ToString())
                                                                {
                                                                    case "001":
                                                                        Dr2["Tipo"] = "ISR";
                                                                        break;
                                                                    case "002":
                                                                        Dr2["Tipo"] = "IMSS";
                                                                        break;
                                                                    case "003":
                                                                        Dr2["Tipo"] = "Otro";
                                                                        break;
                                                                    default:
                                                                        break;
                                                                }
                                                                break;
                                                            case "idd":
                                                                Dr2["idD"] = atrib.Value;
                                                                break;
                                                            // Gravada and Exenta are copied as raw attribute
                                                            // text, with no numeric conversion here.
                                                            case "gravada":
                                                                Dr2["Gravada"] = atrib.Value;
                                                                break;
                                                            case "exenta":
                                                                Dr2["Exenta"] = atrib.Value;
                                                                break;
                                                            default:
                                                                break;
                                                        }
                                                    }

                                                    Dr2.Table.Rows.Add(Dr2);
                                                }
                                            }
                                        }
                                    }
                                }

                                // Only the first Complemento node of this complement element
                                // copies its UUID and FechaTimbrado to the comprobante row; later
                                // nodes still get their own Complementos rows. If that node lacked
                                // those attributes, the copied values are whatever DR holds, i.e.
                                // the column defaults. tCFDXComprobantes must hold at least one
                                // row, since on an empty table the index Rows.Count - 1 is -1 and
                                // the indexer throws.
                                if (sec == 0)
                                {
                                    aud.Tables["tCFDXComprobantes"].Rows[aud.Tables["tCFDXComprobantes"].Rows.Count - 1]["UUID"] = DR["UUID"];
                                    aud.Tables["tCFDXComprobantes"].Rows[aud.Tables["tCFDXComprobantes"].Rows.Count - 1]["FechaTimbrado"] = DR["FechaTimbrado"];
                                }

                                sec++;
                            }

                            // Leaves the outer loop after the first complement element that passed
                            // the prefix test. Later complement elements, even ones whose prefix
                            // would match, are never read, while elements that failed the test
                            // before it are simply passed over.
                            break;
                        }
                    }
                }
            }
            catch (Exception lc_oException)
            {
                // The new Exception carries only the original message, not its type, inner
                // exception or stack trace, so callers can catch nothing more specific than
                // Exception.
                throw new Exception(lc_oException.Message);
            }
        }
    }
}
