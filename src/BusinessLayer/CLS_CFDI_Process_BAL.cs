/*
 * Removes duplicate CFDI records from the master and then tries to recover them. The duplicates
 * are read through the data layer, and the stored XML for each one is written to a local folder.
 * The duplicate rows are copied into a per-user, per-RFC, per-day table, and the delete runs
 * against that table. The saved XML is then re-imported through the SAT import process. If that
 * import returns no message, the metadata is rebuilt directly in the database. Progress goes to an
 * optional background callback, and ConnectionString must be set before any public method is
 * called.
 */
using LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.DefaultBooks;
using LORVAVEX.MINETRA.CoreFoundation.eBook.EntityObjects.DefaultBooks;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Procesos.Importacion;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.DataLayer;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using LORVAVEX.EVRERA.BackgroundTask;
using LORVAVEX.EVRERA.BusinessLayer;
using LORVAVEX.EVRERA.GLOBAL;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer
{
    /// <summary>
    /// Clase para la depuración de los CFDIs duplicados registrados en la maestra
    /// </summary>
    public class CLS_CFDI_Process_BAL
    {
        #region Declaraciones
        /// <summary>
        /// Every database call goes through this object, and the ConnectionString property reads
        /// and writes its value directly rather than keeping a copy.
        /// </summary>
        private DataLayer.CLS_CFDI_Process_DAL moDatos;
        /// <summary>
        /// CrearListaXMLTmp writes the XML files to this folder and ImportarXMLCreados reads them
        /// back from it; the path is built from the current directory when the instance is created.
        /// </summary>
        private readonly string PathXmlsDefault = Path.Combine(Environment.CurrentDirectory, "XMLtmp");
        #endregion

        #region Constructor
        public CLS_CFDI_Process_BAL()
        {
            // The data layer is created here so that ConnectionString can be forwarded to it at
            // any time after construction.
            this.moDatos = new DataLayer.CLS_CFDI_Process_DAL();
        }
        #endregion

        #region Propiedades
        /// <summary>
        /// Cadena de conexión
        /// </summary>
        public string ConnectionString
        {
            get { return this.moDatos.ConnectionString; }
            set { this.moDatos.ConnectionString = value; }
        }
        #endregion

        #region Metodos Publicos
        /// <summary>
        /// Genera los SP necesarios para el proceso
        /// </summary>
        public void CreateStoreProcedures()
        {
            try
            {
                // Any failure is rethrown as a new exception whose message starts with the method
                // name; only the original message text is carried over.
                this.moDatos.CreateStoreProcedures();
            }
            catch (Exception ex)
            {
                throw new Exception("CLS_CFDI_Process_BAL.CreateStoreProcedures:" + ex.Message);
            }
        }

        /// <summary>
        /// Importa a la maestra los XML que son duplicados
        /// </summary>
        public string Fix_DuplicateCFDIs(CLS_BackgroundCallBack CallBack)
        {
            // Nothing is thrown from here: a failure is reported through the callback and returned
            // as text starting with "ERROR:", so callers have to inspect the returned string.
            try
            {
                //Obtenemos el Rfc Receptor
                CLS_CompaniaInfo loComp = new CLS_CompaniaBAL() { ConnectionString = this.ConnectionString }.GetCompaniaInfo();

                //Notificamos el inicio
                FireEvent(CallBack, "Preparando parámetros", "Verificar los procedimientos almacenados en base de datos");

                //Generamos los SP
                this.moDatos.CreateStoreProcedures();

                //Notificamos el inicio de lectura
                FireEvent(CallBack, "Preparando parámetros", "Recopilar metadata de los XMLs duplicados");

                //Obtenemos los XMLs duplicados y a eliminar
                DataTable dtDuplicados = this.moDatos.GetDuplicateCFDIs();
                // This stays empty unless a step produces a message; an empty result from the
                // folder import is what lets the database-side metadata import run.
                string lsMssgGral = string.Empty;
                // With zero duplicate rows, no files are written, no table is created and nothing
                // is deleted; only the fixed message below is returned.
                if (dtDuplicados.Rows.Count > 0)
                {
                    FireEvent(CallBack, "Preparando parámetros", "Generando query para eliminar los registros duplicados");

                    //Obtenemos el nombre de la tabla donde vamos a alojar los registros
                    string lsNombreTablaTempo = string.Format("Temp_DUPLICADOS_{0}_{1}_{2}", LORVAVEX.EVRERA.GLOBAL.gUsuario.Login, loComp.Rfc, DateTime.Now.ToString("yyyyMMdd"));

                    //Obtenemos los archivos XML 
                    dtDuplicados.TableName = lsNombreTablaTempo;
                    // TableName has to be set first because CrearListaXMLTmp names its list file
                    // after it, for example Temp_DUPLICADOS_<login>_<rfc>_<yyyyMMdd>_Original.txt.
                    // The XML files are written before the delete step runs.
                    int liTotalXML = CrearListaXMLTmp(dtDuplicados);

                    //Creamos la tabla temporal
                    this.moDatos.CreateTableTmp(dtDuplicados, lsNombreTablaTempo);

                    // Because a fourth argument is passed, the helper sends a second event that
                    // carries this warning text on its own.
                    FireEvent(CallBack, "Preparando parámetros", "Eliminando registros duplicados", "Preparar ejecución del query antes de eliminar. Si este proceso demora más de 4 minutos."
                        + "Debe reiniciar el servidor, destruir los procedimientos almacenados creados e intentar de nuevo este proceso");
                    //Ejecutamos el query para la eliminación
                    if (this.moDatos.DeleteDuplicateCFDIs(lsNombreTablaTempo) > 0)
                    {
                        //Notificamos
                        FireEvent(CallBack, "Preparando parámetros", "Recuperación de las metadata personalizadas");

                        //Importar de la carpeta
                        if (liTotalXML > 0)
                        {
                            // Only runs when at least one XML file was written; a non-empty
                            // message from the SAT import skips the database import below.
                            lsMssgGral = ImportarXMLCreados(dtDuplicados);
                        }
                        // Also reached when no files were written, so the database import is then
                        // the only recovery path.
                        if (string.IsNullOrWhiteSpace(lsMssgGral))
                        {
                            //Notificamos
                            FireEvent(CallBack, "Preparando parámetros", "Generación de los registros directamente en base de datos");

                            //Base de datos
                            lsMssgGral = this.moDatos.ImportMetadataTogMaestraSAT(lsNombreTablaTempo, loComp.Rfc);
                        }

                        //Mostrar total eliminados
                        int liTotalReales = this.moDatos.GetTotalCFDIimported(lsNombreTablaTempo);
                        // Compares the count reported for the table with the number of XML files
                        // written. For example, 10 files and 8 recovered appends the note. The
                        // note itself reports the recovered count against the total number of
                        // duplicate rows, not against the file count.
                        if (liTotalReales != liTotalXML)
                        {
                            lsMssgGral += string.Format("\n\rNo se pudieron recuperar todos los CFDIs de personalizados debido a que registros XMLs habian marcados con la marca de agua no soportadas por esta versión {0} de {1} registros.", liTotalReales, dtDuplicados.Rows.Count);
                        }
                    }

                    //Ejecutamos el query de drop de la tabla temporal
                    this.moDatos.DropTableTemp(lsNombreTablaTempo);
                }
                else
                {
                    // Returned when the data layer reports no duplicate rows at all.
                    lsMssgGral = "No se detectarón CFDIs duplicados para este usuario y con el RFC Receptor de esta Compañia";
                }


                //Notificamos
                if (CallBack != null)
                {
                    // The closing event always carries the final message, whether it came from the
                    // SAT import, the database import or the no-duplicates case.
                    CallBack.FireEvent(new CLS_BackgroundResponseInfo()
                    {
                        StepCustom = "Eliminación de XMLs duplicados finalizado/personalizados recuperados correctamente",
                        MssgGral = lsMssgGral
                    });
                }

                return lsMssgGral;
            }
            catch (Exception ex)
            {
                if (CallBack != null)
                {
                    // The error event uses MssgError rather than MssgGral, and the same text is
                    // returned to the caller.
                    CallBack.FireEvent(new CLS_BackgroundResponseInfo()
                    {
                        StepCustom = "Ocurrio un error en la eliminación de los XMLs duplicados",
                        MssgError = "ERROR:CLS_CFDI_Process_BAL.Fix_DuplicateCFDIs:" + ex.Message
                    });
                }
                return "ERROR:CLS_CFDI_Process_BAL.Fix_DuplicateCFDIs:" + ex.Message;
            }
        }

        /// <summary>
        /// Does nothing when the callback is null. The first event always uses the same fixed step
        /// text, with the general and detail messages passed in. A second event is sent only when
        /// asMssgGralInfo is not blank.
        /// </summary>
        private void FireEvent(CLS_BackgroundCallBack CallBack, string asMssgGral, string asMssgDetail, string asMssgGralInfo = "")
        {
            if (CallBack != null)
            {
                //Notificamos
                CallBack.FireEvent(new CLS_BackgroundResponseInfo()
                {
                    StepCustom = "Recopilando información de XMLs registrados duplicados y personalizados",
                    MssgGral = asMssgGral,
                    MssgDet = asMssgDetail
                });

                //Notificamos mensaje general
                if (!string.IsNullOrWhiteSpace(asMssgGralInfo))
                {
                    CallBack.FireEvent(new CLS_BackgroundResponseInfo()
                    {
                        StepCustom = "Eliminación de XMLs duplicados",
                        MssgGral = asMssgGralInfo
                    });
                }
            }
        }

        /// <summary>
        /// Revisa si hay o no duplicados
        /// </summary>
        public bool HasDuplicateCFDIs()
        {
            try
            {
                //Obtenemos los numeros de CFDIs repetidos
                DataTable dtDuplicados = this.moDatos.GetNUMDOC_DuplicateCFDIs();
                // Treats a null table the same as an empty one and returns false.
                return (dtDuplicados != null && dtDuplicados.Rows.Count > 0);
            }
            catch (Exception ex)
            {
                throw new Exception("CLS_CFDI_Process_BAL.HasDuplicateCFDIs:" + ex.Message);
            }
        }
        #endregion

        #region Metodos Privados
        /// <summary>
        /// Proceso para crear los archivos XMLs que son duplicados y que se les imprimio la marca de agua
        /// </summary>
        private int CrearListaXMLTmp(DataTable adtDuplicados)
        {
            try
            {
                //Verificamos creacion
                if (!Directory.Exists(PathXmlsDefault))
                {
                    // Created on demand so the file writes below have a target folder.
                    Directory.CreateDirectory(PathXmlsDefault);
                }

                string lsNumDoc;
                // One instance serves the lookups for every row.
                CLS_gMaestraSAT_BAL loMaestraSATBal = new CLS_gMaestraSAT_BAL();
                List<string> loListNumDoc = new List<string>();
                string lsMetaData;
                int liTotal = 0;

                //Recorremos
                if (adtDuplicados != null && adtDuplicados.Rows.Count > 0)
                {
                    foreach (DataRow loRow in adtDuplicados.Rows)
                    {
                        // Every NUMDOC goes into the list, even when no XML text is found for it.
                        // Only rows with non-blank XML produce a file and add to the count. For
                        // example, 5 rows with 3 XMLs found returns 3, while the list file holds
                        // all 5 numbers.
                        lsNumDoc = Convert.ToString(loRow["NUMDOC"]);
                        lsMetaData = loMaestraSATBal.GetXML(lsNumDoc);

                        //Agregar a la lista
                        loListNumDoc.Add(lsNumDoc);

                        //Importar XML
                        if (!string.IsNullOrWhiteSpace(lsMetaData))
                        {
                            // Each file is named after its NUMDOC, so the import step can read
                            // them from the folder.
                            CLS_FileAccess.WriteTextFile(Path.Combine(PathXmlsDefault, lsNumDoc + ".xml"), lsMetaData);
                            liTotal++;
                        }
                    }
                }

                //Guardamos lista
                CLS_FileAccess.WriteTextFile(adtDuplicados.TableName + "_Original.txt", string.Join(Environment.NewLine, loListNumDoc));
                // The returned number counts written files, not rows, and the caller compares it
                // with the recovered total.
                return liTotal;
            }
            catch (Exception ex)
            {
                // The message is wrapped with the method name, matching the other methods.
                throw new Exception("CLS_CFDI_Process_BAL.CrearListaXMLTmp:" + ex.Message);
            }
        }

        /// <summary>
        /// Importa los XML desde la ruta temporal que son sin marca de agua y no se guardaron anormalemente
        /// </summary>
        private string ImportarXMLCreados(DataTable adtDuplicados)
        {
            // A null or empty table returns an empty string, which the caller treats as the signal
            // to import from the database instead.
            try
            {
                //Verificamos si hay registros
                if (adtDuplicados != null && adtDuplicados.Rows.Count > 0)
                {
                    //Opciones seleccionadas
                    CLS_SolicitudInfo loOpcion = new CLS_SolicitudInfo()
                    {
                        Overwrite = false,
                        KeepFiles = false,
                        ImportClients = true,
                        ImportSuppliers = true,
                        ImportSuplierProduct = true,
                        ImportProducts = true,
                        ImportEmployes = true,
                        ImportEmployesProduct = true,
                        VerReporte = true
                    };

                    //Importacion
                    CLS_ImportCFDI2 loImportCFDI = new CLS_ImportCFDI2();
                    loImportCFDI.SetIsAuto(false);         //Sin Actualizaciones automáticas
                    loImportCFDI.SetWithForm(true);
                    loImportCFDI.SetWithServer0(false);     //Wihtout Server

                    //Proceso SAT
                    CLS_ImportarCFDISATv2 loSATProcess = new CLS_ImportarCFDISATv2(string.Empty)
                    {
                        ActiveResume = true,
                    };
                    // Points the SAT import at the whole temporary folder, with Overwrite set to
                    // false, and returns its message string as this method's result.
                    return loSATProcess.StartImport(loOpcion, PathXmlsDefault);
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                // The exception is rethrown with the method name and reaches the catch in
                // Fix_DuplicateCFDIs, which turns it into an "ERROR:" result.
                throw new Exception("CLS_CFDI_Process_BAL.ImportarXMLCreados:" + ex.Message);
            }
        }
        #endregion
    }
}
