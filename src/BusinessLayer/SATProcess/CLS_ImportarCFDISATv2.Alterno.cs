/*
 * Imports downloaded CFDI XML files into the AuditaNET books. StartImport gathers files from a
 * folder or a list and groups them into lots. ProsessInLots runs ImportData on each lot while
 * holding a lock file that serializes runs of the same project, and ImportWeb polls a SAT session
 * for new downloads until the session ends. MapDataImport renumbers keys against destination
 * folios, saveLog and BulkCopy write them in one transaction, and ImportBooksAdicionales loads
 * extra books over separate connections.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using DevExpress.XtraEditors;
using LORVAVEX.MINETRA.CoreFoundation.eBOOK.BusinessLayer;
using LORVAVEX.MINETRA.CoreFoundation.eBOOK.DataLayer;
using LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer;
using LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.DefaultBooks;
using LORVAVEX.MINETRA.CoreFoundation.eBook.EntityObjects.DefaultBooks;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess.Importacion;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.DataLayer;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.DataLayer.SATProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATProcess;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess;
using LORVAVEX.PROCNASA;
using LORVAVEX.PROCNASA.DataAccess;
using LORVAVEX.PROCNASA.GLOBAL;
using System.Threading.Tasks;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess
{
    public partial class CLS_ImportarCFDISATv2
    {
        #region Variables

        private CLS_gMaestraSAT_BAL _gMaestraSAT_BAL = new CLS_gMaestraSAT_BAL();
        private CLS_MAESTRA MaestraDB;
        private CLS_ImpuestoProductoBAL _iGProductoBAL = new CLS_ImpuestoProductoBAL();
        private CLS_GeneralConfig_BAL _GeneralConfigBAL;
        private CLS_GeneralConfig_Info _gGeneralConfigInfo;
        private string ologTimeConsoleMessage = string.Empty;
        private string ologConsoleMessage = string.Empty;
        /// <summary>
        /// ImportWeb skips recording its final status when its message contains this text.
        /// </summary>
        private readonly string _ProductNotImported = q.hf(1549602472);
        private readonly CLS_CompaniaInfo _CompaniaInfo;
        private readonly CLS_CompaniaBAL _CompaniaBAL;
        private List<string> _listaComprobantes = new List<string>();
        private List<string> _listaComprobantesXmls = new List<string>();
        private List<string> _listaAuxiliar = new List<string>();
        private List<string> listaComprobanteConcepto = new List<string>();
        private CLS_ImportMessage _Message = new CLS_ImportMessage();
        private bool boolCommentConacyt = false;
        private bool boolCommentCombustible = false;
        private bool boolCommentIncomingCFDI = false;
        private bool boolCommentOutgoingCFDI = false;
        private bool boolCommentOutgoingRetenidos = false;
        private bool boolCommentIncomingRetenidos = false;
        private CLS_BookDataset _outgoingCFDsDataset;
        private CLS_BookDataset _incomingCFDsDataset;
        private CLS_BookDataset _outgoingRetentionsDataset;
        private CLS_BookDataset _incomingRetentionsDataset;
        private CLS_BookDataset _CombustibleRecibidosDataset;
        private CLS_BookDataset _conacytDataset;
        private int _gProdId;

        /// <summary>
        /// 10 MiB, that is 10 × 1,048,576 = 10,485,760 bytes. StartImport closes a lot once the
        /// summed file sizes reach this value.
        /// </summary>
        private long _Mega10 = (long)1048576 * 10;

        /// <summary>
        /// StartImport lowers this to the number of files not yet batched when fewer remain, and
        /// the lowered value stays for later calls on the same instance.
        /// </summary>
        private long _importLoteXml = 1000;

        private double gTotalFacturas;
        private double gTotalRecibidos;
        private double gTotalEmitidos;
        private CLS_UtilImport _UtilImport;
        private CLS_FieldsImport_BAL _fieldsimport_bal;
        public int ImportValue = 0;
        private List<CLS_FieldsImport_Info> _fieldsimport;
        private CLS_Book _BookBAL;
        private string _ConnectionString;
        private CLS_gMaestraSAT_DAL _gmaestraDAL;
        /// <summary>
        /// Computed once per instance from whether the license serial contains a fixed marker.
        /// </summary>
        private bool _ImportavaCFDIManual = CONFIG.LicenseSerial.Contains(q.hf(1549602342));
        private DataTable _dtImported;
        private CLS_SolicitudInfo _WSSolicitudInfo;
        /// <summary>
        /// When this table has rows, saveLog bulk-copies them into a temporary UUID table and runs
        /// a delete before inserting; an empty table skips that step.
        /// </summary>
        private DataTable _dsAditionals = new DataTable();

        /// <summary>
        /// When true, ProsessInLots starts a new summary table and merges every lot's result into
        /// it.
        /// </summary>
        private bool _ResumeActive;
        private DataTable _tblResumeImport;
        private eImportType _ImportType;
        /// <summary>
        /// Stays open from CreateLogFile to DeleteLogFile, so other runs cannot delete the lock
        /// file while this run works.
        /// </summary>
        private FileStream _LockLogs;
        /// <summary>
        /// The lock file sits under the application base directory and its name includes
        /// CONFIG.ProjectCode, so runs of the same project contend for one file and different
        /// projects do not.
        /// </summary>
        private readonly string _PathLogs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, q.hf(1549624248), string.Concat(q.hf(1549624215), CONFIG.ProjectCode));

        /// <summary>
        /// ValidateImportType returns XMLS when the resume file exists and MEGAS otherwise.
        /// </summary>
        public enum eImportType
        {
            XMLS = 0,
            MEGAS = 1
        }

        #endregion Variables

        #region Constructor

        /// <summary>
        /// An empty or whitespace string falls back to CONFIG.SystemConnectionString, and every
        /// helper below gets that same string. Construction touches the database: it throws when
        /// ConfiguracionGeneral has no row, and it loads once the field mappings of a fixed
        /// product. Those mappings drive MapDataImport, AddControlColumns and BulkCopy for the life
        /// of the instance.
        /// </summary>
        public CLS_ImportarCFDISATv2(string ConnectionString = "")
        {
            _ConnectionString = string.IsNullOrWhiteSpace(ConnectionString) ? CONFIG.SystemConnectionString : ConnectionString;
            this.MaestraDB = new CLS_MAESTRA { ConnectionString = this._ConnectionString };
            _gmaestraDAL = new CLS_gMaestraSAT_DAL { ConnectionString = this._ConnectionString };
            _GeneralConfigBAL = new CLS_GeneralConfig_BAL { ConnectionString = this._ConnectionString };
            _gGeneralConfigInfo = _GeneralConfigBAL.GetGeneralConfigInfo();
            _fieldsimport_bal = new CLS_FieldsImport_BAL { ConnectionString = this._ConnectionString };
            _fieldsimport = _fieldsimport_bal.GetFieldsByProduct(q.hf(1549624293));
            _BookBAL = new CLS_Book { ConnectionString = _ConnectionString };
            _CompaniaBAL = new CLS_CompaniaBAL();
            _CompaniaInfo = _CompaniaBAL.GetCompaniaInfo();
        }

        #endregion Constructor

        #region Public Members

        /// <summary>
        /// obtiene o setea los mensajes obtenidos del proceso y algunos  parametros
        /// </summary>
        public CLS_ImportMessage Message
        {
            get { return _Message; }
            set { _Message = value; }
        }

        /// <summary>
        /// obtiene o setea si la cuenta de Combustible es diferente de nula o vacia o no existe
        /// </summary>
        public bool IsNullEstadoDeCuentaCombustible { get; set; }

        /// <summary>
        /// obtiene o setea la  ruta donde se encuentran los archivos xmls
        /// </summary>
        public string PathXMLs { get; set; }

        /// <summary>
        /// obtiene o setea la tabla que contiene el resumen de la importacion
        /// </summary>

        public DataTable dtImported
        {
            get { return _dtImported; }
            set { _dtImported = value; }
        }

        /// <summary>
        /// obtiene o setea el valor que va de 0 a 100 lo cual indica el avance del proceso
        /// </summary>
        public int ProgressImport { get; set; }

        /// <summary>
        /// obtiene o setea el mensaje del proceso de importacion de comprobantes
        /// </summary>
        public string MssgByXML { get; set; }

        /// <summary>
        /// obtiene o setea  el mensaje general del proceso de importacion
        /// </summary>
        public string MssgGeneral { get; set; }

        /// <summary>
        /// obtiene o setea la solicitud emitida para la importacion
        /// </summary>
        public CLS_SolicitudInfo WSSolicitudInfo
        {
            get { return _WSSolicitudInfo; }
            set { _WSSolicitudInfo = value; }
        }

        /// <summary>
        /// ProsessInLots only creates the summary table when this is true at its start. Set it
        /// before StartImport or ImportWeb, otherwise GetResumenImport returns null.
        /// </summary>
        public bool ActiveResume
        {
            get { return _ResumeActive; }
            set { _ResumeActive = value; }
        }

        private DataTable tblResumeImport
        {
            get { return _tblResumeImport; }
            set { _tblResumeImport = value; }
        }

        /// <summary>
        /// El tipo de Importacion si es mediante archivo o manual
        /// eImportType.XMLS = por medio de archivo local, eImportType.MEGAS = manual
        /// </summary>
        public eImportType ImportType
        {
            get { return _ImportType; }
            set { _ImportType = value; }
        }

        /// <summary>
        /// obtiene o setea si el proceso de importacion se debe de mostrar en la consola al momento de ejecutarse
        /// </summary>
        public bool ShowLog { get; set; }

        #endregion Public Members

        #region migrated BAL

        /// <summary>
        /// Metodo para el inicio de la importacion manual
        /// </summary>
        /// <returns>
        /// Regresa el mensaje o el buildererro en dado caso de que exista
        /// </returns>
        public string StartImport() => this.StartImport(this.WSSolicitudInfo, this.PathXMLs);

        /// <summary>
        /// Drives the import for one SAT download session; tipo 0 handles emitted CFDIs and any
        /// other value received ones. It reads the session's status row and builds the request from
        /// its flags. It then repeatedly fetches downloaded CFDIs, imports their files as one lot,
        /// marks them, applies cancellations and re-reads the status. Any failure ends the loop and
        /// becomes an escaped message, which the finally block records on the session.
        /// </summary>
        public void ImportWeb(int SesionId, int tipo)
        {
            CLS_SATProcess.CFDIType CFDIType = (tipo == 0) ? CLS_SATProcess.CFDIType.Emitted : CLS_SATProcess.CFDIType.Received;
            var Message = string.Empty;
            var satProcessDAL = new CLS_SATProcess_DAL { ConnectionString = this._ConnectionString };
            try
            {
                var gMaestraSAT_DAL = new CLS_gMaestraSAT_DAL { ConnectionString = this._ConnectionString };
                var gMaestraSAT_BAL = new CLS_gMaestraSAT_BAL();
                // Re-reads the configuration instead of using the copy loaded in the constructor,
                // so changes made since construction apply to this session.
                var GeneralConfigInfo = _GeneralConfigBAL.GetGeneralConfigInfo();
                // Each folder is rooted under the current directory when the configured value
                // equals a fixed value, and is used as configured otherwise. The session id is
                // appended as a subfolder so sessions keep separate files.
                var rutaFacturasEmitidas = GeneralConfigInfo.FolderFacturasEmitidas == q.hf(1549602367) ? string.Concat(Environment.CurrentDirectory, q.hf(1549602406), GeneralConfigInfo.FolderFacturasEmitidas, q.hf(1549602406), SesionId, q.hf(1549602406)) : string.Concat(GeneralConfigInfo.FolderFacturasEmitidas, q.hf(1549602406), SesionId, q.hf(1549602406));
                var rutaFacturasRecibidas = GeneralConfigInfo.FolderFacturasRecibidas == q.hf(1549602414) ? string.Concat(Environment.CurrentDirectory, q.hf(1549602406), GeneralConfigInfo.FolderFacturasRecibidas, q.hf(1549602406), SesionId, q.hf(1549602406)) : string.Concat(GeneralConfigInfo.FolderFacturasRecibidas, q.hf(1549602406), SesionId, q.hf(1549602406));
                var rutaRetencionesEmitidas = GeneralConfigInfo.FolderRetencionesEmitidas == q.hf(1549602390) ? string.Concat(Environment.CurrentDirectory, q.hf(1549602406), GeneralConfigInfo.FolderRetencionesEmitidas, q.hf(1549602406), SesionId, q.hf(1549602406)) : string.Concat(GeneralConfigInfo.FolderRetencionesEmitidas, q.hf(1549602406), SesionId);
                var rutaRetencionesRecibidas = GeneralConfigInfo.FolderRetencionesRecibidas == q.hf(1549602748) ? string.Concat(Environment.CurrentDirectory, q.hf(1549602406), GeneralConfigInfo.FolderRetencionesRecibidas, q.hf(1549602406), SesionId, q.hf(1549602406)) : string.Concat(GeneralConfigInfo.FolderRetencionesRecibidas, q.hf(1549602406), SesionId, q.hf(1549602406));
                var diremitidos = new DirectoryInfo(rutaFacturasEmitidas);
                var dirrecibidos = new DirectoryInfo(rutaFacturasRecibidas);
                // Only the invoice folders supply files; the emitted folder is picked when
                // CFDIType's numeric value is 0.
                var Carpeta = (int)CFDIType == 0 ? diremitidos : dirrecibidos;
                // Rows[0] throws when the session has no status row, and the catch below turns
                // that into the session's message.
                var drProceso = satProcessDAL.CargarStatusProcesos(SesionId).Rows[0];
                var SATProcessFinished = Convert.ToBoolean(drProceso[q.hf(1549627560)]);
                var SATProcessCancelProcess = Convert.ToBoolean(drProceso[q.hf(1549627523)]);
                var SATProcessKeepFilesOnServer = Convert.ToBoolean(drProceso[q.hf(1549627548)]);
                // The request copies the import flags stored on the session's status row, so what
                // gets imported follows that row.
                var WSSolicitudInfo = new CLS_SolicitudInfo
                {
                    IdSolicitud = SesionId.ToString(),
                    ImportClients = Convert.ToBoolean(drProceso[q.hf(1549602597)]),
                    ImportProducts = Convert.ToBoolean(drProceso[q.hf(1549602660)]),
                    ImportSuppliers = Convert.ToBoolean(drProceso[q.hf(1549602609)]),
                    ImportSuplierProduct = Convert.ToBoolean(drProceso[q.hf(1549602673)]),
                    ImportEmployes = Convert.ToBoolean(drProceso[q.hf(1549602571)]),
                    ImportEmployesProduct = Convert.ToBoolean(drProceso[q.hf(1549602644)]),
                    KeepFiles = Convert.ToBoolean(drProceso[q.hf(1549627548)]),
                    Overwrite = Convert.ToBoolean(drProceso[q.hf(1549602442)])
                };
                var uuids = string.Empty;
                var lstUUIDs = new List<string[]>();
                // Starting at 1 guarantees the loop body runs at least once whatever the status
                // flags say.
                var cantidadDownload = 1;
                var Paths = new List<string>();

                // The loop ends only when the session is marked both cancelled and finished and
                // the last fetch returned no rows.
                while (SATProcessCancelProcess == false || (SATProcessFinished == false || (cantidadDownload > 0)))
                {
                    // The lists are rebuilt on every pass so each batch is imported and marked on
                    // its own.
                    uuids = string.Empty;
                    Paths = new List<string>();
                    lstUUIDs = new List<string[]>();
                    // A null result counts as nothing downloaded.
                    var dtResult = satProcessDAL.GetDownloadedCFDIs(SesionId, (int)CFDIType, 300);
                    if (dtResult != null)
                        cantidadDownload = dtResult.Rows.Count;
                    else
                        cantidadDownload = 0;
                    if (dtResult != null && dtResult.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dtResult.Rows)
                        {
                            // Builds one string of the batch's UUIDs for the status update, each
                            // wrapped in one fixed string and, after the first, preceded by
                            // another.
                            uuids += uuids.Length > 0 ? q.hf(1549624309) + dr[q.hf(1549542599)].ToString() + q.hf(1549592823) : q.hf(1549592823) + dr[q.hf(1549542599)].ToString() + q.hf(1549592823);
                            // Each file path comes from a format string applied to the chosen
                            // folder and the UUID.
                            Paths.Add(string.Format(q.hf(1549627818), Carpeta.FullName, dr[q.hf(1549542599)].ToString()));
                            // Only rows whose flag column is true go to the cancellation update,
                            // each paired with a second value or an empty string when that value
                            // is NULL.
                            if ((bool)dr[q.hf(1549627835)])
                                lstUUIDs.Add(new string[]
                                {
                                    dr[q.hf(1549542599)].ToString(),
                                    dr[q.hf(1549627787)] == DBNull.Value ? string.Empty : dr[q.hf(1549627787)].ToString()
                                });
                        }
                    }
                    if (Paths.Count > 0)
                    {
                        // The whole batch is imported as a single lot, without the 10 MiB split
                        // that the folder overload applies.
                        Message = this.StartImport(WSSolicitudInfo, Paths);
                        if (!string.IsNullOrWhiteSpace(Message))
                        {
                            // A non-empty import message aborts the loop; the batch stays unmarked
                            // and the finally block records the message.
                            throw new Exception(Message);
                        }
                        else if (uuids.Length > 0)
                        {
                            // Marks every UUID of the batch as imported with an empty message.
                            satProcessDAL.SetCFDIStatusByUUIDs(SesionId, uuids, true, string.Empty);
                        }
                        else
                        {
                            satProcessDAL.SetCFDIStatusByUUIDs(SesionId, uuids, false, Message);
                        }
                    }

                    if (lstUUIDs.Count > 0)
                    {
                        // Cancellations are applied using the configured TipoFecha.
                        satProcessDAL.UpdatagMaestraCancelado(SesionId, lstUUIDs, GeneralConfigInfo.TipoFecha);
                    }

                    if (CFDIType == CLS_SATProcess.CFDIType.Received)
                    {
                        // Only received CFDIs get the extra save of the cancelled vouchers found
                        // for the session.
                        gMaestraSAT_DAL.Save4(gMaestraSAT_DAL.GetComprobanteCancelado(SesionId));
                    }

                    // The flags are re-read on every pass so a cancel or finish set elsewhere can
                    // end the loop.
                    var drProgreso = satProcessDAL.CargarStatusProcesos(SesionId);
                    SATProcessFinished = Convert.ToBoolean(drProgreso.Rows[0][q.hf(1549627560)]);
                    SATProcessCancelProcess = Convert.ToBoolean(drProgreso.Rows[0][q.hf(1549627523)]);
                    if (cantidadDownload == 0)
                    {
                        // Waits 10 seconds only after an empty fetch; a non-empty batch is
                        // followed at once by the next fetch.
                        Thread.Sleep(10000);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error text is passed through Funciones.sqlEscape before it is stored.
                Message = Funciones.sqlEscape(string.Format(q.hf(1549627760), ex.Message));
            }
            finally
            {
                // A message containing _ProductNotImported skips both the status update and the
                // message log. On success the message is empty, so the status update runs with an
                // empty message and nothing is appended.
                if (!Message.Contains(_ProductNotImported))
                {
                    satProcessDAL.UpdateImportSATProcess(SesionId, (int)CFDIType, Message);

                    if (!string.IsNullOrEmpty(Message))
                    {
                        CLS_SATProcess_DAL.AddMssgToProcess(SesionId, Message);
                    }
                }
            }
        }

        /// <summary>
        /// Metodo para el inicio de la importacion
        /// </summary>
        /// <param name="solicitud">
        /// la solicitud que se evaluo
        /// </param>
        /// <param name="files">
        /// los archivos a importar
        /// </param>
        /// <returns>
        ///  Regresa el mensaje o el buildererro en dado caso de que exista
        /// </returns>
        public string StartImport(CLS_SolicitudInfo solicitud, List<string> files)
        {
            // Wraps the caller's list as one lot with no size limit, and returns ProsessInLots'
            // error text, which is empty when every lot succeeded.
            var processFile = new List<List<string>>
            {
                files
            };
            return this.ProsessInLots(solicitud, processFile);
        }

        /// <summary>
        /// Metodo para el inicio de la importacion
        /// </summary>
        /// <param name="solicitud">
        /// la solicitud que se evaluo
        /// </param>
        /// <param name="pathXmls">
        /// la carpeta donde estan los archivos a importar
        /// </param>
        /// <returns>
        /// La respuesta a la solicitud </returns>
        public string StartImport(CLS_SolicitudInfo solicitud, string pathXmls)
        {
            // Every error, including a null request or blank path, comes back as a prefixed
            // message string instead of an exception.
            try
            {
                if (solicitud == null || string.IsNullOrWhiteSpace(pathXmls))
                {
                    throw new Exception(q.hf(1549624314));
                }

                // create new list of files
                FileInfo[] oFileMngr;
                var dir = new DirectoryInfo(pathXmls);
                // A path with an extension is taken as a single file. Anything else is a folder
                // searched with a fixed pattern, top level only.
                if (Path.HasExtension(pathXmls))
                {
                    oFileMngr = new FileInfo[] { new FileInfo(pathXmls) };
                }
                else
                {
                    oFileMngr = dir.GetFiles(q.hf(1549623731));
                }

                var cantLotes = 0;
                var nArchivos = 0;
                var totalFiles = oFileMngr.Length;
                var lstFiles = new List<List<string>>();
                var arrFiles = new List<string>();

                Message.Title = q.hf(1549624119);
                Message.Total = totalFiles;
                var nArchivosRestantes = 0;
                long suma = 0;

                // Files join the current lot until its running size reaches 10 MiB. The check runs
                // before the next file is added, so a lot can pass the limit by its last file. For
                // files of 6, 5 and 2 MiB, the sum is 11 MiB after the first two, so when the 2
                // MiB file arrives the lot [6, 5] closes and the 2 MiB file starts a second lot.
                foreach (var oFile in oFileMngr)
                {
                    if (suma >= _Mega10)
                    {
                        lstFiles.Add(arrFiles);
                        arrFiles = new List<string>();
                        cantLotes = 0;
                        suma = 0;
                        // When fewer files remain than _importLoteXml, it is lowered to that
                        // remaining count.
                        nArchivosRestantes = totalFiles - nArchivos;
                        if (nArchivosRestantes < _importLoteXml)
                        {
                            _importLoteXml = nArchivosRestantes;
                        }
                    }
                    arrFiles.Add(oFile.FullName.Trim());
                    cantLotes++;
                    nArchivos++;
                    suma += oFile.Length;

                    // The last file closes the final lot. An empty folder produces no lot, so
                    // ProsessInLots receives an empty list but still takes and releases the lock.
                    if (totalFiles == nArchivos)
                    {
                        lstFiles.Add(arrFiles);
                    }
                }

                return ProsessInLots(solicitud, lstFiles);
            }
            catch (Exception ex)
            {
                // The fixed prefix is followed by the exception text.
                return q.hf(1549624091) + ex.Message;
            }
        }

        /// <summary>
        /// Creacion de carpetas para copiar los xmls y el resumen que se va a generar
        /// </summary>
        /// <returns>
        /// si boolean si y solo si noexisten las carpetas, caso contrario no regresa nada
        /// </returns>
        private eImportType ValidateImportType()
        {
            // Path to the Config File
            var PathConfig = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, q.hf(1549624183));
            // Path To Resume Import
            var PathResume = Path.Combine(PathConfig, q.hf(1549624132));
            // Ensures the config folder under the base directory exists; only the resume file's
            // presence decides the import type.
            if (!Directory.Exists(PathConfig))
            {
                Directory.CreateDirectory(PathConfig);
            }
            // With the resume file present the instance switches to ImportValue 1 with ShowLog on
            // and XMLS is returned. Otherwise MEGAS is returned and these members are left
            // unchanged.
            if (File.Exists(PathResume))
            {
                this.ImportValue = 1;
                this.ShowLog = true;
            }
            return File.Exists(PathResume) ? eImportType.XMLS : eImportType.MEGAS;
        }

        /// <summary>
        /// inicio de la importacion por lotes.-
        /// Evalua la cantidad de archivos por lote, si existe un error lo guarda en el log
        /// </summary>
        /// <param name="solicitud">la solicitud que se evaluo</param>
        /// <param name="fileLists">la lista de los lotes a importar.-</param>
        /// <returns>
        /// Retorna el mensaje de la importacion
        /// </returns>
        private string ProsessInLots(CLS_SolicitudInfo solicitud, List<List<string>> fileLists)
        {
            // Starts a fresh summary when resume is on, then blocks in CreateLogFile until no
            // other run of the project holds the lock. Each lot runs ImportData on a task that is
            // waited on at once, so lots run strictly one after another. A failing lot adds its
            // message and the next lot still runs, and the lock is released after the last lot.
            ClearResume();

            var MessageErrorByXml = string.Empty;
            // This may pause for up to 10 seconds and retry every 10 seconds while another run
            // holds the file. Its exceptions leave this method uncaught, before any lot runs.
            CreateLogFile(_PathLogs);

            foreach (var fileList in fileLists)
            {
                try
                {
	                var sw = new Stopwatch();
	                sw.Start();

                    Trace.WriteLine(string.Format(q.hf(1549624149), fileList.Count));
                    // Wait rethrows a failure inside ImportData wrapped in an AggregateException,
                    // so the text collected below is that wrapper's message.
                    var importTask = Task<DataTable>.Factory.StartNew(() => ImportData(fileList));
                    importTask.Wait();
                    Thread.Sleep(1);
                    sw.Stop();
                    Trace.WriteLine(string.Format(q.hf(1549624501), sw.Elapsed, fileList.Count));

                    // Only non-empty results are merged, and only when resume is on; Merge adds
                    // rows to the table ClearResume created.
                    if (_ResumeActive && importTask.Result != null && importTask.Result.Rows.Count > 0)
                    {
                        tblResumeImport.Merge(importTask.Result);
                    }
                    // Collects garbage after every lot so memory from a finished lot is reclaimed
                    // before the next starts.
                    GC.Collect();

                }
                catch (Exception ies)
                {
                    MessageErrorByXml += ies.Message;
                    Console.WriteLine(ies.Message);
                }
            }
            // Disposing the handle and deleting the file lets a waiting run's CreateLogFile go
            // ahead.
            DeleteLogFile(_PathLogs);
            return MessageErrorByXml;
        }

        #endregion migrated BAL

        #region Fill And Update Catalogs

        /// <summary>
        /// Cargar el catalogo de conceptos e impuestos
        /// </summary>
        private void FillCatalogs()
        {
            try
            {
	            // Catalogs, the concept table and the tax table load in this order. Any failure is
	            // rethrown as a new exception whose text is a fixed prefix plus the original
	            // message.
	            _gMaestraSAT_BAL.FillCatalogs();
                _gMaestraSAT_BAL.FillConceptTable();
                _gMaestraSAT_BAL.FillTaxTable();
            }
            catch (Exception ex)
            {
                throw new Exception(q.hf(1549571436) + ex.Message);
            }
        }

        #endregion Fill And Update Catalogs

        #region Map Xml

        /// <summary>
        /// Mapeo de los datos que estan en el dataset hacia sus equivalentes en los diferentes libros y DETALLES
        /// </summary>
        /// <param name="_ds">
        /// data set a procesar
        /// </param>
        /// <param name="_cn">
        /// conexion a la base de datos
        /// </param>
        /// <param name="_tran">
        /// transaccion en ejecucion
        /// </param>
        private void MapDataImport(DataSet _ds, ref SqlConnection _cn, ref SqlTransaction _tran)
        {
            // Renumbers each parsed table's keys so they follow the destination book's folio. For
            // each mapped table with rows, GetFolioOnly reads the next folio in the caller's
            // transaction, one is subtracted, and that offset is added to every row's key. Child
            // tables add the parent's offset to their link column so links survive. Example: next
            // folio 501 and row key 3 give 500 + 3 = 503. Tables go in _fieldsimport order, so
            // parents must precede children.
            if (_fieldsimport == null)
            {
                throw new Exception(q.hf(1549624559));
            }

            // Variables para sacar los pk maximos ya sea los int
            var nFoliosFactura = 0;
            var nFoliosRetencion = 0;
            var pk_Prov = 0;
            var nFoliosNomina = 0;
            var nFoliosConcepto = 0;
            // y los long
            var _maxpk_DocGen = 0l;
            var _maxpk_Recibido = 0l;
            var nFoliosRecibidoNomina = 0;
            var nFoliosConceptoRecibidoNomina = 0;
            var nFoliosFacturaEmitidaTasa = 0;
            var nFolios2Emitido = 0;
            var nFoliosFacturaEmitidaCuotaEst = 0;
            var nFoliosFactura2 = 0;
            var nFoliosFactura2Tasa = 0;
            var nFoliosFactura2CuotaEst = 0;
            var nFoliosFactura3CuotaEst = 0;
            var nNomina = 0;
            var nEstadoCuentaCombustible = 0;
            var nRetencion = 0;
            var nCombustibleRecibido = 0;
            var nFoliosReciboNomina = 0;
            var nFoliosCFDGeneral = 0;
            var nFoliosNotaxRegCFDGeneral = 0;
            var nGFactura = 0;
            var gFolioFactura = 0;
            var nFolioAccionesDetalles = 0;

            int pkAuxiliar;
            DataRow[] dr1;
            DataRow[] dr2;
            DataRow[] dr3;
            DataRow[] dr4;

            // A table missing from the DataSet or empty is skipped, and its offset stays 0 for any
            // child that uses it.
            foreach (var campos in _fieldsimport)
            {
                var dt = _ds.Tables[campos.BookOrigen];
                
                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        var bookOrigen = campos.BookOrigen;
                        if (bookOrigen == q.hf(1549540835))
                        {
                                nFoliosFactura = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                nFoliosFactura = nFoliosFactura - 1;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549540835)].Rows)
                                {
                                   // Invoice keys become global here, and nFoliosFactura is the
                                   // parent offset that most later tables add to their link
                                   // columns.
                                   dr[q.hf(1549544316)] = nFoliosFactura + Convert.ToInt32(dr[q.hf(1549544316)].ToString());
                                }
                        }
                        else if (bookOrigen == q.hf(1549550393))
                        {
                                // This table's folio is read as a long and its keys are offset as
                                // 64-bit values. Its second column points at the invoice rows
                                // through nFoliosFactura.
                                _maxpk_DocGen = _gmaestraDAL.GetFolioOnlyLong(campos.BookDestino, ref _cn, ref _tran);
                                _maxpk_DocGen = _maxpk_DocGen - 1;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549550393)].Rows)
                                {
                                   dr[q.hf(1549544316)] = _maxpk_DocGen + Convert.ToInt64(dr[q.hf(1549544316)].ToString());
                                   dr[q.hf(1549624983)] = nFoliosFactura + Convert.ToInt32(dr[q.hf(1549624983)].ToString());
                                }
                        }
                        else if (bookOrigen == q.hf(1549624373))
                        {
                                // Rows here are offset by _maxpk_DocGen from the table handled
                                // just above rather than by a folio of their own, so that table
                                // has to come first.
                                _gmaestraDAL.GetNextId(new CLS_MAESTRA().GetDetailTableName(campos.BookDestino), ref _cn, ref _tran);
                                foreach (DataRow dr in _ds.Tables[q.hf(1549624373)].Rows)
                                {
                                   dr[q.hf(1549544316)] = _maxpk_DocGen + Convert.ToInt32(dr[q.hf(1549544316)].ToString());
                                }
                        }
                        else if (bookOrigen == q.hf(1549624335))
                        {
                                // The folio read here is written only to the file log, and every
                                // row's key is set to 1 instead of being offset.
                                _maxpk_Recibido = _gmaestraDAL.GetFolioOnlyLong(campos.BookDestino, ref _cn, ref _tran);
                                _maxpk_Recibido = _maxpk_Recibido - 1;
                                saveLog(campos.BookDestino ?? string.Empty, q.hf(1549625060));
                                saveLog(_maxpk_Recibido.ToString() ?? string.Empty, q.hf(1549625060));
                                foreach (DataRow dr in _ds.Tables[q.hf(1549624335)].Rows)
                                {
                                   dr[q.hf(1549544316)] = 1;
                                }
                        }
                        else if (bookOrigen == q.hf(1549571276))
                        {
                                nFoliosRetencion = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                nFoliosRetencion = nFoliosRetencion - 1;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549571276)].Rows)
                                {
                                   // Retention keys get their own offset, and their link column is
                                   // shifted by the invoice offset.
                                   dr[q.hf(1549544316)] = nFoliosRetencion + Convert.ToInt32(dr[q.hf(1549544316)].ToString());
                                   dr[q.hf(1549563840)] = nFoliosFactura + Convert.ToInt32(dr[q.hf(1549563840)].ToString());
                                }
                        }
                        else if (bookOrigen == q.hf(1549571109))
                        {
                                pk_Prov = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                pk_Prov -= 1;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549571109)].Rows)
                                {
                                   // The same pattern as above: own key by pk_Prov, link column by
                                   // the invoice offset.
                                   dr[q.hf(1549544316)] = pk_Prov + Convert.ToInt32(dr[q.hf(1549544316)].ToString());
                                   dr[q.hf(1549563840)] = nFoliosFactura + Convert.ToInt32(dr[q.hf(1549563840)].ToString());
                                }
                        }
                        else if (bookOrigen == q.hf(1549627628))
                        {
                                nFoliosNomina = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                nFoliosNomina = nFoliosNomina - 1;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549627628)].Rows)
                                {
                                   // Payroll keys get nFoliosNomina, which the payroll detail
                                   // tables below use as their parent offset.
                                   dr[q.hf(1549544316)] = nFoliosNomina + Convert.ToInt32(dr[q.hf(1549544316)].ToString());
                                   dr[q.hf(1549625067)] = nFoliosFactura + Convert.ToInt32(dr[q.hf(1549625067)].ToString());
                                }
                        }
                        else if (bookOrigen == q.hf(1549627584))
                        {
                                nFoliosConcepto = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                nFoliosConcepto = nFoliosConcepto - 1;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549627584)].Rows)
                                {
                                   dr[q.hf(1549544316)] = nFoliosConcepto + Convert.ToInt32(dr[q.hf(1549544316)].ToString());
                                   // Concept rows point at payroll rows, so their link adds
                                   // nFoliosNomina rather than the invoice offset.
                                   dr[q.hf(1549625067)] = nFoliosNomina + Convert.ToInt32(dr[q.hf(1549625067)].ToString());
                                }
                        }
                        else if (bookOrigen == q.hf(1549627432))
                        {
                                nFoliosReciboNomina = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                nFoliosReciboNomina = nFoliosReciboNomina - 1;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549627432)].Rows)
                                {
                                   // nFoliosReciboNomina is kept because the two received tables
                                   // below fall back to it when a lookup fails.
                                   dr[q.hf(1549544316)] = nFoliosReciboNomina + Convert.ToInt32(dr[q.hf(1549544316)].ToString());
                                   dr[q.hf(1549625067)] = nFoliosNomina + Convert.ToInt32(dr[q.hf(1549625067)].ToString());
                                }
                        }
                        else if (bookOrigen == q.hf(1549627401))
                        {
                                nFoliosRecibidoNomina = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                nFoliosRecibidoNomina = nFoliosRecibidoNomina - 1;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549627401)].Rows)
                                {
                                   // Besides its own key, each row's link depends on its type
                                   // column. For one type value the link comes from the matching
                                   // concept row, for another from the matching payroll row,
                                   // copying that row's already renumbered key. Without a match
                                   // the link is offset by nFoliosReciboNomina when that is
                                   // positive, else by nFoliosNomina. A row of any other type
                                   // keeps its link unchanged.
                                   dr[q.hf(1549544316)] = nFoliosRecibidoNomina + Convert.ToInt32(dr[q.hf(1549544316)].ToString());
                                   if (dr[q.hf(1549557946)].ToString() == q.hf(1549625081))
                                   {
                                      // The filter compares the link value as it was before any
                                      // change in this row, and the first matching row wins.
                                      dr1 = _ds.Tables[q.hf(1549627584)].Select(string.Format(q.hf(1549625038), q.hf(1549625052), Convert.ToInt32(dr[q.hf(1549625067)].ToString())));
                                      if (dr1 != null && dr1.Length > 0)
                                      {
                                         pkAuxiliar = Convert.ToInt32(dr1[0][q.hf(1549544316)]);
                                         dr[q.hf(1549625067)] = pkAuxiliar;
                                      }
                                      else
                                      {
                                         if (nFoliosReciboNomina > 0)
                                         {
                                            dr[q.hf(1549625067)] = nFoliosReciboNomina + Convert.ToInt32(dr[q.hf(1549625067)].ToString());
                                         }
                                         else
                                         {
                                            dr[q.hf(1549625067)] = nFoliosNomina + Convert.ToInt32(dr[q.hf(1549625067)].ToString());
                                         }
                                      }
                                   }
                                   else
                                   {
                                      if (dr[q.hf(1549557946)].ToString() == q.hf(1549565352))
                                      {
                                         dr2 = _ds.Tables[q.hf(1549627628)].Select(string.Format(q.hf(1549625038), q.hf(1549625052), Convert.ToInt32(dr[q.hf(1549625067)].ToString())));
                                         if (dr2 != null && dr2.Length > 0)
                                         {
                                            pkAuxiliar = Convert.ToInt32(dr2[0][q.hf(1549544316)]);
                                            dr[q.hf(1549625067)] = pkAuxiliar;
                                         }
                                         else
                                         {
                                            if (nFoliosReciboNomina > 0)
                                            {
                                               dr[q.hf(1549625067)] = nFoliosReciboNomina + Convert.ToInt32(dr[q.hf(1549625067)].ToString());
                                            }
                                            else
                                            {
                                               dr[q.hf(1549625067)] = nFoliosNomina + Convert.ToInt32(dr[q.hf(1549625067)].ToString());
                                            }
                                         }
                                      }
                                   }
                                }
                        }
                        else if (bookOrigen == q.hf(1549627497))
                        {
                                nFoliosConceptoRecibidoNomina = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                nFoliosConceptoRecibidoNomina = nFoliosConceptoRecibidoNomina - 1;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549627497)].Rows)
                                {
                                   // The same rule as the table above, but keyed on a different
                                   // type column.
                                   dr[q.hf(1549544316)] = nFoliosConceptoRecibidoNomina + Convert.ToInt32(dr[q.hf(1549544316)].ToString());
                                   if (dr[q.hf(1549557930)].ToString() == q.hf(1549625081))
                                   {
                                      dr3 = _ds.Tables[q.hf(1549627584)].Select(string.Format(q.hf(1549625038), q.hf(1549625052), Convert.ToInt32(dr[q.hf(1549625067)].ToString())));
                                      if (dr3 != null && dr3.Length > 0)
                                      {
                                         pkAuxiliar = Convert.ToInt32(dr3[0][q.hf(1549544316)]);
                                         dr[q.hf(1549625067)] = pkAuxiliar;
                                      }
                                      else
                                      {
                                         if (nFoliosReciboNomina > 0)
                                         {
                                            dr[q.hf(1549625067)] = nFoliosReciboNomina + Convert.ToInt32(dr[q.hf(1549625067)].ToString());
                                         }
                                         else
                                         {
                                            dr[q.hf(1549625067)] = nFoliosNomina + Convert.ToInt32(dr[q.hf(1549625067)].ToString());
                                         }
                                      }
                                   }
                                   else
                                   {
                                      if (dr[q.hf(1549557930)].ToString() == q.hf(1549565352))
                                      {
                                         dr4 = _ds.Tables[q.hf(1549627628)].Select(string.Format(q.hf(1549625038), q.hf(1549625052), Convert.ToInt32(dr[q.hf(1549625067)].ToString())));
                                         if (dr4 != null && dr4.Length > 0)
                                         {
                                            pkAuxiliar = Convert.ToInt32(dr4[0][q.hf(1549544316)]);
                                            dr[q.hf(1549625067)] = pkAuxiliar;
                                         }
                                         else
                                         {
                                            if (nFoliosReciboNomina > 0)
                                            {
                                               dr[q.hf(1549625067)] = nFoliosReciboNomina + Convert.ToInt32(dr[q.hf(1549625067)].ToString());
                                            }
                                            else
                                            {
                                               dr[q.hf(1549625067)] = nFoliosNomina + Convert.ToInt32(dr[q.hf(1549625067)].ToString());
                                            }
                                         }
                                      }
                                   }
                                }
                        }
                        else if (bookOrigen == q.hf(1549624422)) // detalles para acciones y ventas
                        {
                                nFolioAccionesDetalles = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                nFolioAccionesDetalles = nFolioAccionesDetalles - 1;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549624422)].Rows)
                                {
                                   // Own key by nFolioAccionesDetalles, link column by the invoice
                                   // offset.
                                   dr[q.hf(1549544316)] =
                                      nFolioAccionesDetalles +
                                      Convert.ToInt32(dr[q.hf(1549544316)].ToString());
                                   dr[q.hf(1549625067)] =
                                      nFoliosFactura +
                                      Convert.ToInt32(dr[q.hf(1549625067)].ToString());
                                }
                        }
                        else if (bookOrigen == q.hf(1549550390))
                        {
                                nFoliosFacturaEmitidaTasa = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                nFoliosFacturaEmitidaTasa = nFoliosFacturaEmitidaTasa - 1;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549550390)].Rows)
                                {
                                   // Rate rows link to two parents: one column is shifted by
                                   // _maxpk_DocGen and another by the invoice offset.
                                   dr[q.hf(1549544316)] = nFoliosFacturaEmitidaTasa + Convert.ToInt32(dr[q.hf(1549544316)].ToString());
                                   dr[q.hf(1549624878)] = _maxpk_DocGen + Convert.ToInt32(dr[q.hf(1549624878)].ToString());
                                   dr[q.hf(1549624890)] = nFoliosFactura + Convert.ToInt32(dr[q.hf(1549624890)].ToString());
                                }
                        }
                        else if (bookOrigen == q.hf(1549538832))
                        {
                                nFolios2Emitido = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                nFolios2Emitido = nFolios2Emitido - 1;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549538832)].Rows)
                                {
                                   // A NULL key counts as 0, so such a row gets the offset alone,
                                   // which is the next folio minus one.
                                   dr[q.hf(1549544316)] = nFolios2Emitido + (dr[q.hf(1549544316)] != DBNull.Value ? Convert.ToInt32(dr[q.hf(1549544316)].ToString()) : 0);
                                }
                        }
                        else if (bookOrigen == q.hf(1549624441))
                        {
                                // The next three tables form a chain. The first links to invoices,
                                // the second to the first through nFoliosFacturaEmitidaCuotaEst,
                                // and the third to the second through nFoliosFactura2CuotaEst.
                                nFoliosFacturaEmitidaCuotaEst = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                nFoliosFacturaEmitidaCuotaEst = nFoliosFacturaEmitidaCuotaEst - 1;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549624441)].Rows)
                                {
                                   dr[q.hf(1549544316)] = nFoliosFacturaEmitidaCuotaEst + Convert.ToInt32(dr[q.hf(1549544316)].ToString());
                                   dr[q.hf(1549625067)] = nFoliosFactura + Convert.ToInt32(dr[q.hf(1549625067)].ToString());
                                }
                        }
                        else if (bookOrigen == q.hf(1549624400))
                        {
                                nFoliosFactura2CuotaEst = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                nFoliosFactura2CuotaEst = nFoliosFactura2CuotaEst - 1;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549624400)].Rows)
                                {
                                   dr[q.hf(1549544316)] = nFoliosFactura2CuotaEst + Convert.ToInt32(dr[q.hf(1549544316)].ToString());
                                   dr[q.hf(1549625067)] = nFoliosFacturaEmitidaCuotaEst + Convert.ToInt32(dr[q.hf(1549625067)].ToString());
                                }
                        }
                        else if (bookOrigen == q.hf(1549624752))
                        {
                                nFoliosFactura3CuotaEst = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                nFoliosFactura3CuotaEst = nFoliosFactura3CuotaEst - 1;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549624752)].Rows)
                                {
                                   dr[q.hf(1549544316)] = nFoliosFactura3CuotaEst + Convert.ToInt32(dr[q.hf(1549544316)].ToString());
                                   dr[q.hf(1549625067)] = nFoliosFactura2CuotaEst + Convert.ToInt32(dr[q.hf(1549625067)].ToString());
                                }
                        }
                        else if (bookOrigen == q.hf(1549624733))
                        {
                                nRetencion = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                // nRetencion stays set for the next table, which reuses it.
                                nRetencion--;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549624733)].Rows)
                                {
                                   dr[q.hf(1549544316)] = nRetencion + Convert.ToInt32(dr[q.hf(1549544316)].ToString());
                                }
                        }
                        else if (bookOrigen == q.hf(1549624818))
                        {
                                foreach (DataRow dr in _ds.Tables[q.hf(1549624818)].Rows)
                                {
                                   // No folio is read here. Each key is built from another column
                                   // of the row plus nRetencion, so this table must come after the
                                   // one above, and gets offset 0 if that one was skipped.
                                   dr[q.hf(1549544316)] = nRetencion + Convert.ToInt32(dr[q.hf(1549624840)].ToString());
                                }
                        }
                        else if (bookOrigen == q.hf(1549562909))
                        {
                                // Keys are offset only when EstadoDeCuentaCombustible is on in the
                                // general config and IsNullEstadoDeCuentaCombustible is false;
                                // otherwise they stay as parsed.
                                if (_gGeneralConfigInfo.EstadoDeCuentaCombustible && !IsNullEstadoDeCuentaCombustible)
                                {
                                   nNomina = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                   nNomina = nNomina - 1;
                                   foreach (DataRow dr in _ds.Tables[q.hf(1549562909)].Rows)
                                   {
                                      dr[q.hf(1549544316)] = nNomina + Convert.ToInt32(dr[q.hf(1549544316)].ToString());
                                   }
                                }
                        }
                        else if (bookOrigen == q.hf(1549624779))
                        {
                                nEstadoCuentaCombustible = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                nEstadoCuentaCombustible = nEstadoCuentaCombustible - 1;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549624779)].Rows)
                                {
                                   dr[q.hf(1549544316)] = nEstadoCuentaCombustible + Convert.ToInt32(dr[q.hf(1549544316)].ToString());
                                   // The link column points at invoices through the invoice
                                   // offset.
                                   dr[q.hf(1549624858)] = nFoliosFactura + Convert.ToInt32(dr[q.hf(1549624858)].ToString());
                                }
                        }
                        else if (bookOrigen == q.hf(1549624613))
                        {
                                nCombustibleRecibido = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                nCombustibleRecibido = nCombustibleRecibido - 1;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549624613)].Rows)
                                {
                                   // nCombustibleRecibido is also the parent offset of the next
                                   // table.
                                   dr[q.hf(1549544316)] = nCombustibleRecibido + Convert.ToInt32(dr[q.hf(1549544316)].ToString());
                                   dr[q.hf(1549578473)] = nFoliosFactura + Convert.ToInt32(dr[q.hf(1549578473)].ToString());
                                }
                        }
                        else if (bookOrigen == q.hf(1549624636))
                        {
                                gFolioFactura = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                gFolioFactura = gFolioFactura - 1;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549624636)].Rows)
                                {
                                   // These rows link to two parents: one column is shifted by
                                   // nCombustibleRecibido and the other by the invoice offset.
                                   dr[q.hf(1549544316)] = gFolioFactura + Convert.ToInt32(dr[q.hf(1549544316)].ToString());
                                   dr[q.hf(1549578532)] = nCombustibleRecibido + Convert.ToInt32(dr[q.hf(1549578532)].ToString());
                                   dr[q.hf(1549578473)] = nFoliosFactura + Convert.ToInt32(dr[q.hf(1549578473)].ToString());
                                }
                        }
                        else if (bookOrigen == q.hf(1549624594))
                        {
                                nFoliosCFDGeneral = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                nFoliosCFDGeneral = nFoliosCFDGeneral - 1;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549624594)].Rows)
                                {
                                   // Keys are converted as 64-bit here. The invoice link is
                                   // shifted only when present, so a blank link stays blank.
                                   dr[q.hf(1549544316)] = nFoliosCFDGeneral + Convert.ToInt64(dr[q.hf(1549544316)].ToString());
                                   if (!string.IsNullOrWhiteSpace(dr[q.hf(1549624983)].ToString()))
                                   {
                                      dr[q.hf(1549624983)] = nFoliosFactura + Convert.ToInt32(dr[q.hf(1549624983)].ToString());
                                   }
                                }
                        }
                        else if (bookOrigen == q.hf(1549624674))
                        {
                                nFoliosNotaxRegCFDGeneral = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                nFoliosNotaxRegCFDGeneral = nFoliosNotaxRegCFDGeneral - 1;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549624674)].Rows)
                                {
                                   dr[q.hf(1549544316)] = nFoliosNotaxRegCFDGeneral + Convert.ToInt64(dr[q.hf(1549544316)].ToString());
                                }
                        }
                        else if (bookOrigen == q.hf(1549624702))
                        {
                                nGFactura = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                nGFactura = nGFactura - 1;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549624702)].Rows)
                                {
                                   // nGFactura also serves as the parent offset of the two tables
                                   // that follow.
                                   dr[q.hf(1549544316)] = nGFactura + Convert.ToInt32(dr[q.hf(1549544316)].ToString());
                                   dr[q.hf(1549624983)] = nFoliosFactura + Convert.ToInt32(dr[q.hf(1549624983)].ToString());
                                }
                        }
                        else if (bookOrigen == q.hf(1549624649))
                        {
                                nFoliosFactura2 = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                nFoliosFactura2 = nFoliosFactura2 - 1;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549624649)].Rows)
                                {
                                   // Links to both the invoices and the table above, through
                                   // nFoliosFactura and nGFactura.
                                   dr[q.hf(1549544316)] = nFoliosFactura2 + Convert.ToInt32(dr[q.hf(1549544316)].ToString());
                                   dr[q.hf(1549624983)] = nFoliosFactura + Convert.ToInt32(dr[q.hf(1549624983)].ToString());
                                   dr[q.hf(1549624939)] = nGFactura + Convert.ToInt32(dr[q.hf(1549624939)].ToString());
                                }
                        }
                        else if (bookOrigen == q.hf(1549625001))
                        {
                                nFoliosFactura2Tasa = _gmaestraDAL.GetFolioOnly(campos.BookDestino, ref _cn, ref _tran);
                                nFoliosFactura2Tasa = nFoliosFactura2Tasa - 1;
                                foreach (DataRow dr in _ds.Tables[q.hf(1549625001)].Rows)
                                {
                                   dr[q.hf(1549544316)] = nFoliosFactura2Tasa + Convert.ToInt32(dr[q.hf(1549544316)].ToString());
                                   dr[q.hf(1549624983)] = nFoliosFactura + Convert.ToInt32(dr[q.hf(1549624983)].ToString());
                                   dr[q.hf(1549624939)] = nGFactura + Convert.ToInt32(dr[q.hf(1549624939)].ToString());
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Agrega a cada tabla a importar las columnas con el id del libro destino y la fecha actual
        /// </summary>
        /// <param name="_ds">
        /// data set a procesar
        /// </param>
        private void AddControlColumns(DataSet _ds)
        {
            // For every mapped table present, two control columns are dropped and added again, so
            // a repeated call meets no duplicate-name error. One defaults to the destination
            // book's Id from GetBook_Long, the other to one DateTime.Now taken per table. Adding a
            // column with a default fills that value into rows already in the table.
            try
            {
                foreach (var campos in _fieldsimport)
                {
                    var dt = _ds.Tables[campos.BookOrigen];
                    if (dt != null)
                    {
                        if (dt.Columns.Contains(q.hf(1549576781)))
                        {
                            dt.Columns.Remove(q.hf(1549576781));
                        }
                        if (dt.Columns.Contains(q.hf(1549576796)))
                        {
                            dt.Columns.Remove(q.hf(1549576796));
                        }
                        dt.Columns.Add(new DataColumn { ColumnName = q.hf(1549576781), DataType = typeof(long), DefaultValue = _BookBAL.GetBook_Long(campos.BookDestino)?.Id });
                        dt.Columns.Add(new DataColumn { ColumnName = q.hf(1549576796), DataType = typeof(DateTime), DefaultValue = DateTime.Now });
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion Map Xml

        #region save Log

        /// <summary>
        /// Writes a parsed DataSet in one ReadCommitted transaction on its own connection. When
        /// importing and _dsAditionals has rows, they fill a temporary UUID table that
        /// ExecDeleteUUIDs uses before the new data goes in. BulkCopy then writes the mapped tables
        /// and the loop below handles the rest. Any failure is logged to the file and CLS_Log, the
        /// transaction rolls back and the exception is rethrown; the connection closes in every
        /// case.
        /// </summary>
        private void saveLog(DataSet _ds, bool _import, string connection)
        {
            CLS_FieldsImport_Info foundRow;

            // A fixed suffix is appended to the connection string before it is opened.
            var cn = new SqlConnection(connection + q.hf(1549624901));
            SqlTransaction tran = null;
            var tblName = string.Empty;
            try
            {
                cn.Open();
                // Every step below shares tran, so the delete, the inserts and the folio updates
                // commit or roll back together.
                tran = cn.BeginTransaction(IsolationLevel.ReadCommitted);
                Message.Title = q.hf(1549624913);

                if (_import && _dsAditionals != null && _dsAditionals.Rows.Count > 0)
                {
                    // Create, fill, delete and drop must run in this order in the same
                    // transaction; BulkCopyDR writes into the table created here.
                    _gMaestraSAT_BAL.CreateTableUUIDS_TMP(ref tran);
                    BulkCopyDR(_dsAditionals, cn, tran);
                    _gMaestraSAT_BAL.ExecDeleteUUIDs(ref tran);
                    _gMaestraSAT_BAL.DROPTableUUIDS_TMP(ref tran);
                }
                BulkCopy(_ds, ref cn, ref tran);

                foreach (DataTable dt in _ds.Tables)
                {
                    tblName = dt.TableName;
                    // BulkCopy above already wrote every mapped table and advanced its folio; only unmapped tables are left here.
                    if (dt.TableName != q.hf(1549624237) && _fieldsimport.Find(field => field.BookOrigen.Equals(dt.TableName)) == null)
                    {
                        using (var bulkLog = new SqlBulkCopy(cn, SqlBulkCopyOptions.Default, tran))
                        {
                            if (dt.Rows.Count > 0)
                            {
                                foundRow = _fieldsimport.Find(field => field.BookOrigen.Equals(dt.TableName));

                                if (foundRow != null)
                                {
                                    bulkLog.DestinationTableName = foundRow.BookDestinoInterno;
                                    if (foundRow.Detalle != null) foundRow.Detalle.ForEach(detail => bulkLog.ColumnMappings.Add(detail.FieldDestino, detail.FieldDestino));

                                    bulkLog.BulkCopyTimeout = 9999;

                                    saveLog(tblName ?? string.Empty, q.hf(1549625270));
                                    bulkLog.WriteToServer(dt);

                                    // Tables whose origin name contains a fixed marker do not
                                    // advance a folio.
                                    if (!foundRow.BookOrigen.Contains(q.hf(1549601760)))
                                    {
                                        saveLog(foundRow.BookOrigen + q.hf(1549625277), q.hf(1549625270));
                                        var folioNominal = _gmaestraDAL.GetFolio(foundRow.BookDestino, dt.Rows.Count, ref cn, ref tran);

                                        saveLog(string.Format(q.hf(1549569255), folioNominal), q.hf(1549625270));
                                    }
                                    else
                                    {
                                        saveLog(foundRow.BookOrigen ?? string.Empty, q.hf(1549625270));
                                    }
                                }
                                else
                                {
                                    saveLog(q.hf(1549625216), q.hf(1549625060));
                                }
                            }
                        }
                    }
                }

                // Commits only after every table is written, so a failure in any one leaves
                // nothing behind.
                tran.Commit();
            }
            catch (Exception ex)
            {
                saveLog(ex.Message ?? string.Empty, q.hf(1549625270));
                CLS_Log.Log(q.hf(1549625243));
                CLS_Log.Log(q.hf(1549625301) + ex.Message);
                CLS_Log.Log(q.hf(1549625127) + tblName);
                if (tran != null) tran.Rollback(); // Roll back any changes made
                throw ex;
            }
            finally
            {
                // The closing log entry is written whether the save succeeded or failed.
                saveLog(q.hf(1549625129), q.hf(1549625270));
                if (cn != null)
                {
                    cn.Close();
                    cn.Dispose();
                }
                if (tran != null)
                {
                    tran.Dispose();
                }
            }
        }

        /// <summary>
        /// Appends one timestamped line with the type and text to a log file named from the current
        /// time, CONFIG.Username and CONFIG.ProjectCode. The folder and file are created when
        /// missing. Every error is swallowed, so logging can never abort an import or the rollback
        /// path that calls it.
        /// </summary>
        public void saveLog(string Message, string type)
        {
            try
            {
                var Path = string.Format(q.hf(1549625098), DateTime.Now.ToString(q.hf(1549576731)), CONFIG.Username, CONFIG.ProjectCode);

                if (!Directory.Exists(q.hf(1549549525))) Directory.CreateDirectory(q.hf(1549549525));
                if (!File.Exists(Path))
                {
                    // Disposing the stream that File.Create returns releases the file so
                    // AppendText can open it.
                    File.Create(Path).Dispose();
                }

                var sw = File.AppendText(Path);
                sw.Write(string.Format(q.hf(1549625203), DateTime.Now, type, Message));
                sw.WriteLine();
                sw.Flush();
                sw.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// For each table with rows that has a mapping, bulk-copies it into BookDestinoInterno
        /// inside the caller's transaction. When Detalle is set each pair is mapped; otherwise
        /// SqlBulkCopy maps columns by position. After the write, unless the origin name contains
        /// the marker, GetFolio advances the destination's folio with the row count plus one.
        /// </summary>
        private void BulkCopy(DataSet _ds, ref SqlConnection _cn, ref SqlTransaction _tran)
        {
            try
            {
                foreach (DataTable dt in _ds.Tables)
                {
                    using (var bulk = new SqlBulkCopy(_cn, SqlBulkCopyOptions.Default, _tran))
                    {
                        if (dt.Rows.Count > 0)
                        {
                            var foundRow = _fieldsimport.Find(field => field.BookOrigen.Equals(dt.TableName));
                            if (foundRow != null)
                            {
                                bulk.DestinationTableName = foundRow.BookDestinoInterno;
                                if (foundRow.Detalle != null) foundRow.Detalle.ForEach(detail => bulk.ColumnMappings.Add(detail.FieldOrigen, detail.FieldDestino));
                                bulk.BulkCopyTimeout = 9999;

                                bulk.WriteToServer(dt);
                                if (!foundRow.BookOrigen.Contains(q.hf(1549601760))) _gmaestraDAL.GetFolio(foundRow.BookDestino, dt.Rows.Count + 1, ref _cn, ref _tran);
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
        /// Writes the whole table into a fixed destination using the caller's connection and
        /// transaction, which reaches the temporary table saveLog created just before in that same
        /// transaction.
        /// </summary>
        private void BulkCopyDR(DataTable _ds, SqlConnection _cn, SqlTransaction _tran)
        {
            try
            {
                using (var bulk = new SqlBulkCopy(_cn, SqlBulkCopyOptions.Default, _tran))
                {
                    bulk.DestinationTableName = q.hf(1549625167);
                    bulk.BulkCopyTimeout = 9999;
                    bulk.WriteToServer(_ds);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion save Log

        #region Books Adicionales

        /// <summary>
        /// Metodo para cargar la informacion de los libros adicionales ,que tienen parametros activados y que se puedan vizualizar.-
        /// </summary>
        /// <param name="_dsAditionals">
        /// El grupo de datos que previamente se cargual por medio de la funcion getXMLDC
        /// </param>
        /// <param name="ConnectionString">
        /// cadena de conexion con todo los datos que necesita para conectarse
        /// </param>
        /// <returns>
        /// El mensaje del proceso o la excepcion en la importacion</returns>
        public string ImportBooksAdicionales(DataSet _dsAditionals, string ConnectionString)
        {
            // Each row of a control table names an additional book, and books whose data table has
            // rows are processed on a fresh connection outside any import transaction. For each,
            // FillCampsAdicionales prepares the fields, InsertTable gets the de-duplicated rows,
            // and a formatted SQL call with the user's initials and the overwrite flag completes
            // it. A non-empty first cell of that result counts as an error. One book's failure is
            // appended to Message and the next book still runs.
            var Message = string.Empty;
            try
            {
                DataTable dtBookData;
                // The DataSet parameter hides the _dsAditionals field of the same name, and only
                // the parameter is used in this method.
                if (_dsAditionals != null && _dsAditionals.Tables != null && _dsAditionals.Tables.Count > 0 && _dsAditionals.Tables[q.hf(1549625177)] != null)
                {
                    foreach (DataRow DR_Book in _dsAditionals.Tables[q.hf(1549625177)].Rows)
                    {
                        var ClaveEnlace = DR_Book[q.hf(1549625532)].ToString();
                        // A control row naming a table missing from the DataSet throws here; the
                        // outer catch adds the message and the remaining books are skipped.
                        if ((_dsAditionals.Tables[DR_Book[q.hf(1549566778)].ToString()].Rows?.Count ?? 0) > 0)
                        {
                            var BooksConnection = new SqlConnection(ConnectionString);
                            try
                            {
                                BooksConnection.Open();

                                #region Campos Adicionales

                                FillCampsAdicionales(DR_Book[q.hf(1549566778)].ToString(), DR_Book[q.hf(1549625532)].ToString(), ref _dsAditionals, ref BooksConnection);

                                #endregion Campos Adicionales

                                string ImportedBook = CLS_SATProcess_DAL.InsertTable(GetPreviosData(DR_Book[q.hf(1549566778)].ToString(), ref _dsAditionals), ClaveEnlace, ref BooksConnection);
                                // InsertTable returns an empty string on success and the error
                                // text otherwise.
                                if (string.IsNullOrEmpty(ImportedBook))
                                {
                                    dtBookData = SqlHelper.ExecuteDatatable(string.Format(q.hf(1549625484), new object[] {
                                               q.hf(1549625550),
                                               gUsuario.Iniciales,
                                               DR_Book[q.hf(1549625532)].ToString(),
                                               DR_Book[q.hf(1549566778)].ToString(),
                                               DR_Book[q.hf(1549625378)].ToString(),
                                               DR_Book[q.hf(1549625399)].ToString(),
                                               DR_Book[q.hf(1549602442)] // Sobrescribir
                                    }
                                    ), BooksConnection);
                                    if (dtBookData != null && dtBookData.Rows.Count > 0 && dtBookData.Rows[0][0] != DBNull.Value && !string.IsNullOrEmpty(dtBookData.Rows[0][0].ToString()))
                                    {
                                        throw new Exception(dtBookData.Rows[0][0].ToString());
                                    }
                                }
                                else
                                {
                                    throw new Exception(ImportedBook);
                                }
                            }
                            catch (Exception ex)
                            {
                                Message += string.Format(q.hf(1549625351), ex.Message);
                            }
                            finally
                            {
                                // Each book's connection is closed whether that book succeeded or
                                // failed.
                                BooksConnection.Close();
                                BooksConnection.Dispose();
                            }
                        }
                    }
                    // The caller's DataSet is disposed once all books are processed.
                    _dsAditionals.Dispose();
                }
                return Message;
            }
            catch (Exception ex)
            {
                Message += ex.Message;
            }
            return Message;
        }

        #region Fill Campos Adicionales

        /// <summary>
        /// Cargar la informacion de los campos adicionales para los apendice
        /// </summary>
        /// <param name="ClaveBook">
        /// clave del libro adicional a evaluar
        /// </param>
        /// <param name="ClaveEnlace">
        /// clave del enlace adicional a evaluar
        /// </param>
        /// <param name="_dsAditionals">
        /// datos que fuciaron utilizados para el dataset
        /// </param>
        /// <param name="SqlConnection">
        /// conexion a la base de datos
        /// </param>
        private void FillCampsAdicionales(string ClaveBook, string ClaveEnlace, ref DataSet _dsAditionals, ref SqlConnection SqlConnection)
        {
            // Reads the book's template and walks the columns of that book's table. Each column
            // the template knows adds its field name to the field order, and for four groups of
            // field types also a formatted column definition. The definitions are joined and run
            // as one statement for ClaveEnlace, and the field order is written back into the
            // book's control row.
            var book = new CLS_Book();
            var template = new CLS_Template(book.GetBook(ClaveBook).TemplateId);
            if (template == null)
                return;
            var ListaRowData = new List<string>();
            var CamposConFormato = new List<string>();
            // Only six known books return columns; any other name yields null and the loop below
            // throws.
            var Columnas = GetBookColumns(ClaveBook, ref _dsAditionals);
            foreach (DataColumn column in Columnas)
            {
                if (template.Fields.Contains(column.ColumnName))
                {
                    var _field = template.Fields.GetField(column.ColumnName, 'E');
                    if (_field != null)
                    {
                        ListaRowData.Add(_field.FieldName);
                        // Types are compared in upper case. Fields of other types still enter the
                        // field order but get no definition.
                        var fieldType = _field.FieldType.ToUpper();
                        if (fieldType == q.hf(1549538696) || fieldType == q.hf(1549543075) || fieldType == q.hf(1549538716))
                        {
                            // A field of length 200 puts 200 into the definition; one of length
                            // 5000 is over 4000 and gets the fixed replacement instead.
                            CamposConFormato.Add(string.Format(q.hf(1549625354), _field.FieldName, _field.Length > 4000 ? q.hf(1549625442) : _field.Length.ToString()));
                        }
                        else if (fieldType == q.hf(1549537738))
                        {
                            CamposConFormato.Add(string.Format(q.hf(1549625448), _field.FieldName));
                        }
                        else if (fieldType == q.hf(1549543098))
                        {
                            CamposConFormato.Add(string.Format(q.hf(1549625464), _field.FieldName));
                        }
                        else if (fieldType == q.hf(1549543095))
                        {
                            CamposConFormato.Add(string.Format(q.hf(1549625431), _field.FieldName));
                        }
                    }
                }
            }
            SqlHelper.ExecuteNonQuery(string.Format(q.hf(1549625433), ClaveEnlace, string.Join(q.hf(1549558447), CamposConFormato)), SqlConnection);
            // Para Generar el Fields order
            _dsAditionals.Tables[q.hf(1549625177)].Rows.Find(ClaveBook).BeginEdit();
            // Rows.Find needs a primary key on the control table, and it returns null, so this
            // line fails, when ClaveBook is not in it.
            _dsAditionals.Tables[q.hf(1549625177)].Rows.Find(ClaveBook)[q.hf(1549625378)] = string.Join(q.hf(1549558447), ListaRowData);
            _dsAditionals.Tables[q.hf(1549625177)].Rows.Find(ClaveBook).EndEdit();
        }

        #endregion Fill Campos Adicionales

        #region Selet Distinct

        /// <summary>
        /// "Select Distinct" para cuando se manden varios registros de una sola clave de relasion en un array o dataset
        /// con multiples relaciones
        /// </summary>
        /// <param name="_Book">
        /// Nombre del libro paran la busqueda
        /// </param>
        /// <param name="_ds">
        /// donde estan los datos parass hacer la busqueda
        /// </param>
        /// <returns>
        /// un datatable con los datos sin repetir</returns>
        private DataTable GetPreviosData(string _Book, ref DataSet _ds)
        {
            // Returns the book's rows de-duplicated on its key columns: one column for four books,
            // two for two others. Any other book gets null, which is handed on to InsertTable as
            // is.
            var dt = _ds.Tables[_Book];
            if (_Book == q.hf(1549628085) || _Book == q.hf(1549556758))
            {
                return SelectDistinct(ref dt, new string[] { q.hf(1549547668) });
            }
            else if (_Book == q.hf(1549628043))
            {
                return SelectDistinct(ref dt, new string[] { q.hf(1549576920) });
            }
            else if (_Book == q.hf(1549628059))
            {
                return SelectDistinct(ref dt, new string[] { q.hf(1549538738) });
            }
            else if (_Book == q.hf(1549559535))
            {
                return SelectDistinct(ref dt, new string[] { q.hf(1549538738), q.hf(1549585222) });
            }
            else if (_Book == q.hf(1549628138))
            {
                return SelectDistinct(ref dt, new string[] { q.hf(1549538738), q.hf(1549625731) });
            }
            return null;
        }

        /// <summary>
        /// Metodo para aislar la informacion de los registros que se repiten
        /// </summary>
        /// <param name="dt">
        /// el datatable a evaluar
        /// </param>
        /// <param name="Columns">
        /// los campos por donde se va a tratar de aislar
        /// </param>
        /// <returns>
        /// el datatable con los datos aislados</returns>
        private DataTable SelectDistinct(ref DataTable dt, string[] Columns)
        {
            // ToTable(true, Columns) yields each distinct combination of the key columns. For each
            // one, a filter built from all key pairs selects the matching source rows and the
            // first is copied with all its columns. Rows (A,1), (A,2), (B,3) made distinct on the
            // first column give (A,1) and (B,3). Reassigning the ref parameter replaces only the
            // caller's local variable, not the DataSet's table.
            var Distincts = dt.DefaultView.ToTable(true, Columns);
            var ActualTable = new DataTable();

            foreach (DataColumn column in dt.Columns)
            {
                // The new table copies column names and types only, without keys or constraints.
                ActualTable.Columns.Add(new DataColumn(column.ColumnName, column.DataType));
            }
            foreach (DataRow dr in Distincts.Rows)
            {
                var keys = new List<string>();
                for (var i = 0; i < Columns.Length; i++)
                {
                    // dr[i] lines up with Columns[i] because ToTable returns the selected columns
                    // in that order.
                    keys.Add(string.Format(q.hf(1549625756), Columns[i], dr[i].ToString()));
                }

                // For each combination, the first source row in table order is the one imported.
                ActualTable.ImportRow(dt.Select(string.Join(q.hf(1549625836), keys))[0]);
            }
            dt = ActualTable;

            return dt;
        }

        private DataColumnCollection GetBookColumns(string _Book, ref DataSet _ds)
        {
            if (_Book == q.hf(1549628085))
            {
                return _ds.Tables[q.hf(1549628085)].Columns;
            }
            else if (_Book == q.hf(1549556758))
            {
                return _ds.Tables[q.hf(1549556758)].Columns;
            }
            else if (_Book == q.hf(1549628043))
            {
                return _ds.Tables[q.hf(1549628043)].Columns;
            }
            else if (_Book == q.hf(1549628059))
            {
                return _ds.Tables[q.hf(1549628059)].Columns;
            }
            else if (_Book == q.hf(1549559535))
            {
                return _ds.Tables[q.hf(1549559535)].Columns;
            }
            else if (_Book == q.hf(1549628138))
            {
                return _ds.Tables[q.hf(1549628138)].Columns;
            }
            return null;
        }

        #endregion Selet Distinct

        #endregion Books Adicionales

        #region Private Members

        /// <summary>
        /// Works as a lock across runs. A random pause of up to 10 seconds staggers runs that start
        /// together, then the loop keeps deleting an existing file. While another run holds it open
        /// the delete fails with IOException, and this run waits 10 seconds and tries again. Once
        /// the file is gone this run creates it and keeps the stream in _LockLogs; other errors,
        /// such as missing rights, propagate.
        /// </summary>
        private void CreateLogFile(string filepath)
        {
            try
            {
                Thread.Sleep(new Random().Next(10000));
                if (!Directory.Exists(Path.GetDirectoryName(filepath)))
                    Directory.CreateDirectory(Path.GetDirectoryName(filepath));
                while (File.Exists(filepath))
                {
                    // A file that no run holds open was left by a run that ended without deleting it.
                    try { File.Delete(filepath); } catch (IOException) { System.Threading.Thread.Sleep(10000); }
                }
                if (!File.Exists(filepath))
                {
                    // File.Create opens the file without sharing, so no other run can delete it
                    // while this stream stays open.
                    _LockLogs = File.Create(filepath);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The stream is disposed first because an open file cannot be deleted, and only then is
        /// the file removed.
        /// </summary>
        private void DeleteLogFile(string filepath)
        {
            try
            {
                _LockLogs?.Dispose();
                if (File.Exists(filepath)) File.Delete(filepath);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gives each ProsessInLots run an empty summary; with resume off, the previous table,
        /// possibly null, is kept.
        /// </summary>
        private void ClearResume()
        {
            if (_ResumeActive)
            {
                tblResumeImport = new DataTable();
            }
        }

        /// <summary>
        /// Devuelve la informacion obtenida de la importacion
        /// si y solo si ActiveResume es true en caso contrario
        /// Devuelve null
        /// </summary>
        /// <returns>el datatable que contiene la informacion obtenida de la importacion</returns>
        public DataTable GetResumenImport()
        {
            // Null until a run starts with ActiveResume true; afterwards it holds the rows merged
            // during the most recent such run.
            return tblResumeImport;
        }

        #endregion Private Members
    }
}
