/*
 * Imports CFDI XML files into accounting books in chunks. Each chunk of file paths is parsed by
 * CLS_LoaderDataSet into a DataSet, and saveSAT writes that DataSet to SQL Server in one
 * transaction per chunk. Before writing, UpdateRelationsAndFoliosWeb turns the loader's local row
 * numbers into database ids by adding each destination book's current folio, and it shifts child
 * foreign keys by the parent's offset, so the order of _FieldsImportInfo matters. ImportWeb drives
 * this from a download session, polling its status row and importing batches until downloading and
 * cancelling are done. After all chunks, ImportBooksAdicionales loads the loader's additional
 * tables, each on its own connection.
 */
using LORVAVEX.MINETRA.CoreFoundation.eBOOK.DataLayer;
using LORVAVEX.MINETRA.CoreFoundation.eBOOK.BusinessLayer;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.DataLayer.SATProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.DataLayer;
using LORVAVEX.MINETRA.CoreFoundation.eBook.EntityObjects.DefaultBooks;
using LORVAVEX.PROCNASA;
using LORVAVEX.PROCNASA.DataAccess;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess.Importacion;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess
{
    /// <summary>
    /// Instances keep state between calls: the chunk limit, the existing-UUID preview, the resume
    /// table and the shared Message object. Each import overwrites that state, so calls on one
    /// instance depend on what earlier calls left behind.
    /// </summary>
    public class CLS_ImportarCFDISATv2
    {

        #region Variables y Propiedades
        private LORVAVEX.MINETRA.CoreFoundation.eBOOK.DataLayer.CLS_MAESTRA _MaestraDAL;
        private CLS_gMaestraSAT_BAL _gMaestraSAT_BAL = new CLS_gMaestraSAT_BAL();
        private CLS_ImpuestoProductoBAL _ImpuestoProductoBAL = new CLS_ImpuestoProductoBAL();
        /// <summary>
        /// Reads folios for destination books inside saveSAT's transaction, both to renumber rows
        /// and to advance folios after each bulk copy. The constructor binds it to
        /// _ConnectionString.
        /// </summary>
        private CLS_gMaestraSAT_DAL _gMaestraSAT_DAL;
        private string _PathXMLs;
        private string _ConnectionString;
        #region Propiedades
        /// <summary>
        /// Configuracion del usuario que hace el proceso de importacion
        /// </summary>
        private CLS_GeneralConfig_BAL _GeneralConfig_BAL;
        /// <summary>
        /// Read once in the constructor. It supplies TipoFecha, the emitted-invoices folder used
        /// for the errors-folder text, and the fuel-statement switch that
        /// UpdateRelationsAndFoliosWeb checks for maestraMasTipMon.
        /// </summary>
        private CLS_GeneralConfig_Info _GeneralConfig_Info;
        #endregion

        private readonly LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.DefaultBooks.CLS_CompaniaBAL objCompaniaBAL;
        private readonly LORVAVEX.MINETRA.CoreFoundation.eBook.EntityObjects.DefaultBooks.CLS_CompaniaInfo objCompaniaInfo;


        private bool _TipodeNomina;
        private bool _DeducNomina;
        private bool _NominaEspecial;
        private bool _BonosNomina;
        private bool _EstadoDeCuentaCombustible;
        private bool _EdoCtaCombustibleWithoutPrice;
        private LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.CLS_BookDataset _AditionalData;
        private LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.CLS_BookDataset _CFDIData;
        private LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.CLS_BookDataset _ConceptoImpRetenidosData;
        private LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.CLS_BookDataset _ConceptoImpTrasladadosData;
        private LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.CLS_BookDataset _RetencionesImpuestos;
        private LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.CLS_BookDataset _TrasladosImpuestos;

        private int mintTotalXMlsProcess;
        private string _ProcessMsg;
        private string _ProcessMsgByXML;
        /// <summary>
        /// Progress and error log shared with CLS_LoaderDataSet. ImportCFDIS hands it to the loader
        /// before each chunk, StartImport sets its Title and Total, and saveSAT changes its Title
        /// while saving.
        /// </summary>
        private CLS_ImportMessage _Message = new CLS_ImportMessage();
        private CLS_UtilImport cls_util;

        private List<string> _lstEmitidos = new List<string>();
        private List<string> _lstRecibidos = new List<string>();
        private List<string> _lstCancelados = new List<string>();
        private List<string> _lstErrores = new List<string>();

        private double d_gCH_Ti_Cambio_tmp;
        private double d_gCB_Ti_Cambio_tmp;
        private double d_gNeto_Rec_tmp;

        private CLS_FieldsImport_BAL _FieldsImport_BAL;
        /// <summary>
        /// Maps loader tables (BookOrigen) to destination books and internal tables, with column
        /// mappings in Detalle. Tables are renumbered in the order of this list, so a parent table
        /// must come before any table whose keys point to it. Otherwise the parent offset is still
        /// 0 when the child is shifted.
        /// </summary>
        private List<CLS_FieldsImport_Info> _FieldsImportInfo;
        /// <summary>
        /// Resolves each destination book to its id for the _ETbBookID column that
        /// CompleteColumnsAndTablesNameInternal adds.
        /// </summary>
        private CLS_Book _BookBAL;

        #region importar webservice
        private string strMessageError = string.Empty;
        private string strMessageWarning = string.Empty;
        private bool _IsCFDinUSD = GLOBAL.CONFIG.LicenseSerial.Contains(Strings.Core.Global.LicenseSerialKey);
        /// <summary>
        /// A failure message that contains this text is not written back to the process record by
        /// ImportWeb's finally block.
        /// </summary>
        private string errorTimeOut = Strings.Errors.TimeOut;

        /// <summary>
        /// Largest number of files per chunk in StartImport(solicitud, pathXmls). That method
        /// lowers it to the size of the last chunk, and because it is a field the lower value stays
        /// for later calls on this instance.
        /// </summary>
        int intMaxByChunk = 1000;

        #endregion

        /// <summary>
        /// Holds the UUIDs the loader reported as already stored for the current chunk. ImportCFDIS
        /// replaces it before every saveSAT, and saveSAT deletes those UUIDs first when Overwrite
        /// is set.
        /// </summary>
        private DataTable _dtExistentesPreview = new DataTable();

        /// <summary>
        /// Indica si los estados de cuenta de combustible no deben insertarse.
        /// </summary>
        public bool IsNullEstadoDeCuentaCombustible { get; set; }
        /// <summary>
        /// Ruta de los xml
        /// </summary>
        public string PathXMLs
        {
            get { return _PathXMLs; }
            set { _PathXMLs = value; }
        }

        DataTable _dtImported;
        public DataTable dtImported { get { return _dtImported; } set { _dtImported = value; } }
        private int _ProgressImport;
        public int ProgressImport { get { return _ProgressImport; } set { _ProgressImport = value; } }
        public string MssgByXML { get { return _ProcessMsgByXML; } set { _ProcessMsgByXML = value; } }
        public string MssgGeneral { get { return _ProcessMsg; } set { _ProcessMsg = value; } }

        public CLS_SolicitudInfo WSSolicitudInfo { get; set; }
        #endregion

        #region Constructores y Destructores

        /// <summary>
        /// An empty or whitespace connection string falls back to
        /// GLOBAL.CONFIG.SystemConnectionString. The general configuration, the field mappings for
        /// Modules.Accounting and the company info (whose Rfc goes into the loader settings) are
        /// loaded here. Later changes to them are not seen by this instance, except that ImportWeb
        /// reads the general configuration again.
        /// </summary>
        public CLS_ImportarCFDISATv2(string ConnectionString = "")
        {

            _ConnectionString = string.IsNullOrWhiteSpace(ConnectionString) ? GLOBAL.CONFIG.SystemConnectionString : ConnectionString;
            _MaestraDAL = new CLS_MAESTRA() { ConnectionString = _ConnectionString };
            _gMaestraSAT_DAL = new CLS_gMaestraSAT_DAL() { ConnectionString = _ConnectionString };
            _GeneralConfig_BAL = new CLS_GeneralConfig_BAL() { ConnectionString = _ConnectionString };
            _GeneralConfig_Info = _GeneralConfig_BAL.GetGeneralConfigInfo();

            _FieldsImport_BAL = new CLS_FieldsImport_BAL() { ConnectionString = _ConnectionString };
            _FieldsImportInfo = _FieldsImport_BAL.GetFieldsByProduct(Modules.Accounting);

            _BookBAL = new LORVAVEX.MINETRA.CoreFoundation.eBOOK.BusinessLayer.CLS_Book() { ConnectionString = _ConnectionString };

            objCompaniaBAL = new LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.DefaultBooks.CLS_CompaniaBAL();
            objCompaniaInfo = objCompaniaBAL.GetCompaniaInfo();
        }

        #endregion


        #region Importación por WebService

        /// <summary>
        /// Propiedad para escribir la bitácora de errores
        /// </summary>
        public CLS_ImportMessage Message
        {
            get { return _Message; }
            set { _Message = value; }
        }

        /// <summary>
        /// Indica si se genera el resumen de la importación
        /// </summary>
        public bool ActiveResume { get; set; } = false;

        /// <summary>
        /// DataTable con el resumen de la importación del webservice
        /// </summary>
        private DataTable ResumeImportWS { get; set; }


        /// <summary>
        /// Uses the WSSolicitudInfo and PathXMLs properties, which must be set before the call. If
        /// either is missing, the error comes back as returned text rather than as an exception.
        /// </summary>
        public string StartImport()
        {
            return StartImport(WSSolicitudInfo, PathXMLs);
        }

        /// <summary>
        /// Importa los CFDIS descargados por el solicitante
        /// </summary>
        /// <param name="SesionId">Identificador de la descarga</param>
        /// <param name="tipo">0 = emitidas, cualquier otro valor = recibidas</param>
        public void ImportWeb(int SesionId, int tipo)
        {
            CLS_GeneralConfig_Info objInfoConfigGeneral;
            DataRow drProceso;

            // Any tipo other than 0 selects received CFDIs. The numeric value of enurType is also
            // passed to the DAL calls below.
            CLS_SATProcess.CFDIType enurType = tipo == 0 ? CLS_SATProcess.CFDIType.Issued : CLS_SATProcess.CFDIType.Received;
            string strFailures = string.Empty;
            CLS_SATProcess_DAL cls_saTProcess = new CLS_SATProcess_DAL() { ConnectionString = _ConnectionString };
            try
            {
                CLS_gMaestraSAT_BAL cls_gmaestra = new CLS_gMaestraSAT_BAL();

                CLS_gMaestraSAT_DAL cldal = new CLS_gMaestraSAT_DAL() { ConnectionString = _ConnectionString };

                // Reads the configuration again instead of using _GeneralConfig_Info, so folder
                // and TipoFecha changes made after construction apply to this session.
                objInfoConfigGeneral = _GeneralConfig_BAL.GetGeneralConfigInfo();
                // A configured folder equal to the default literal is placed under the current
                // working directory; any other value is used as given. In both cases the session
                // id becomes a subfolder: folder D:\CFDI with SesionId 42 gives D:\CFDI\42\.
                string pathFacEmitidas = objInfoConfigGeneral.FolderFacturasEmitidas == "\\Comprobantes Fiscales Emitidas Descargados"
                    ? System.Environment.CurrentDirectory + "\\" + objInfoConfigGeneral.FolderFacturasEmitidas + "\\" + SesionId + "\\"
                    : objInfoConfigGeneral.FolderFacturasEmitidas + "\\" + SesionId + "\\";

                string pathFacRecibidas = objInfoConfigGeneral.FolderFacturasRecibidas == "\\Comprobantes Fiscales Recibidas Descargados"
                    ? System.Environment.CurrentDirectory + "\\" + objInfoConfigGeneral.FolderFacturasRecibidas + "\\" + SesionId + "\\"
                    : objInfoConfigGeneral.FolderFacturasRecibidas + "\\" + SesionId + "\\";

                string pathRetEmitidas = objInfoConfigGeneral.FolderRetencionesEmitidas == "\\Comprobantes Fiscales Emitidas Descargados" ?
                    System.Environment.CurrentDirectory + "\\" + objInfoConfigGeneral.FolderRetencionesEmitidas + "\\" + SesionId + "\\" : objInfoConfigGeneral.FolderRetencionesEmitidas + "\\" + SesionId;

                string pathRetRecibidas = objInfoConfigGeneral.FolderRetencionesRecibidas == "\\Comprobantes Fiscales Recibidas Descargados"
                    ? System.Environment.CurrentDirectory + "\\" + objInfoConfigGeneral.FolderRetencionesRecibidas + "\\" + SesionId + "\\"
                    : objInfoConfigGeneral.FolderRetencionesRecibidas + "\\" + SesionId + "\\";

                var directory = new DirectoryInfo(pathFacEmitidas);
                var directoryRecibido = new DirectoryInfo(pathFacRecibidas);
                // Only the folder that matches enurType is used to build the file paths handed to
                // StartImport.
                var directorio = enurType == CLS_SATProcess.CFDIType.Issued ? directory : directoryRecibido;

                // Rows[0] throws if the session has no status row. The catch below then records
                // that error for the session.
                drProceso = cls_saTProcess.CargarStatusProcesos(SesionId).Rows[0];

                bool boolisCompleteCan = Convert.ToBoolean(drProceso["CompleteCancel"]);
                bool boolIsCompleteDown = Convert.ToBoolean(drProceso["CompleteDownload"]);
                bool boolKeepFiles = Convert.ToBoolean(drProceso["KeepFiles"]);

                CLS_SolicitudInfo objInfo = new CLS_SolicitudInfo()
                {
                    IdSolicitud = SesionId.ToString(),
                    ImportClients = Convert.ToBoolean(drProceso["ImportClients"]),
                    ImportProducts = Convert.ToBoolean(drProceso["ImportProducts"]),
                    ImportSuppliers = Convert.ToBoolean(drProceso["ImportSuppliers"]),
                    ImportSuplierProduct = Convert.ToBoolean(drProceso["ImportSupplierProduct"]),
                    ImportEmployes = Convert.ToBoolean(drProceso["ImportEmployes"]),
                    ImportEmployesProduct = Convert.ToBoolean(drProceso["ImportEmployeProduct"]),
                    KeepFiles = Convert.ToBoolean(drProceso["KeepFiles"])
                };

                string uuids = string.Empty;
                List<string[]> cacneled = new List<string[]>();

                // Starting at 1 makes the loop condition true on the first test, whatever the two
                // completion flags say.
                int intTotalXMLs = 1;
                List<String> list = new List<String>();
                // Continues while the download is incomplete, cancellation is incomplete, or the
                // last pass found rows. For example, with both flags true and a pass returning 300
                // rows, the loop runs again. If the next pass returns 0 rows, it sleeps 10 seconds
                // and then exits. The flags are re-read at the end of each pass.
                while (!boolIsCompleteDown || (!boolisCompleteCan || intTotalXMLs > 0))
                {
                    uuids = string.Empty;
                    list = new List<string>();
                    cacneled = new List<string[]>();

                    // Asks for the next batch of downloaded CFDIs of this type, with 300 as the
                    // batch size. A null table is treated like an empty one.
                    DataTable dt = cls_saTProcess.GetDownloadedCFDIs(SesionId, (int)enurType, 300);

                    intTotalXMLs = dt?.Rows.Count > 0 ? dt.Rows.Count : 0;
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // uuids grows into a comma-separated list of quoted, escaped values,
                            // such as 'A','B', for SetCFDIStatusByUUIDs. The file path instead
                            // uses the raw UUID under the chosen folder.
                            string strUUID = Funciones.sqlEscape(row["UUID"].ToString());
                            uuids += uuids.Length > 0 ? ",'" + strUUID + "'" : "'" + strUUID + "'";
                            list.Add(string.Format("{0}\\{1}", directorio.FullName, row["UUID"].ToString()));

                            // Canceled rows keep their UUID and cancel error, with an empty string
                            // when the error is null, for UpdatagMaestraCancelado after the
                            // import.
                            if ((bool)row["IsCanceled"])
                            {
                                cacneled.Add(new string[] { row["UUID"].ToString(), row["ErrorCancel"] == DBNull.Value ? string.Empty : row["ErrorCancel"].ToString() });
                            }
                        }
                    }

                    if (list.Count > 0)
                    {
                        // Imports the whole batch as a single chunk. A non-empty result is thrown,
                        // which ends the loop through the catch: the batch's status is not
                        // updated, and the message goes to the process record instead.
                        var message = StartImport(objInfo, list);
                        if (!string.IsNullOrWhiteSpace(message))
                        {
                            throw new Exception(message);
                        }
                        if (uuids.Length > 0)
                        {
                            // Marks this batch's UUIDs as imported, which takes them out of the
                            // next GetDownloadedCFDIs result if that query filters on this status.
                            cls_saTProcess.SetCFDIStatusByUUIDs(SesionId, uuids, true, string.Empty);
                        }
                        else
                        {
                            cls_saTProcess.SetCFDIStatusByUUIDs(SesionId, uuids, false, message);
                        }
                    }
                    if (cacneled.Count > 0)
                    {
                        // Cancellations are written with the configured date type (TipoFecha) of
                        // the configuration read at the start of this call.
                        cls_saTProcess.UpdatagMaestraCancelado(SesionId, cacneled, objInfoConfigGeneral.TipoFecha);
                    }
                    if (enurType == CLS_SATProcess.CFDIType.Received)
                    {
                        // For received CFDIs, the session's canceled vouchers are fetched and
                        // saved on every pass, including passes that imported nothing.
                        cldal.Save4(cldal.GetComprobanteCancelado(SesionId));
                    }

                    // Completion flags may be set elsewhere while this loop runs. Refreshing them
                    // here lets the next loop test see them.
                    DataTable dtrow = cls_saTProcess.CargarStatusProcesos(SesionId);
                    boolisCompleteCan = Convert.ToBoolean(dtrow.Rows[0]["CompleteCancel"]);
                    boolIsCompleteDown = Convert.ToBoolean(dtrow.Rows[0]["CompleteDownload"]);
                    if (intTotalXMLs == 0) // Espera si termino todo para la siguiente iteración.
                    {
                        // With nothing imported in this pass, the loop waits 10 seconds before its
                        // next status check, so an idle session is polled every 10 seconds.
                        System.Threading.Thread.Sleep(10000);
                    }
                }
                return;

            }
            catch (Exception ex)
            {
                // The formatted error is escaped with sqlEscape before it reaches
                // UpdateImportSATProcess and AddMssgToProcess in the finally block.
                strFailures = Funciones.sqlEscape(string.Format(Strings.Errors.errorInImportByWebService, ex.Message));
                return;
            }
            finally
            {
                // Runs after success and after failure. Unless the failure text contains the
                // timeout message, the import status is updated with strFailures (empty on
                // success), and a non-empty failure is also added to the process messages. On a
                // timeout nothing is written.
                if (!strFailures.Contains(errorTimeOut))
                {
                    cls_saTProcess.UpdateImportSATProcess(SesionId, (int)enurType, strFailures);
                    if (!string.IsNullOrEmpty(strFailures))
                    {
                        CLS_SATProcess_DAL.AddMssgToProcess(SesionId, strFailures);
                    }
                }
            }
        }

        /// <summary>
        /// Passes every file as one chunk, whatever intMaxByChunk is. Errors from any chunk come
        /// back in the returned text.
        /// </summary>
        public string StartImport(CLS_SolicitudInfo solicitud, List<string> files)
        {
            List<List<string>> files2 = new List<List<string>>();
            files2.Add(files);
            return ImportCFDIS(solicitud, files2);
        }

        public string StartImport(CLS_SolicitudInfo solicitud, string pathXmls)
        {
            try
            {
                // Missing parameters throw into the local catch and come back as the
                // process-aborted message followed by the exception text.
                if (solicitud == null || string.IsNullOrWhiteSpace(pathXmls))
                {
                    throw new Exception(Strings.Errors.paramsMissing);
                }

                DirectoryInfo directoryInfo = new DirectoryInfo(pathXmls);

                int x = 0, y = 0, total = 0;
                // Only *.xml files directly in the folder are taken. An empty folder gives no
                // chunks, but ImportCFDIS still runs the additional-books step.
                FileInfo[] files = directoryInfo.GetFiles("*.xml");
                total = files.Length;



                List<List<string>> listFiles = new List<List<string>>();
                List<string> chunkFiles = new List<string>();
                Message.Title = Localization.ImportacionEnCurso;
                Message.Total = total;
                int residue = 0;
                foreach (var file in files)
                {
                    // A chunk is closed when it is full. With 2,500 files and a limit of 1,000:
                    // after 1,000 files the residue is 1,500; after 2,000 it is 500, so the limit
                    // drops to 500. The last chunk is added when y reaches total, giving chunks of
                    // 1,000, 1,000 and 500.
                    if (x == intMaxByChunk)
                    {
                        listFiles.Add(chunkFiles);
                        chunkFiles = new List<string>();
                        x = 0; residue = total - y;
                        if (residue < intMaxByChunk)
                        {
                            intMaxByChunk = residue;
                        }

                    }
                    chunkFiles.Add(file.FullName.Trim());
                    x++;
                    y++;

                    // The last, possibly partial, chunk is added only here, right after its final
                    // file.
                    if (total == y)
                    {
                        listFiles.Add(chunkFiles);
                    }
                }

                return ImportCFDIS(solicitud, listFiles);
            }
            catch (Exception ex)
            {
                return Strings.Errors.processAbortedDueToError + ex.Message;
            }
        }

        /// <summary>
        /// Inicia el proceso de importación de los CFDIS.
        /// </summary>
        /// <param name="files">Listado de archivos a importar</param>
        /// <param name="solicitud">Parámetros de bandera para la importación</param>
        /// <returns>Mensaje de error</returns>
        private string ImportCFDIS(CLS_SolicitudInfo solicitud, List<List<string>> files)
        {
            // Runs before the chunk loop so the resume merge below has a table to merge into. When
            // ActiveResume is on, every call starts with an empty resume.
            AssignResumeTable();

            string msgerror = string.Empty;
            
            var objDataSet = new CLS_LoaderDataSet();

            // Settings shared by all chunks of this call. The flags come from the request, while
            // TipoFecha and the errors-folder text come from the configuration loaded in the
            // constructor.
            objDataSet.SetConfigImport(new CLS_LoaderSettings()
            {
                ImportType = CLS_LoaderDataSet.ImportType.WebService,
                Overwrite = solicitud.Overwrite,
                IdSolicitud = solicitud.IdSolicitud,
                Clients = solicitud.ImportClients,
                Suppliers = solicitud.ImportSuppliers,
                Employees = solicitud.ImportEmployes,
                Products = solicitud.ImportProducts,
                ProductSuppliers = solicitud.ImportSuplierProduct,
                ProductEmployees = solicitud.ImportEmployesProduct,
                SolicitudId = solicitud.Id,
                KeepFiles = solicitud.KeepFiles,
                TipoFecha = _GeneralConfig_Info.TipoFecha,
                FolderErrorsDefault = string.Format(Strings.Errors.FolderFacturasEmitidasCaption, _GeneralConfig_Info.FolderFacturasEmitidas),
                RFCCompany = objCompaniaInfo.Rfc
            });

            // Loader queries are configured once, before any chunk is loaded, from the connection
            // string and the two catalog names.
            objDataSet.SetLoaderQuery(_ConnectionString, Strings.Core.Global.Catalogs.impFormatoMaestra, Strings.Core.Global.Catalogs.impClaseConceptosFormatoMaestra);

            DataSet dsAll;
            int i = 0;
            // Each chunk is loaded and saved in its own transaction. A failing chunk is rolled
            // back by saveSAT, its message is appended to msgerror and written to the console, and
            // the loop moves on. Chunks saved earlier stay committed.
            foreach (var item in files)
            {
                try
                {
                    objDataSet.Message = Message;
                    // Message and the request settings are handed to the loader again for every
                    // chunk, before Load reads the files.
                    objDataSet.SetConfig(solicitud);
                    if (i > 0)
                    {
                        objDataSet.Counter = files[i - 1].Count;
                    }
                    dsAll = objDataSet.Load(item);
                    _dtExistentesPreview = new DataTable();
                    // The loader's list of already-stored UUIDs is copied for saveSAT. A null list
                    // leaves an empty table, so no deletion happens for that chunk.
                    if (objDataSet.dtUUIDsExistentes != null)
                    {
                        _dtExistentesPreview = objDataSet.dtUUIDsExistentes;
                    }
                    // Book id and registration date columns are added before saving, so every
                    // table carries them when it is bulk-copied.
                    CompleteColumnsAndTablesNameInternal(dsAll);
                    saveSAT(dsAll, solicitud.Overwrite, _ConnectionString);
                  
                    if (ActiveResume)
                    {
                        // Only with ActiveResume on: the chunk's header table is merged into the
                        // resume table, so rows accumulate over all chunks of the call.
                        GetResumenImport().Merge(dsAll.Tables[Strings.Core.Global.Catalogs.bookCfdiMaestra]);    
                    }
                    
                }
                catch (Exception ex)
                {
                    msgerror += ex.Message;
                    Console.WriteLine(ex.Message);
                }
            }

            // Additional tables collected by the loader across all chunks are imported once, after
            // the loop. Their errors are appended after the chunk errors.
            msgerror += ImportBooksAdicionales(objDataSet.GetDsAditionals(), _ConnectionString);

            return msgerror;
        }

        /// <summary>
        /// Renumbers the loaded tables in place, on saveSAT's connection and transaction, before
        /// any row is written. For example, a folio of 501 gives an offset of 500: rows with local
        /// ids 1, 2 and 3 in column 2 become 501, 502 and 503, and a detail row whose idMaestra is
        /// 2 now points to 502.
        /// </summary>
        private void UpdateRelationsAndFoliosWeb(DataSet dataSet, ref SqlConnection cnn, ref SqlTransaction transaction)
        {
            // Without field mappings there is nothing to renumber against. The exception rolls
            // back the chunk in saveSAT.
            if (_FieldsImportInfo == null)
            {
                throw new Exception(Strings.Errors.incompleteImportConfigurarion);
            }

            // Offsets start at 0. A child table handled while its parent is absent, empty or not
            // yet processed keeps its local foreign key values.
            int idEMaestra = 0, idDMaestra = 0, idNotasDeVentas = 0, idNotasDeVentasDetalle = 0, idPagosCfdiMaestra = 0, idDetallePagoCfdiMaestra = 0,
                idContainerPartidasAduatera = 0, idCartaPorteEmpaqueTransporte = 0, idCartaPorteDestinatario = 0, idMaestraMazAyuVeh = 0, idMaestraMasBombGas = 0, idMaestraMasCentCostos = 0, idMaestraIncIngEsp = 0,
                idMaestraMasOperTim = 0, idMaestraMasRegTurDia = 0, idMaestraMasTipArtServ = 0, idMaestraMasTipCom = 0, idMaestraMasTipMon = 0, idMaestraMasTipRegFis = 0, idMaestraMasUnidad = 0,
                idMaestraMasUnidadDetalle = 0;
            int idCfdiMaestraRelacionados, idCfdiMaestraBalanza;
            DataTable dataTable;
            foreach (var field in _FieldsImportInfo)
            {
                // Tables are visited in _FieldsImportInfo order, and absent or empty tables are
                // skipped. A non-numeric local value makes Convert throw, which aborts the whole
                // chunk.
                dataTable = dataSet.Tables[field.BookOrigen];
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    switch (field.BookOrigen)
                    {
                        #region Facturas
                        case "cfdiMaestra":
                            // The folio minus one is the offset. Adding it to column 2, which
                            // holds the loader's local number, turns the first local 1 into the
                            // folio itself.
                            idEMaestra = _gMaestraSAT_DAL.GetFolioOnly(field.BookDestino, ref cnn, ref transaction);
                            idEMaestra--;
                            foreach (DataRow dr in dataSet.Tables["cfdiMaestra"].Rows)
                            {
                                dr[2] = idEMaestra + Convert.ToInt32(dr[2].ToString());
                            }
                            break;
                        case "cfdiMaestraDetalle":
                            idDMaestra = _gMaestraSAT_DAL.GetFolioOnly(field.BookDestino, ref cnn, ref transaction);
                            idDMaestra--;
                            foreach (DataRow dr in dataSet.Tables["cfdiMaestraDetalle"].Rows)
                            {
                                dr[2] = idDMaestra + Convert.ToInt32(dr[2].ToString());
                                // Detail rows point to their header through idMaestra, so the
                                // header offset must already be set from cfdiMaestra.
                                dr["idMaestra"] = idEMaestra + Convert.ToInt32(dr["idMaestra"].ToString());
                            }
                            break;
                        case "cfdiMaestraCuentaPredial":
                            // No folio of its own is used for the rows: they are shifted by the
                            // detail offset, so cfdiMaestraDetalle must be processed before this
                            // table.
                            _gMaestraSAT_DAL.GetNextId(new CLS_MAESTRA().GetDetailTableName(field.BookDestino), ref cnn, ref transaction);
                            foreach (DataRow dr in dataSet.Tables["cfdiMaestraCuentaPredial"].Rows)
                            {
                                dr[2] = idDMaestra + Convert.ToInt32(dr[2].ToString());
                            }
                            break;
                        case "cfdiMaestraNotasDeVentas":
                            idNotasDeVentas = _gMaestraSAT_DAL.GetFolioOnly(field.BookDestino, ref cnn, ref transaction);
                            idNotasDeVentas--;
                            foreach (DataRow dr in dataSet.Tables["cfdiMaestraNotasDeVentas"].Rows)
                            {
                                dr[2] = idNotasDeVentas + Convert.ToInt32(dr[2].ToString());
                            }
                            break;
                        case "cfdiNotasDeVentasDetalle":
                            idNotasDeVentasDetalle = _gMaestraSAT_DAL.GetFolioOnly(field.BookDestino, ref cnn, ref transaction);
                            idNotasDeVentasDetalle--;
                            foreach (DataRow dr in dataSet.Tables["cfdiNotasDeVentasDetalle"].Rows)
                            {
                                dr[2] = idNotasDeVentasDetalle + Convert.ToInt32(dr[2].ToString());
                                // Sales-note detail rows are tied to the invoice header through
                                // _CfdiMaestraId, shifted by the header offset.
                                dr["_CfdiMaestraId"] = idEMaestra + Convert.ToInt32(dr["_CfdiMaestraId"].ToString());
                            }
                            break;
                        case "PagosCfdiMaestra":
                            idPagosCfdiMaestra = _gMaestraSAT_DAL.GetFolioOnly(field.BookDestino, ref cnn, ref transaction);
                            idPagosCfdiMaestra--;
                            foreach (DataRow dr in dataSet.Tables["PagosCfdiMaestra"].Rows)
                            {
                                dr[2] = idPagosCfdiMaestra + Convert.ToInt32(dr[2].ToString());
                                // Payment rows are tied to the invoice header through
                                // _CfdiMaestraId, shifted by the header offset.
                                dr["_CfdiMaestraId"] = idEMaestra + Convert.ToInt32(dr["_CfdiMaestraId"].ToString());
                            }
                            break;
                        case "detallePagoCfdiMaestra":
                            idDetallePagoCfdiMaestra = _gMaestraSAT_DAL.GetFolioOnly(field.BookDestino, ref cnn, ref transaction);
                            idDetallePagoCfdiMaestra--;
                            foreach (DataRow dr in dataSet.Tables["detallePagoCfdiMaestra"].Rows)
                            {
                                dr[2] = idDetallePagoCfdiMaestra + Convert.ToInt32(dr[2].ToString());
                                // Payment detail rows point to the invoice header through
                                // _IdEncabezado, not to the payment rows above.
                                dr["_IdEncabezado"] = idEMaestra + Convert.ToInt32(dr["_IdEncabezado"].ToString());
                            }
                            break;
                        case "containerPartidasAduatera":
                            idContainerPartidasAduatera = _gMaestraSAT_DAL.GetFolioOnly(field.BookDestino, ref cnn, ref transaction);
                            idContainerPartidasAduatera--;
                            foreach (DataRow dr in dataSet.Tables["containerPartidasAduatera"].Rows)
                            {
                                dr[2] = idContainerPartidasAduatera + Convert.ToInt32(dr[2].ToString());
                                // These rows take the detallePagoCfdiMaestra offset for
                                // _IdEncabezado, as cartaPorteEmpaqueTransporte does below.
                                dr["_IdEncabezado"] = idDetallePagoCfdiMaestra + Convert.ToInt32(dr["_IdEncabezado"].ToString());
                            }
                            break;
                        case "cartaPorteEmpaqueTransporte":
                            idCartaPorteEmpaqueTransporte = _gMaestraSAT_DAL.GetFolioOnly(field.BookDestino, ref cnn, ref transaction);
                            idCartaPorteEmpaqueTransporte--;
                            foreach (DataRow dr in dataSet.Tables["cartaPorteEmpaqueTransporte"].Rows)
                            {
                                dr[2] = idCartaPorteEmpaqueTransporte + Convert.ToInt32(dr[2].ToString());
                                dr["_IdEncabezado"] = idDetallePagoCfdiMaestra + Convert.ToInt32(dr["_IdEncabezado"].ToString());
                            }
                            break;
                        case "cartaPorteDestinatario":
                            idCartaPorteDestinatario = _gMaestraSAT_DAL.GetFolioOnly(field.BookDestino, ref cnn, ref transaction);
                            idCartaPorteDestinatario--;
                            foreach (DataRow dr in dataSet.Tables["cartaPorteDestinatario"].Rows)
                            {
                                dr[2] = idCartaPorteDestinatario + Convert.ToInt32(dr[2].ToString());
                                // Uses the cartaPorteEmpaqueTransporte offset when that table was
                                // renumbered first, and falls back to the detallePagoCfdiMaestra one
                                // when it was not.
                                dr["_IdEncabezado"] = (idCartaPorteEmpaqueTransporte > 0 ? idCartaPorteEmpaqueTransporte : idDetallePagoCfdiMaestra) + Convert.ToInt32(dr["_IdEncabezado"].ToString());
                            }
                            break;
                        #endregion Facturas

                        #region Catalogos Maestras
                        case "maestraMazAyuVeh":
                            idMaestraMazAyuVeh = _gMaestraSAT_DAL.GetFolioOnly(field.BookDestino, ref cnn, ref transaction);
                            idMaestraMazAyuVeh--;
                            foreach (DataRow dr in dataSet.Tables["maestraMazAyuVeh"].Rows)
                            {
                                dr[2] = idMaestraMazAyuVeh + Convert.ToInt32(dr[2].ToString());
                                // Takes its parent offset the same way as cartaPorteDestinatario,
                                // depending on whether cartaPorteEmpaqueTransporte was renumbered.
                                dr["_IdEncabezado"] = (idCartaPorteEmpaqueTransporte > 0 ? idCartaPorteEmpaqueTransporte : idDetallePagoCfdiMaestra) + Convert.ToInt32(dr["_IdEncabezado"].ToString());
                            }
                            break;
                        case "maestraMasBombGas":
                            idMaestraMasBombGas = _gMaestraSAT_DAL.GetFolioOnly(field.BookDestino, ref cnn, ref transaction);
                            idMaestraMasBombGas--;
                            foreach (DataRow dr in dataSet.Tables["maestraMasBombGas"].Rows)
                            {
                                dr[2] = idMaestraMasBombGas + Convert.ToInt32(dr[2].ToString());
                                // Shifted by the invoice header offset, so cfdiMaestra must come
                                // first.
                                dr["_IdEncabezado"] = idEMaestra + Convert.ToInt32(dr["_IdEncabezado"].ToString());
                            }
                            break;
                        case "maestraMasCentCostos":
                            idMaestraMasCentCostos = _gMaestraSAT_DAL.GetFolioOnly(field.BookDestino, ref cnn, ref transaction);
                            idMaestraMasCentCostos--;
                            foreach (DataRow dr in dataSet.Tables["maestraMasCentCostos"].Rows)
                            {
                                dr[2] = idMaestraMasCentCostos + Convert.ToInt32(dr[2].ToString());
                                // Points to both the detail row and the header, so both offsets
                                // must be set before this table is reached.
                                dr["_IdDetalle"] = idDMaestra + Convert.ToInt32(dr["_IdDetalle"].ToString());
                                dr["_IdMaestra"] = idEMaestra + Convert.ToInt32(dr["_IdMaestra"].ToString());
                            }
                            break;
                        case "maestraIncIngEsp":
                            idMaestraIncIngEsp = _gMaestraSAT_DAL.GetFolioOnly(field.BookDestino, ref cnn, ref transaction);
                            idMaestraIncIngEsp--;
                            foreach (DataRow dr in dataSet.Tables["maestraIncIngEsp"].Rows)
                            {
                                // A null local number counts as 0, so that row receives the offset
                                // itself, which is one less than the folio.
                                dr[2] = idMaestraIncIngEsp + (dr[2] != DBNull.Value ? Convert.ToInt32(dr[2].ToString()) : 0);
                            }
                            break;
                        case "maestraMasOperTim":
                            idMaestraMasOperTim = _gMaestraSAT_DAL.GetFolioOnly(field.BookDestino, ref cnn, ref transaction);
                            idMaestraMasOperTim--;
                            foreach (DataRow dr in dataSet.Tables["maestraMasOperTim"].Rows)
                            {
                                dr[2] = idMaestraMasOperTim + Convert.ToInt32(dr[2].ToString());
                                dr["_IdEncabezado"] = idEMaestra + Convert.ToInt32(dr["_IdEncabezado"].ToString());
                            }
                            break;
                        case "maestraMasRegTurDia":
                            idMaestraMasRegTurDia = _gMaestraSAT_DAL.GetFolioOnly(field.BookDestino, ref cnn, ref transaction);
                            idMaestraMasRegTurDia--;
                            foreach (DataRow dr in dataSet.Tables["maestraMasRegTurDia"].Rows)
                            {
                                dr[2] = idMaestraMasRegTurDia + Convert.ToInt32(dr[2].ToString());
                                // Forms a chain: maestraMasRegTurDia points to maestraMasOperTim,
                                // and maestraMasTipArtServ points to maestraMasRegTurDia, each
                                // through its parent's offset.
                                dr["_IdEncabezado"] = idMaestraMasOperTim + Convert.ToInt32(dr["_IdEncabezado"].ToString());
                            }
                            break;
                        case "maestraMasTipArtServ":
                            idMaestraMasTipArtServ = _gMaestraSAT_DAL.GetFolioOnly(field.BookDestino, ref cnn, ref transaction);
                            idMaestraMasTipArtServ--;
                            foreach (DataRow dr in dataSet.Tables["maestraMasTipArtServ"].Rows)
                            {
                                dr[2] = idMaestraMasTipArtServ + Convert.ToInt32(dr[2].ToString());
                                dr["_IdEncabezado"] = idMaestraMasRegTurDia + Convert.ToInt32(dr["_IdEncabezado"].ToString());
                            }
                            break;
                        case "maestraMasTipCom":
                            idMaestraMasTipCom = _gMaestraSAT_DAL.GetFolioOnly(field.BookDestino, ref cnn, ref transaction);
                            idMaestraMasTipCom--;
                            foreach (DataRow dr in dataSet.Tables["maestraMasTipCom"].Rows)
                            {
                                // Rows get only their own id shifted; nothing here links them to
                                // another table.
                                dr[2] = idMaestraMasTipCom + Convert.ToInt32(dr[2].ToString());
                            }
                            break;
                        case "maestraMasTipEstMed":
                            foreach (DataRow dr in dataSet.Tables["maestraMasTipEstMed"].Rows)
                            {
                                // Has no folio of its own: column 2 is built from _IdConsecutivo
                                // plus the maestraMasTipCom offset, which is 0 if that table was
                                // not renumbered.
                                dr[2] = idMaestraMasTipCom + Convert.ToInt32(dr["_IdConsecutivo"].ToString());
                            }
                            break;
                        case "maestraMasTipMon":
                            // When the fuel-statement option is off, or
                            // IsNullEstadoDeCuentaCombustible is set, no folio is read and the
                            // rows keep their local numbers.
                            if (!_GeneralConfig_Info.EstadoDeCuentaCombustible || IsNullEstadoDeCuentaCombustible)
                            {
                                break;
                            }
                            idMaestraMasTipMon = _gMaestraSAT_DAL.GetFolioOnly(field.BookDestino, ref cnn, ref transaction);
                            idMaestraMasTipMon--;
                            foreach (DataRow dr in dataSet.Tables["maestraMasTipMon"].Rows)
                            {
                                dr[2] = idMaestraMasTipMon + Convert.ToInt32(dr[2].ToString());
                            }
                            break;
                        case "maestraMasTipRegFis":
                            idMaestraMasTipRegFis = _gMaestraSAT_DAL.GetFolioOnly(field.BookDestino, ref cnn, ref transaction);
                            idMaestraMasTipRegFis--;
                            foreach (DataRow dr in dataSet.Tables["maestraMasTipRegFis"].Rows)
                            {
                                dr[2] = idMaestraMasTipRegFis + Convert.ToInt32(dr[2].ToString());
                                // Fiscal-regime rows are tied to the invoice header through
                                // _IdCfdi.
                                dr["_IdCfdi"] = idEMaestra + Convert.ToInt32(dr["_IdCfdi"].ToString());
                            }
                            break;
                        case "maestraMasUnidad":
                            idMaestraMasUnidad = _gMaestraSAT_DAL.GetFolioOnly(field.BookDestino, ref cnn, ref transaction);
                            idMaestraMasUnidad--;
                            foreach (DataRow dr in dataSet.Tables["maestraMasUnidad"].Rows)
                            {
                                dr[2] = idMaestraMasUnidad + Convert.ToInt32(dr[2].ToString());
                                dr["IdCfdiMaestra"] = idEMaestra + Convert.ToInt32(dr["IdCfdiMaestra"].ToString());
                            }
                            break;
                        #endregion Catalogos Maestras

                        case "maestraMasUnidadDetalle":
                            idMaestraMasUnidadDetalle = _gMaestraSAT_DAL.GetFolioOnly(field.BookDestino, ref cnn, ref transaction);
                            idMaestraMasUnidadDetalle--;
                            foreach (DataRow dr in dataSet.Tables["maestraMasUnidadDetalle"].Rows)
                            {
                                dr[2] = idMaestraMasUnidadDetalle + Convert.ToInt32(dr[2].ToString());
                                // Unit detail rows point to both the unit row and the invoice
                                // header, so both tables must be renumbered first.
                                dr["IdUnidad"] = idMaestraMasUnidad + Convert.ToInt32(dr["IdUnidad"].ToString());
                                dr["IdCfdiMaestra"] = idEMaestra + Convert.ToInt32(dr["IdCfdiMaestra"].ToString());
                            }
                            break;
                        case "cfdiMaestraRelacionados":
                            idCfdiMaestraRelacionados = _gMaestraSAT_DAL.GetFolioOnly(field.BookDestino, ref cnn, ref transaction);
                            idCfdiMaestraRelacionados--;
                            foreach (DataRow dr in dataSet.Tables["cfdiMaestraRelacionados"].Rows)
                            {
                                // This id is converted as Int64. idMaestra is shifted only when it
                                // has a value, so rows without a header link stay blank.
                                dr[2] = idCfdiMaestraRelacionados + Convert.ToInt64(dr[2].ToString());
                                if (!string.IsNullOrWhiteSpace(dr["idMaestra"].ToString()))
                                {
                                    dr["idMaestra"] = idEMaestra + Convert.ToInt32(dr["idMaestra"].ToString());
                                }
                            }
                            break;
                        case "cfdiMaestraBalanza":
                            idCfdiMaestraBalanza = _gMaestraSAT_DAL.GetFolioOnly(field.BookDestino, ref cnn, ref transaction);
                            idCfdiMaestraBalanza--;
                            foreach (DataRow dr in dataSet.Tables["cfdiMaestraBalanza"].Rows)
                            {
                                // Only the row id is shifted; this table keeps no link to another
                                // loaded table.
                                dr[2] = idCfdiMaestraBalanza + Convert.ToInt64(dr[2].ToString());
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Both columns are removed first so that passing the same DataSet again does not fail on a
        /// duplicate column name. Adding a column with a DefaultValue fills existing rows, so every
        /// row gets the destination book's id (null when GetBook finds no book) and one
        /// DateTime.Now taken per table.
        /// </summary>
        private void CompleteColumnsAndTablesNameInternal(DataSet dataSet)
        {
            try
            {
                foreach (var field in _FieldsImportInfo)
                {
                    DataTable dataTable = dataSet.Tables[field.BookOrigen];
                    if (dataTable != null)
                    {
                        if (dataTable.Columns.Contains("_ETbBookID"))
                        {
                            dataTable.Columns.Remove("_ETbBookID");
                        }

                        if (dataTable.Columns.Contains("_EFechaReg"))
                        {
                            dataTable.Columns.Remove("_EFechaReg");
                        }

                        dataTable.Columns.Add(new DataColumn { ColumnName = "_ETbBookID", DataType = typeof(int), DefaultValue = this._BookBAL.GetBook(field.BookDestino)?.Id });
                        dataTable.Columns.Add(new DataColumn { ColumnName = "_EFechaReg", DataType = typeof(DateTime), DefaultValue = DateTime.Now });
                    }
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes one loaded chunk in a single ReadCommitted transaction. The steps are: optional
        /// deletion of existing UUIDs, renumbering, one SqlBulkCopy per configured non-empty table,
        /// and then the header update. Any exception rolls back the whole chunk and is rethrown to
        /// ImportCFDIS. The connection is closed in every case.
        /// </summary>
        private void saveSAT(DataSet dataset, bool _overwrite, string ConnectionString)
        {
            SqlConnection cn =  null;
            // The options in ConnectionStringOptions are appended to the given connection string.
            cn = new SqlConnection(ConnectionString + Strings.Core.Global.SqlQuery.ConnectionStringOptions);
            SqlTransaction tran = null;

            try
            {
                cn.Open();
                tran = cn.BeginTransaction(IsolationLevel.ReadCommitted);


                Message.Title = Localization.imp_Guardandoinformacion;
                string strTablaCuentaPredial = string.Empty;

                #region Filtrar Registros de actualización sin datos complementarios
                // With Overwrite set and at least one existing UUID, those UUIDs are staged in
                // UUIDS_TMP, deleted through ExecDeleteUUIDs, and the staging table is dropped.
                // All of this happens inside the transaction, before new ids are read.
                if (_overwrite && _dtExistentesPreview != null && _dtExistentesPreview.Rows.Count > 0)
                {
                    _gMaestraSAT_BAL.CreateTableUUIDS_TMP(ref tran);
                    SaveUUIDsExistentes(_dtExistentesPreview, cn, tran);
                    _gMaestraSAT_BAL.ExecDeleteUUIDs(ref tran);
                    _gMaestraSAT_BAL.DROPTableUUIDS_TMP(ref tran);
                }
                #endregion

                // Renumbering must come before the bulk copies so the written rows carry database
                // ids, not the loader's local numbers.
                UpdateRelationsAndFoliosWeb(dataset, ref cn, ref tran);

                foreach (DataTable dataTable in dataset.Tables)
                {

                    // The table named by bookCfdiMaestra is never bulk-copied here, though it was
                    // renumbered and may be merged into the resume.
                    if (dataTable.TableName == Strings.Core.Global.Catalogs.bookCfdiMaestra)
                        continue;

                    using (SqlBulkCopy sbc = new SqlBulkCopy(cn, SqlBulkCopyOptions.Default, tran))
                    {
                        if (dataTable.Rows.Count <= 0)
                        {
                            continue;
                        }

                        // Tables with no matching BookOrigen entry are skipped. Column mappings
                        // come from Detalle; without any mapping, SqlBulkCopy matches columns by
                        // position.
                        var fieldInfo = _FieldsImportInfo.Find(field => field.BookOrigen == dataTable.TableName);
                        if (fieldInfo != null)
                        {
                            sbc.DestinationTableName = fieldInfo.BookDestinoInterno;

                            fieldInfo.Detalle?.ForEach(info => sbc.ColumnMappings.Add(info.ColumnOrigen, info.ColumnDestino));

                            // The timeout is in seconds, allowing about 2.8 hours per table copy.
                            sbc.BulkCopyTimeout = 9999;
                            sbc.WriteToServer(dataTable);

                            // For tables whose origin name does not contain Aditional, GetFolio is
                            // called with the number of rows just written, inside the same
                            // transaction.
                            if (!fieldInfo.BookOrigen.Contains("Aditional"))
                            {
                                _gMaestraSAT_DAL.GetFolio(fieldInfo.BookDestino, dataTable.Rows.Count, ref cn, ref tran);
                            }
                            // The internal table name of cfdiMaestraCuentaPredial is kept for the
                            // header update below. If that table was empty or not configured, the
                            // name stays empty.
                            if (fieldInfo.BookOrigen == "cfdiMaestraCuentaPredial")
                            {
                                strTablaCuentaPredial = fieldInfo.BookDestinoInterno;
                            }
                        }
                    }
                }

                #region actualizar el Encabezado

                // UpdateIdDetalle runs only when sales-note rows were loaded, inside the same
                // transaction as the copies.
                if (dataset.Tables["cfdiMaestraNotasDeVentas"] != null && dataset.Tables["cfdiMaestraNotasDeVentas"].Rows.Count > 0)
                {
                    _ImpuestoProductoBAL.UpdateIdDetalle(strTablaCuentaPredial, ref tran);
                }

                #endregion

                // Nothing from this chunk is visible to other connections until this commit.
                tran.Commit();
            }
            catch (Exception ex)
            {
                if (tran != null)
                {
                    tran.Rollback();
                }

                throw ex;
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                    cn.Dispose();
                }             
            }
        }

        /// <summary>
        /// Bulk-copies every configured, non-empty table of the dataset on the caller's connection
        /// and transaction, and never commits. Unlike saveSAT, it skips no table by name and calls
        /// GetFolio with the row count plus one.
        /// </summary>
        private void UpdateCaptionsAndFoliosFromAditionals(DataSet dataset, ref SqlConnection cn, ref SqlTransaction tran)
        {
            try
            {

                foreach (DataTable dataTable in dataset.Tables)
                {
                    using (SqlBulkCopy sbc = new SqlBulkCopy(cn, SqlBulkCopyOptions.Default, tran))
                    {
                        if (dataTable.Rows.Count <= 0)
                        {
                            continue;
                        }

                        var fieldInfo = _FieldsImportInfo.Find(field => field.BookOrigen == dataTable.TableName);
                        if (fieldInfo != null)
                        {
                            sbc.DestinationTableName = fieldInfo.BookDestinoInterno;

                            #region Mapeo

                            fieldInfo.Detalle?.ForEach(info => sbc.ColumnMappings.Add(info.ColumnOrigen, info.ColumnDestino));

                            #endregion

                            sbc.BulkCopyTimeout = 9999;
                            sbc.WriteToServer(dataTable);

                            if (!fieldInfo.BookOrigen.Contains("Aditional"))
                            {
                                _gMaestraSAT_DAL.GetFolio(fieldInfo.BookDestino, dataTable.Rows.Count + 1, ref cn, ref tran);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Bulk-copies dt into UUIDS_TMP with no column mappings, so columns are matched by
        /// position. The table must already exist inside the transaction; saveSAT creates it just
        /// before.
        /// </summary>
        private void SaveUUIDsExistentes(DataTable dt, SqlConnection cn, SqlTransaction tran)
        {
            try
            {
                using (SqlBulkCopy sbc = new SqlBulkCopy(cn, SqlBulkCopyOptions.Default, tran))
                {
                    sbc.DestinationTableName = "UUIDS_TMP";
                    sbc.BulkCopyTimeout = 9999;
                    sbc.WriteToServer(dt);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Each additional table is imported on its own connection, with no transaction shared
        /// across tables. Errors are collected per table. An exception outside those per-table
        /// blocks is added to the errors already collected, which are returned.
        /// </summary>
        public string ImportBooksAdicionales(DataSet _dsAditionals, string ConnectionString)
        {
            // This local hides the strMessageError field, which stays unchanged.
            string strMessageError = string.Empty;
            try
            {
                // Nothing happens unless the dataset has the bookdsAditionals index table. Each of
                // its rows describes one additional table by name, fields, key columns and filter.
                if (_dsAditionals != null && _dsAditionals.Tables != null && _dsAditionals.Tables.Count > 0 && _dsAditionals.Tables[Strings.Core.Global.Catalogs.bookdsAditionals] != null)
                {
                    foreach (DataRow dr in _dsAditionals.Tables[Strings.Core.Global.Catalogs.bookdsAditionals].Rows)
                    {
                        // Throws, and so ends in the outer catch, if a listed table is missing from
                        // the dataset.
                        if (_dsAditionals.Tables[dr["TableName"].ToString()].Rows?.Count > 0)
                        {
                            // Each table gets its own connection, so a failure in one table leaves
                            // the others already written.
                            SqlConnection conn = new SqlConnection(ConnectionString);
                            try
                            {
                                conn.Open();

                                #region Modificar el DataTable
                                // Must run first: it sets the index row's FKColumn to the
                                // template's field list, and the association query below reads
                                // that column.
                                updateTableColumnsAndRelations(dr["TableName"].ToString(), dr["FieldsTbl"].ToString(), ref _dsAditionals, ref conn);
                                #endregion

                                #region Realizar la Importación y Asociación de Conceptos

                                // fillAgTable returns a copy with one row per key, or null for
                                // names it does not list. InsertTable writes that copy, and a
                                // non-empty message from it counts as failure.
                                string strMssg = CLS_SATProcess_DAL.InsertTable(fillAgTable(dr["TableName"].ToString(), ref _dsAditionals), dr["FieldsTbl"].ToString(), ref conn);
                                if (string.IsNullOrEmpty(strMssg))
                                {
                                    // The association query is formatted from the index row's
                                    // columns and the current user's initials. Any non-empty text
                                    // in its first cell is treated as an error for this table.
                                    DataTable dsTable = SqlHelper.ExecuteDatatable(string.Format(Strings.Core.Global.SqlQuery.sqlAssociateConceptCoincidencesAditional
                                        , Strings.Core.Global.Catalogs.bookaccImpuestos
                                        , GLOBAL.gUsuario.Iniciales
                                        , dr["FieldsTbl"].ToString()
                                        , dr["TableName"].ToString()
                                        , dr["FKColumn"].ToString()
                                        , dr["PKColumn"].ToString()
                                        , dr["WhereSentence"]), conn);

                                    if (dsTable != null && dsTable.Rows.Count > 0 && dsTable.Rows[0][0] != DBNull.Value && !string.IsNullOrEmpty(dsTable.Rows[0][0].ToString()))
                                    {
                                        throw new Exception(dsTable.Rows[0][0].ToString());
                                    }
                                }
                                else
                                {
                                    throw new Exception(strMssg);
                                }

                                #endregion
                            }
                            catch (Exception ex)
                            {
                                // The error is appended and the loop goes on with the next table.
                                strMessageError += string.Format(Strings.Errors.errorImportAditionalsData, ex.Message);
                            }
                            finally
                            {
                                conn.Close();
                                conn.Dispose();
                            }
                        }
                    }
                    // The dataset is disposed only when the loop finishes. An exception escaping
                    // the loop skips this and is reported by the outer catch.
                    _dsAditionals.Dispose();
                }

                return strMessageError;
            }
            catch (Exception ex)
            {
                strMessageError += string.Format(Strings.Errors.errorImportAditionalsData, ex.Message);
            }

            return strMessageError;
        }

        /// <summary>
        /// Loads the template of the book named tablename. For each column of the additional table
        /// that the template knows (field lookup with 'E'), it records the field name and, for
        /// string, decimal, float or datetime types, a type fragment. The fragments run as one
        /// sqlUpdateDataTypeColumn statement over fieldsByComma. The comma-joined field list is
        /// then written to FKColumn of the index row keyed by tablename. A GetBook result of null
        /// throws here and is caught per table by ImportBooksAdicionales.
        /// </summary>
        private void updateTableColumnsAndRelations(string tablename, string fieldsByComma, ref DataSet _dsAditionals, ref SqlConnection conn)
        {
            LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.CLS_Template_Fields field;
            List<string> lstUpdateSentence = new List<string>();
            List<string> lstFieldsTable = new List<string>();
            string fieldType;
            var template = new LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.CLS_Template(new LORVAVEX.MINETRA.CoreFoundation.eBOOK.BusinessLayer.CLS_Book().GetBook(tablename).TemplateId);
            if (template == null) return;

            // GetDataColumsAditional returns null for names it does not list, which makes this
            // loop throw.
            foreach (DataColumn column in GetDataColumsAditional(tablename, ref _dsAditionals))
            {
                if (!template.Fields.Contains(column.ColumnName)) continue;
                field = template.Fields.GetField(column.ColumnName, 'E');
                if (field == null) continue;
                lstFieldsTable.Add(field.FieldName);

                fieldType = field.FieldType.ToUpper();

                if (fieldType == Strings.Core.Global.ColumnTypes.nvarchar
                    || fieldType == Strings.Core.Global.ColumnTypes.varchar
                    || fieldType == Strings.Core.Global.ColumnTypes.nChar)
                {
                    // Lengths above 4000 use MaxCaption: a length of 200 gives 200, while a length
                    // of 8000 gives MaxCaption.
                    lstUpdateSentence.Add(string.Format(Strings.Core.Global.SqlQuery.sqlColumnType, field.FieldName, field.Length > 4000 ? Strings.Core.Global.SqlQuery.MaxCaption : field.Length.ToString()));
                }
                else if (fieldType == Strings.Core.Global.ColumnTypes.Decimal)
                {
                    lstUpdateSentence.Add(string.Format(Strings.Core.Global.SqlQuery.sqlColumnTypeDecimal, field.FieldName));
                }
                else if (fieldType == Strings.Core.Global.ColumnTypes.Float)
                {
                    lstUpdateSentence.Add(string.Format(Strings.Core.Global.SqlQuery.sqlColumnTypeFloat, field.FieldName));
                }
                else if (fieldType == Strings.Core.Global.ColumnTypes.DateTime)
                {
                    // Other types are still listed in lstFieldsTable but get no type change.
                    lstUpdateSentence.Add(string.Format(Strings.Core.Global.SqlQuery.sqlColumnTypeDatetime, field.FieldName));
                }
            }

            // Actualizamos el tipo de dato de las columnas
            SqlHelper.ExecuteNonQuery(string.Format(Strings.Core.Global.SqlQuery.sqlUpdateDataTypeColumn, fieldsByComma, string.Join(",", lstUpdateSentence)), conn, null);

            // Guardamos la lista de campos de la tabla
            _dsAditionals.Tables[Strings.Core.Global.Catalogs.bookdsAditionals].Rows.Find(tablename).BeginEdit();
            // Rows.Find needs a primary key on the index table, and tablename is looked up by that
            // key.
            _dsAditionals.Tables[Strings.Core.Global.Catalogs.bookdsAditionals].Rows.Find(tablename)["FKColumn"] = string.Join(",", lstFieldsTable);
            _dsAditionals.Tables[Strings.Core.Global.Catalogs.bookdsAditionals].Rows.Find(tablename).EndEdit();
        }

        /// <summary>
        /// Chooses the key columns that make a row unique for each known additional table: UUID for
        /// the two CFDI tables, the container id, or the carta porte UUID alone or with a second
        /// key. It works on a local reference, so the DataSet keeps its original table.
        /// </summary>
        private DataTable fillAgTable(string _pNombreTabla, ref DataSet _pAds)
        {
            DataTable lTd = _pAds.Tables[_pNombreTabla];

            if (_pNombreTabla == Strings.Core.Global.Catalogs.impcfdiMaestraCuentaPredialAduana)
            {
                return SelectDistinctTable(ref lTd, new string[] { Strings.Core.Global.Catalogs.impUUID });
            }
            else if (_pNombreTabla == Strings.Core.Global.Catalogs.imppagosCfdiMaestra)
            {
                return SelectDistinctTable(ref lTd, new string[] { Strings.Core.Global.Catalogs.impUUID });
            }
            else if (_pNombreTabla == Strings.Core.Global.Catalogs.cartaPorteContenedorMaritimo)
            {
                return SelectDistinctTable(ref lTd, new string[] { Strings.Core.Global.Catalogs.impIdContenedor });
            }
            else if (_pNombreTabla == Strings.Core.Global.Catalogs.cartaPorteUbicacion)
            {
                return SelectDistinctTable(ref lTd, new string[] { Strings.Core.Global.Catalogs.impUUIDCartaPorte });
            }
            else if (_pNombreTabla == Strings.Core.Global.Catalogs.cartaPorteMercancia)
            {
                return SelectDistinctTable(ref lTd, new string[] { Strings.Core.Global.Catalogs.impUUIDCartaPorte, Strings.Core.Global.Catalogs.impClaveTipoCarta });
            }
            else if (_pNombreTabla == Strings.Core.Global.Catalogs.cartaPorteCantidadTrans)
            {
                return SelectDistinctTable(ref lTd, new string[] { Strings.Core.Global.Catalogs.impUUIDCartaPorte, Strings.Core.Global.Catalogs.impIdCantidadTrans });
            }

            return null;
        }

        /// <summary>
        /// Keeps the first source row for each distinct combination of ArrayColumns. For example,
        /// rows with UUIDs A, A and B give two rows: the first A row and the B row. The result has
        /// the source's column names and types but no keys or constraints, and it replaces the
        /// caller's reference through ref.
        /// </summary>
        private DataTable SelectDistinctTable(ref DataTable sourceTable, string[] ArrayColumns)
        {
            int i;

            DataTable dt = sourceTable.DefaultView.ToTable(true, ArrayColumns);
            DataTable filterByUUIDs = new DataTable();
            foreach (DataColumn dataColumn in sourceTable.Columns)
            {
                filterByUUIDs.Columns.Add(new DataColumn(dataColumn.ColumnName, dataColumn.DataType));
            }

            // iterating dt rows
            foreach (DataRow drs in dt.Rows)
            {
                List<string> lsFilterByCol = new List<string>();
                for (i = 0; i < ArrayColumns.Length; i++)
                {
                    // drs[i] is the i-th key column because ToTable returns only the requested
                    // columns, in that order. Each value goes into a filter built from
                    // sqlFilterGroupBy, and the parts are joined with AND.
                    lsFilterByCol.Add(string.Format(Strings.Core.Global.SqlQuery.sqlFilterGroupBy, ArrayColumns[i], drs[i].ToString()));
                }

                // Select may match several source rows for one key; only the first is imported.
                filterByUUIDs.ImportRow(sourceTable.Select(string.Join(" AND ", lsFilterByCol))[0]);
            }

            sourceTable = filterByUUIDs;
            return sourceTable;
        }

        /// <summary>
        /// Only the six names handled by fillAgTable give a column collection; any other name gives
        /// null.
        /// </summary>
        private DataColumnCollection GetDataColumsAditional(string _pNombreTabla, ref DataSet _pAds)
        {
            if (_pNombreTabla == Strings.Core.Global.Catalogs.impcfdiMaestraCuentaPredialAduana)
            {
                return _pAds.Tables[Strings.Core.Global.Catalogs.impcfdiMaestraCuentaPredialAduana].Columns;
            }
            else if (_pNombreTabla == Strings.Core.Global.Catalogs.imppagosCfdiMaestra)
            {
                return _pAds.Tables[Strings.Core.Global.Catalogs.imppagosCfdiMaestra].Columns;
            }
            else if (_pNombreTabla == Strings.Core.Global.Catalogs.cartaPorteContenedorMaritimo)
            {
                return _pAds.Tables[Strings.Core.Global.Catalogs.cartaPorteContenedorMaritimo].Columns;
            }
            else if (_pNombreTabla == Strings.Core.Global.Catalogs.cartaPorteUbicacion)
            {
                return _pAds.Tables[Strings.Core.Global.Catalogs.cartaPorteUbicacion].Columns;
            }
            else if (_pNombreTabla == Strings.Core.Global.Catalogs.cartaPorteMercancia)
            {
                return _pAds.Tables[Strings.Core.Global.Catalogs.cartaPorteMercancia].Columns;
            }
            else if (_pNombreTabla == Strings.Core.Global.Catalogs.cartaPorteCantidadTrans)
            {
                return _pAds.Tables[Strings.Core.Global.Catalogs.cartaPorteCantidadTrans].Columns;
            }
            return null;
        }

        /// <summary>
        /// When ActiveResume is off, the previous table, or null, is left as it was.
        /// </summary>
        private void AssignResumeTable()
        {
            if (ActiveResume)
            {
                ResumeImportWS = new DataTable();
            }
        }

        /// <summary>
        /// Returns null until ImportCFDIS has run with ActiveResume set.
        /// </summary>
        public DataTable GetResumenImport()
        {
            return ResumeImportWS;
        }
        #endregion Importación por WebService
    }
}
