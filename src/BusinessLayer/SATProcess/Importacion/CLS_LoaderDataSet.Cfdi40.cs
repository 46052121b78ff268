/*
 * Fills the tables of the shared DataSet _dDataBase from one CFDI 4.0 invoice. LoadData runs the
 * loaders in a fixed order: the header loader returns the position iPos and the detail loader
 * returns iDet, and later loaders link their rows through these values. LoadImpuestoLocales reads
 * the local-tax complement straight from raw XML elements. It writes one header row, plus child
 * rows whose ParentId is that header's position. If any step throws, LoadData passes the positions
 * and a step counter to DeleteTempXML before rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Data;
using LORVAVEX.PROCNASA;
using CFDlibSerializer.Entities.Cfd40;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess.Importacion
{
    public partial class CLS_LoaderDataSet
    {
        /// <summary>
        /// Scans the complement elements for the first one named ImpuestosLocales and ignores any
        /// later ones. IdMaestra is written to the id column of every row created here, and
        /// attribute values are stored as raw strings without conversion.
        /// </summary>
        public void LoadImpuestoLocales(List<XmlElement> Body,Int32 IdMaestra)
        {
            try
            {

                #region Impuestos Locales


                foreach (XmlElement Child in Body)
                {

                    if (Child.LocalName == "ImpuestosLocales")
                    {
                        
                        // The position is the table's row count plus one, taken before the new row
                        // is added, so with 3 existing rows the header gets 4. The same number
                        // becomes ParentId of the child rows even when no header row is written.
                        Int32 iPosImpuesto = _dDataBase.Tables["tblEncImpLocales"].Rows.Count + 1;
                        #region Atributos
                        // An ImpuestosLocales element without attributes adds no header row, but
                        // its children are still read below.
                        if (Child.Attributes.Count > 0)
                        {
                            DataRow drNodoPadre = _dDataBase.Tables["tblEncImpLocales"].NewRow();
                            drNodoPadre["_pos"] = iPosImpuesto;
                            drNodoPadre["_jer"] = DBNull.Value;
                            drNodoPadre["_pln"] = iPosImpuesto;
                            drNodoPadre["_FchImp"] = DateTime.Now;
                            drNodoPadre["_FchUltMod"] = DBNull.Value;
                            drNodoPadre["_UsrImp"] = GLOBAL.gUsuario.Login;
                            drNodoPadre["_UsrUltMod"] = DBNull.Value;
                            drNodoPadre["_cns"] = DBNull.Value;
                            drNodoPadre["_FchReg"] = 0;
                            drNodoPadre["_FchEli"] = 0;
                            drNodoPadre["_stt"] = 1;
                            drNodoPadre["id"] = IdMaestra;


                            foreach (XmlAttribute atr in Child.Attributes)
                            {
                                // Attribute names are lowercased before matching, so names in any
                                // casing are accepted. Attributes not listed leave their columns
                                // unset.
                                switch (atr.Name.ToLower())
                                {
                                    case "totalderetenciones":
                                        drNodoPadre["_TotImpret"] = atr.Value;
                                        break;
                                    case "totaldetraslados":
                                        drNodoPadre["_TotImptras"] = atr.Value;
                                        break;
                                    case "version":
                                        drNodoPadre["_ImpLocalVersion"] = atr.Value;
                                        break;
                                }
                            }
                            // NewRow only builds a row with the table's schema, and the row joins
                            // the table here, so the next call's row count includes it.
                            drNodoPadre.Table.Rows.Add(drNodoPadre);
                        }
                        #endregion

                        if (Child.HasChildNodes)
                        {
                            foreach (XmlNode Hijo in Child.ChildNodes)
                            {
                                // Only child nodes with the implocal prefix are handled. Text and
                                // whitespace nodes have an empty prefix and are skipped.
                                if (Hijo.Prefix.Equals("implocal"))
                                {
                                    if (Hijo.LocalName == "RetencionesLocales")
                                    {
                                        // Unlike the header, the raw count is kept here and one is
                                        // added when the columns are filled. The result is the
                                        // same: with 0 existing retention rows, this row gets
                                        // position 1.
                                        Int32 iPosRetevedora = _dDataBase.Tables["tblRetImpLocales"].Rows.Count;

                                        #region Retencion Local
                                        DataRow drRetenedora = _dDataBase.Tables["tblRetImpLocales"].NewRow();
                                        drRetenedora["_pos"] = iPosRetevedora + 1;
                                        drRetenedora["_jer"] = DBNull.Value;
                                        drRetenedora["_pln"] = iPosRetevedora + 1;
                                        drRetenedora["_FchImp"] = DateTime.Now;
                                        drRetenedora["_FchUltMod"] = DBNull.Value;
                                        drRetenedora["_UsrImp"] = GLOBAL.gUsuario.Login;
                                        drRetenedora["_UsrUltMod"] = DBNull.Value;
                                        drRetenedora["_cns"] = DBNull.Value;
                                        drRetenedora["_FchReg"] = 0;
                                        drRetenedora["_FchEli"] = 0;
                                        drRetenedora["_stt"] = 1;
                                        drRetenedora["id"] = IdMaestra;
                                        drRetenedora["ParentId"] = iPosImpuesto;


                                        foreach (XmlAttribute atr in Hijo.Attributes)
                                        {
                                            switch (atr.Name.ToLower())
                                            {
                                                case "implocretenido":
                                                    // Matching ISH ignores case and stores it uppercase
                                                    // in _ImpLocal, while _ImpLocalReten keeps the
                                                    // spelling as written. For example, "ish" gives
                                                    // _ImpLocal "ISH" and _ImpLocalReten "ish". Any
                                                    // other value is copied to both columns unchanged.
                                                    switch(atr.Value.ToUpper())
                                                    {
                                                        case "ISH":
                                                            drRetenedora["_ImpLocal"] = "ISH";
                                                            break;
                                                        default: drRetenedora["_ImpLocal"] = atr.Value;
                                                            break;
                                                    }
                                                    drRetenedora["_ImpLocalReten"] = atr.Value;
                                                    break;
                                                case "tasaderetencion":
                                                    drRetenedora["_TasaReten"] = atr.Value;
                                                    break;
                                                case "importe":
                                                    drRetenedora["_Importeret"] = atr.Value;
                                                    break;
                                            }
                                        }
                                        // One retention row is added for each RetencionesLocales
                                        // child, so several retentions under the same complement
                                        // become several rows sharing one ParentId.
                                        drRetenedora.Table.Rows.Add(drRetenedora);

                                        #endregion

                                    }
                                    // This is a separate if rather than else-if, but a node has
                                    // only one LocalName, so at most one of the two branches runs
                                    // per child.
                                    if (Hijo.LocalName == "TrasladosLocales")
                                    {
                                        Int32 iPosTraslado = _dDataBase.Tables["tblTrasImpLocales"].Rows.Count;

                                        #region Retencion Local
                                        DataRow drTraslado = _dDataBase.Tables["tblTrasImpLocales"].NewRow();
                                        drTraslado["_pos"] = iPosTraslado + 1;
                                        drTraslado["_jer"] = DBNull.Value;
                                        drTraslado["_pln"] = iPosTraslado + 1;
                                        drTraslado["_FchImp"] = DateTime.Now;
                                        drTraslado["_FchUltMod"] = DBNull.Value;
                                        drTraslado["_UsrImp"] = GLOBAL.gUsuario.Login;
                                        drTraslado["_UsrUltMod"] = DBNull.Value;
                                        drTraslado["_cns"] = DBNull.Value;
                                        drTraslado["_FchReg"] = 0;
                                        drTraslado["_FchEli"] = 0;
                                        drTraslado["_stt"] = 1;
                                        drTraslado["id"] = IdMaestra;
                                        drTraslado["ParentId"] = iPosImpuesto;


                                        foreach (XmlAttribute atr in Hijo.Attributes)
                                        {
                                            switch (atr.Name.ToLower())
                                            {
                                                case "imploctrasladado":

                                                    // This is the same normalization as for retentions:
                                                    // _ImpLocal gets uppercase ISH when the value
                                                    // matches ignoring case, and _ImpLocalTraslad keeps
                                                    // the original text.
                                                    if(atr.Value.ToUpper() == "ISH")
                                                    {
                                                        drTraslado["_ImpLocal"] = "ISH";
                                                    } else
                                                    {
                                                        drTraslado["_ImpLocal"] = atr.Value;
                                                    }
                                                    drTraslado["_ImpLocalTraslad"] = atr.Value;
                                                    break;
                                                case "tasadetraslado":
                                                    drTraslado["_TasaTraslad"] = atr.Value;
                                                    break;
                                                case "importe":
                                                    drTraslado["_ImporteTraslad"] = atr.Value;
                                                    break;
                                            }
                                        }
                                        drTraslado.Table.Rows.Add(drTraslado);

                                        #endregion
                                    }
                                }
                            }
                        }
                        // Leaves the loop over Body once the first ImpuestosLocales element has
                        // been processed.
                        break;
                    }
                    
                }

                #endregion

            }
            catch (Exception e)
            {
                // The whole exception text, including its stack trace, goes into the new message;
                // the original is not attached as an inner exception.
                throw new Exception(string.Format("LLenado de Impuestos Lcoales: {0}", e));
            }
        }

        /// <summary>
        /// The order of calls matters, because the detail, stamp, concept and tax loaders take the
        /// positions returned by the first two calls. ds40 and tmpFile are passed only to the
        /// loaders that take them.
        /// </summary>
        private void LoadData(DataSet ds40,Comprobante XmlDoc, string IdXML, string tmpFile) {

            // The counters are declared outside the try so the catch block can hand them to
            // DeleteTempXML.
            Int32 iPos = 0;
            Int32 iDet = 0;
            Int32 iDtPt = 0;
            try
            {
                iPos = 0;
                iDet = 0;
                iDtPt = 0;
                

                // The header position returned here keys the related-document, issuer, receiver,
                // tax, concept, customs and local-tax rows.
                iPos = CargarEncabezado(XmlDoc,ds40,IdXML);
                // iDtPt is raised after each step, so it always equals the number of steps
                // finished. For example, if CargarDetallesEncabezado throws, iDtPt is 2 and iDet
                // is still 0.
                iDtPt = 1;
                LoadCfdiRelacionados(XmlDoc, iPos);
                iDtPt = 2;
                iDet = CargarDetallesEncabezado(XmlDoc,ds40,iPos);
                iDtPt = 3;
                // The stamp loader takes the detail position rather than the header position.
                LoadTimbreFiscalEncabezado(XmlDoc, iDet);
                iDtPt = 4;
                LoadEmisor(XmlDoc, iPos);
                iDtPt = 5;
                LoadEmisorUbicacion(tmpFile, iPos);
                iDtPt = 6; 
                LoadReceptorUbicacion(tmpFile, iPos);
                iDtPt = 7;
                LoadReceptor(XmlDoc, iPos);
                iDtPt = 8;
                LoadImpuestos(iPos);
                iDtPt = 9;
                LoadConcepto(XmlDoc, iPos, iDet);
                iDtPt = 10;
                // The two null arguments fill the second and third parameters of
                // LoadConceptoImpuestos.
                LoadConceptoImpuestos(tmpFile, null, null, XmlDoc, iPos, iDet,ds40);
                iDtPt = 11;
                LoadConceptoAduana(XmlDoc, iPos);
                iDtPt = 12;
                // The raw complement elements are passed as a list, and the header position
                // becomes IdMaestra for the local-tax rows.
                LoadImpuestoLocales(XmlDoc.Complemento.Any.ToList(), iPos);

                #region Loader DataSet

                iDtPt = 13;
                // Reads the id of the last row currently in tblEncComprobante. With an empty table
                // the index is -1 and this throws, which sends control to the catch with iDtPt at
                // 13.
                String sMaxId = _dDataBase.Tables["tblEncComprobante"].Rows[_dDataBase.Tables["tblEncComprobante"].Rows.Count - 1]["id"].ToString();

                // Each catalog flag is checked on its own, so any combination of catalog loaders
                // can run, and all of them receive the same id string.
                if(LoaderSettings.Clients)
                {
                    LoadCatReceptor(XmlDoc, sMaxId);
                }

                if (LoaderSettings.Suppliers)
                {
                    LoadCatEmisor(XmlDoc, sMaxId);
                }

                if (LoaderSettings.Employees)
                {
                    // The employee catalog loaders also receive ds40, unlike the client, supplier
                    // and product loaders.
                    LoadCatEmisorEmpleado(ds40, XmlDoc, sMaxId);
                }

                if (LoaderSettings.Products)
                {
                    LoadCatConcepto(XmlDoc, sMaxId);
                }

                if (LoaderSettings.ProductSuppliers)
                {
                    LoadCatConceptoProv(XmlDoc, sMaxId);
                }

                if (LoaderSettings.ProductEmployees)
                {
                    LoadCatConceptoEmpleado(ds40, XmlDoc, sMaxId);
                }

                #endregion

            }
            catch (Exception e)
            {
                // Cleanup runs before the rethrow, using the positions reached so far and the step
                // counter. The new exception keeps the original as its inner exception.
                DeleteTempXML(iPos, iDet, iDtPt, false);
                throw new Exception("Llenado de DataSet: " + e.Message,e);
            }
        }


        /// <summary>
        /// Calls LoadCatConceptoImpuestos and then LoadCatConceptoRetLocales, both with the header
        /// position; if the first throws, the second does not run.
        /// </summary>
        private void LoadEmisor(Comprobante nodo, Int32 iPos) 
        {
            try
            {
                LoadCatConceptoImpuestos(nodo, iPos);
                LoadCatConceptoRetLocales(nodo, iPos);

            }
            catch(Exception e)
            {
                // Only the original message is kept; the original exception and its stack trace
                // are not attached.
                throw new Exception("Llenado Catalogos: " + e.Message);
            }
        }


    }
}
