/*
 * Loads CFD XML files from disk into a shared output DataSet one file at a time, then deletes each
 * source file, keeps it, or moves it to an errors folder. A caller builds the loader and makes
 * sure dsData and the UUID table exist, through the solicitud constructor or SetConfig. It then
 * calls SetConfigImport to fix the settings, the existence query and the errors folder, sets an
 * import message, and calls a Load overload. Each file is read and cleaned by ValidateXml; its
 * version attribute picks Load32, Load33 or Load40, which read the stamp UUID, ask ExisteCFDLoader
 * whether to go on, deserialize the model and hand both to a mapping routine. Errors are mostly
 * rethrown with a resource prefix and come back to Load(string), which retries on out-of-memory,
 * writes a text log and records the outcome through InsertLog.
 */
using CFDlibSerializer.Entities.Cfd32;
using CFDlibSerializer.Entities.Cfd33;
using LORVAVEX.CFD.Comprobantes.Models.ComplementoImpuestosLocales;
using LORVAVEX.MINETRA.Satelites.Guardata.Core.BusinessLayer;
using LORVAVEX.MINETRA.Satelites.Guardata.Core.EntityObjects;
using LORVAVEX.PROCNASA.BackgroundTask;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using cfdlibProc = LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess.CFDProcess.CLS_CFDProcess_DAL;
using CFDLib = LORVAVEX.CFD.Comprobantes;
using Resources = LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties.Resources;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATProcess.Importacion
{
    public partial class CLS_LoaderDataSet
    {
        #region Atributos
        /// <summary>
        /// Output DataSet that Load fills and returns. The solicitud constructor and SetConfig
        /// build it, but the parameterless constructor does not, so a loader made that way needs
        /// SetConfig before any Load or InsertLog.
        /// </summary>
        DataSet dsData;
        /// <summary>
        /// Built only by the parameterless constructor and handed out by GetDsAditionals, so it
        /// stays null on an instance made with the solicitud constructor.
        /// </summary>
        DataSet dsAditionals;
        List<CLS_AgrupacionesInfo> lstAgrups;
        CLS_AgrupacionesSAT_BAL bAgrups;
        CLS_ComConBAL bCompCon;
        List<CLS_CompConInfo> lstCompCon;
        CLS_LoaderQuerys lLoaderQuerys;
        string xmlContent;
        /// <summary>
        /// Collects an Id and UUID row for each comprobante found already stored while Overwrite is
        /// on. ExisteCFDLoader adds the rows, so the table must exist before the first such match.
        /// </summary>
        DataTable uuidsExistentes;
        /// <summary>
        /// Set by SetConfigImport. FolderErrorsDefault, KeepFiles, Overwrite and the six import
        /// flags steer every load, so it has to be set before any Load.
        /// </summary>
        CLS_LoaderSettings loaderSettings;

        /// <summary>
        /// Supplied only through SetImportMessage. Both list overloads of Load write its Title and
        /// Content first, so leaving it null makes them fail with the MsgErrLoad prefix.
        /// </summary>
        CLS_ImportMessage importMessage;
        /// <summary>
        /// Incremented once per path by the list overloads and never reset in this class, so it
        /// keeps counting across calls until a caller assigns Counter.
        /// </summary>
        int pCounter;
        /// <summary>
        /// Suffix counter for renaming duplicated tables and relations while ReadXml builds a
        /// temporary DataSet. Load32, Load33 and Load40 reset it to 0, but ValidateXml does not, so
        /// its parse continues from the value the previous file left.
        /// </summary>
        int iUniq;
        #endregion

        #region Constructor

        /// <summary>
        /// Prepares the output DataSet, the existing-UUID table and the agrupaciones and
        /// complemento-concepto lists; dsAditionals is left null.
        /// </summary>
        public CLS_LoaderDataSet(EntityObjects.SATWSProcess.CLS_SolicitudInfo WSSolicitud)
        {
            dsData = CLS_SchemaTables.StructureGenericDataset();
            bAgrups = new CLS_AgrupacionesSAT_BAL();
            lstAgrups = bAgrups.GetAgreupacionesDefault();
            bCompCon = new CLS_ComConBAL();
            lstCompCon = bCompCon.GetEntityObjects();
            uuidsExistentes = CLS_SchemaTables.UUIDExistentes();
        }

        /// <summary>
        /// Prepares the two lists and the additional DataSet, but neither dsData nor
        /// uuidsExistentes; SetConfig creates those two.
        /// </summary>
        public CLS_LoaderDataSet()
        {
            bAgrups = new CLS_AgrupacionesSAT_BAL();
            lstAgrups = bAgrups.GetAgreupacionesDefault();
            bCompCon = new CLS_ComConBAL();
            lstCompCon = bCompCon.GetEntityObjects();
            dsAditionals = CLS_SchemaTables.StructureAditionalsDataset();
        }
        #endregion

        #region Propiedades
        public string XmlContent { get => xmlContent; set => xmlContent = value; }

        public DataTable dtUUIDsExistentes { get => uuidsExistentes; set => uuidsExistentes = value; }

        public CLS_LoaderSettings LoaderSettings { get => loaderSettings; set => loaderSettings = value; }

        public CLS_ImportMessage ImportMessage { get => importMessage; }

        /// <summary>
        /// Internal setter, so the message object comes from the code that reports progress. The
        /// list overloads of Load read its Counter, Total and Progress for every progress line.
        /// </summary>
        internal void SetImportMessage(CLS_ImportMessage value) { importMessage = value; }

        /// <summary>
        /// The public setter is the only way to reset the running file count kept in pCounter.
        /// </summary>
        public int Counter { get => pCounter; set => pCounter = value; }
        #endregion

        #region Métodos Públicos

        /// <summary>
        /// Replaces dsData and uuidsExistentes with fresh structures, so rows loaded by earlier
        /// calls are no longer returned by Load.
        /// </summary>
        public void SetConfig(EntityObjects.SATWSProcess.CLS_SolicitudInfo WSSolicitud)
        {
            dsData = CLS_SchemaTables.StructureGenericDataset();
            uuidsExistentes = CLS_SchemaTables.UUIDExistentes();
        }

        /// <summary>
        /// Builds the settings from the individual flags with an empty RFCCompany, then runs the
        /// same setup steps as the overload that takes a settings object.
        /// </summary>
        public void SetConfigImport(ImportType _iType, bool _overwrite, string _fErrors, string _idSolicitud
            , bool _importClients, bool _importSuppliers, bool _importEmployees, bool _importProducts, bool _importProductSuppliers, bool _importProductEmployees, int _solicitudId, bool _keepFiles)
        {
            LoaderSettings = new CLS_LoaderSettings()
            {
                Overwrite = _overwrite
                ,
                Clients = _importClients
                ,
                Suppliers = _importSuppliers
                ,
                Employees = _importEmployees
                ,
                Products = _importProducts
                ,
                ProductSuppliers = _importProductSuppliers
                ,
                ProductEmployees = _importProductEmployees
                ,
                IdSolicitud = _idSolicitud
                ,
                SolicitudId = _solicitudId
                ,
                KeepFiles = _keepFiles
                ,
                RFCCompany = string.Empty
            };
            // SetupFilters must pick the UUID lookup and CreateFolderErrors must make the target
            // folder before any Load, because both are used for every file.
            SetupFilters();
            CreateFolderErrors();
        }
        /// <summary>
        /// The given object is used as is, so it must already carry FolderErrorsDefault, which
        /// CreateFolderErrors reads at once.
        /// </summary>
        public void SetConfigImport(CLS_LoaderSettings loaderSettings)
        {
            LoaderSettings = loaderSettings;
            SetupFilters();
            CreateFolderErrors();
        }

        /// <summary>
        /// Makes sure FolderErrorsDefault exists, since Load(string) moves failed files there. A
        /// null or empty path makes CreateDirectory throw out of SetConfigImport.
        /// </summary>
        void CreateFolderErrors()
        {
            //Creo la carpeta de errores de CFDs.
            if (!Directory.Exists(LoaderSettings.FolderErrorsDefault))
            {
                Directory.CreateDirectory(LoaderSettings.FolderErrorsDefault);
            }
        }
        /// <summary>
        /// Each enabled flag calls SetLoaderQuery, which replaces lLoaderQuerys. With several flags
        /// on, the last one in this order decides which table and field ExisteCFDLoader searches:
        /// Clients, Suppliers, Employees, Products, ProductSuppliers, ProductEmployees. Example:
        /// with Clients and Products both on, the ASMProductos query is used. With every flag off,
        /// lLoaderQuerys keeps its previous value, which is null on a new loader.
        /// </summary>
        void SetupFilters()
        {
            if (LoaderSettings.Clients)
            {
                SetLoaderQuery(ASMClientes.ConnString, ASMClientes.TableName, ASMClientes.FieldCode);
            }
            if (LoaderSettings.Suppliers)
            {
                SetLoaderQuery(ASMProveedores.ConnString, ASMProveedores.TableName, ASMProveedores.FieldCode);
            }

            if (LoaderSettings.Employees)
            {
                // Employees are matched on FieldWC, whereas every other source uses FieldCode.
                SetLoaderQuery(ASMEmpleados.ConnString, ASMEmpleados.TableName, ASMEmpleados.FieldWC);
            }
            if (LoaderSettings.Products)
            {
                SetLoaderQuery(ASMProductos.ConnString, ASMProductos.TableName, ASMProductos.FieldCode);
            }
            if (LoaderSettings.ProductSuppliers)
            {
                SetLoaderQuery(ASMProductosComprados.ConnString, ASMProductosComprados.TableName, ASMProductosComprados.FieldCode);
            }
            if (LoaderSettings.ProductEmployees)
            {
                SetLoaderQuery(ASMProductosUsados.ConnString, ASMProductosUsados.TableName, ASMProductosUsados.FieldCode);
            }
        }
        /// <summary>
        /// Public, so a caller can point the UUID lookup at any connection, table and field
        /// directly; the next SetupFilters run overwrites that choice.
        /// </summary>
        public void SetLoaderQuery(string _connectionString, string _tableName, string _fieldName)
        {
            lLoaderQuerys = new CLS_LoaderQuerys(_connectionString, _tableName, _fieldName);
        }

        /// <summary>
        /// Returns null on an instance built with the solicitud constructor.
        /// </summary>
        public DataSet GetDsAditionals()
        {
            return dsAditionals;
        }

        /// <summary>
        /// Processes the paths in order and returns the shared dsData, which still holds rows from
        /// earlier calls unless SetConfig reset it. A failure for one path is caught inside the
        /// loop, its path is written to the console and the loop moves on. Only a failure outside
        /// the loop, such as a null importMessage or a null xmlPaths, surfaces as an exception with
        /// the MsgErrLoad prefix.
        /// </summary>
        public DataSet Load(List<string> xmlPaths)
        {
            try
            {
                importMessage.Title = Resources.MsgImporting;
                // Integer halving: with 5 paths the half is 2, so the one-millisecond pause comes
                // after the second file. With one path the half is 0, which the counter never
                // equals because it is already 1 after its first increment.
                int __half = xmlPaths.Count / 2;
                int __counter = 0;
                foreach (string __path in xmlPaths)
                {
                    try
                    {
                        var fileName = Path.GetFileNameWithoutExtension(__path);
                        // Both counters grow once per file, but __counter starts at zero on each
                        // call while Counter keeps running across calls.
                        Counter++;
                        __counter++;
                        // The numbers shown come from ImportMessage's own Counter, Total and
                        // Progress, not from the two counters incremented just above.
                        importMessage.Content = string.Format("Cargando CFD {0} de {1} | {2:P2} | {3}", ImportMessage.Counter, ImportMessage.Total, ImportMessage.Progress, fileName);
                        System.Diagnostics.Trace.WriteLine(importMessage.Content + " " + System.DateTime.Now.ToString());
                        Load(__path);
                        if (__counter == __half)
                        {
                            Thread.Sleep(1);
                        }
                    }
                    catch (Exception)
                    {
                        // Load(string) catches the exceptions of its own try block and logs them,
                        // so what reaches here comes mainly from its finally block: a failed
                        // delete or move, or InsertLog.
                        Console.WriteLine(__path);
                    }
                }
                return dsData;
            }
            catch (Exception dal)
            {
                throw new Exception(Resources.MsgErrLoad + dal.Message);
            }
        }
        /// <summary>
        /// Runs the same loop as the other list overload, and also pushes each progress line
        /// through CallBack.FireEvent under the loadData step before the file is read. A null
        /// CallBack fails at the first FireEvent and comes back with the MsgErrLoad prefix.
        /// </summary>
        public DataSet Load(List<string> xmlPaths, CLS_BackgroundCallBack CallBack)
        {
            try
            {
                importMessage.Title = Resources.MsgImporting;
                CallBack.FireEvent(new CLS_BackgroundResponseInfo() { StepCustom = "loadData", MssgGral = Resources.LblImportando, MssgDet = Resources.MsgImporting });
                int __half = xmlPaths.Count / 2;
                int __counter = 0;
                foreach (string __path in xmlPaths)
                {
                    try
                    {
                        var fileName = Path.GetFileNameWithoutExtension(__path);
                        Counter++;
                        __counter++;
                        CallBack.FireEvent(new CLS_BackgroundResponseInfo() { StepCustom = "loadData", MssgGral = Resources.LblImportando, MssgDet = string.Format("Cargando CFD {0} de {1} | {2:P2} | {3}", ImportMessage.Counter, ImportMessage.Total, ImportMessage.Progress, fileName) });
                        importMessage.Content = string.Format("Cargando CFD {0} de {1} | {2:P2} | {3}", ImportMessage.Counter, ImportMessage.Total, ImportMessage.Progress, fileName);
                        System.Diagnostics.Trace.WriteLine(importMessage.Content + " " + System.DateTime.Now.ToString());
                        Load(__path);
                        if (__counter == __half)
                        {
                            Thread.Sleep(1);
                        }
                    }
                    catch (Exception)
                    {
                        Console.WriteLine(__path);
                    }
                }
                return dsData;
            }
            catch (Exception dal)
            {
                throw new Exception(Resources.MsgErrLoad + dal.Message);
            }
        }

        /// <summary>
        /// Loads a single file and returns dsData. Unlike the list overloads it needs no import
        /// message, and exceptions from the file handling reach the caller without a prefix.
        /// </summary>
        public DataSet LoadFile(string xmlPath)
        {
            Load(xmlPath);
            return dsData;
        }

        /// <summary>
        /// Reads, cleans and dispatches one file by version, then in the finally block handles the
        /// source file and records the outcome through InsertLog, whether the load worked or not.
        /// __exception is not cleared between attempts, and its final text becomes the logged
        /// message, which is empty when no error was caught.
        /// </summary>
        public void Load(string xmlPath)
        {
            string __exception = string.Empty;
            //Se define este contador para realizar este ciclo 3 veces de ser necesario.
            //Si un comprobante tarda mucho en cargar se repite hasta realizar 3 veces, luego se da de baja.
            int _cCont = 1;
            // _cCont counts attempts from 1 and only the out-of-memory paths advance it, so an
            // ordinary error or a success never uses the later attempts.
            int _cMax = 3;
            // Starts true, so a first attempt that succeeds or fails with an ordinary error runs
            // the file handling and then leaves the loop; only the out-of-memory branches can set
            // it to false.
            bool _break = true;
            var fileName = Path.GetFileName(xmlPath);
            while (_cCont <= _cMax)
            {
                try
                {
                    // Cleared first so a missing file leaves XmlContent empty rather than holding
                    // the previous file's text.
                    XmlContent = string.Empty;

                    if (!File.Exists(xmlPath))
                    {
                        throw new Exception(Resources.MsgErrXmlNoExist);
                    }

                    string _xml = File.ReadAllText(xmlPath, System.Text.Encoding.UTF8);
                    // XmlContent keeps the raw file text. ValidateXml then edits only the local
                    // _xml through ref, so the version check and Load32/33/40 work on the cleaned
                    // copy.
                    XmlContent = _xml;
                    // Errors inside ValidateXml come back with the MsgErrXmlInvalido prefix, so
                    // they land in the ordinary catch below and the file is moved to the errors
                    // folder.
                    if (!ValidateXml(ref _xml))
                    {
                        throw new Exception(Resources.MsgErrXmlMinErp);
                    }

                    // GetVersionXML returns one of the three version resources or an empty string,
                    // and anything else falls through to the unsupported-version throw.
                    string _version = GetVersionXML(_xml);
                    if (_version == Resources.VersionLoader32)
                    {
                        Load32(xmlPath, _xml);
                    }
                    else if (_version == Resources.VersionLoader33)
                    {
                        Load33(xmlPath, _xml);
                    }
                    else if (_version == Resources.VersionLogader40)
                    {
                        Load40(xmlPath, _xml);
                    }
                    else
                    {
                        throw new Exception(Resources.MsgErrVersionNoSoportada);
                    }
                }
                //Contralo la excepción de quedarme sin memoria para volverlo a procesar.
                catch (OutOfMemoryException oMemo)
                {
                    // On attempt 1 or 2, _break becomes false, so finally skips the file handling
                    // and the loop runs again. On attempt 3 it becomes true, so finally handles
                    // the file and logs, and the loop ends. This branch never sets __exception, so
                    // after three direct out-of-memory failures finally takes the empty-message
                    // path.
                    _break = _cCont == _cMax ? true : false;
                    _cCont++;
                }
                catch (Exception dAl)
                {
                    // The Load32/Load33/Load40 wrappers nest the original exception one level deep,
                    // or two when it comes from a method that wraps it too, so an out-of-memory
                    // error inside them is detected here and counts as a retry.
                    if (dAl.InnerException is OutOfMemoryException || dAl.InnerException?.InnerException is OutOfMemoryException)
                    {
                        _break = _cCont == _cMax ? true : false;
                        _cCont++;
                    }
                    // Kept for the finally block, where its text decides between deleting and
                    // moving the file, and also appended to the text log under TitleErrors.
                    __exception = dAl.Message;
                    saveLog(dAl.Message ?? string.Empty, Resources.TitleErrors);
                }
                finally
                {
                    // Runs only when the attempt loop is about to stop, so intermediate
                    // out-of-memory attempts neither touch the file nor call InsertLog.
                    if (_break)
                    {
                        if (File.Exists(xmlPath))
                        {
                            // Uses the file name with its extension, so the file keeps its name
                            // inside FolderErrorsDefault.
                            string _destFile = System.IO.Path.Combine(LoaderSettings.FolderErrorsDefault, fileName);

                            // Deletes a same-named file left by an earlier run, because File.Move
                            // in this form throws when the target already exists.
                            if (File.Exists(_destFile))
                            {
                                File.Delete(_destFile);
                            }

                            // Two outcomes count as handled, and the source is deleted unless
                            // KeepFiles: no error, or the MsgErrComple case, raised when
                            // ExisteCFDLoader refuses an already stored UUID without Overwrite.
                            // Any other error moves the file to the errors folder. Example: a file
                            // without a TimbreFiscalDigital table fails inside Load33 with a
                            // wrapped message and is moved.
                            if (string.IsNullOrEmpty(__exception) || __exception.Contains(Resources.MsgErrComple))
                            {
                                if (!LoaderSettings.KeepFiles)
                                {
                                    if (File.Exists(xmlPath))
                                        File.Delete(xmlPath);
                                }
                            }
                            else
                            {
                                if (File.Exists(xmlPath))
                                    File.Move(xmlPath, _destFile);
                            }

                            // Shrinks any message containing MsgErrComple, including the forms
                            // wrapped by Load32/33/40 with their prefixes, down to MsgErrComple
                            // alone, so every already-stored comprobante logs the same text.
                            if (!string.IsNullOrEmpty(__exception) && __exception.Contains(Resources.MsgErrComple))
                            {
                                if (__exception.Contains(Resources.MsgErrComple))
                                {
                                    __exception = Resources.MsgErrComple;
                                }
                                else
                                {
                                    __exception = string.Format(Resources.MsgErrValidacionXml, __exception, _destFile);
                                }
                            }
                        }
                        // Also called on success, with an empty __exception, and when the file is
                        // no longer on disk.
                        InsertLog(xmlPath, __exception);
                    }
                }

                // Without this the loop would run again for a file already handled; only the
                // out-of-memory branches leave _break false.
                if (_break) { break; }
            }
        }
        #endregion

        #region Métodos Privados

        /// <summary>
        /// Appends one line to a text file under ../log, resolved against the process working
        /// directory. Every error, including a failure to write the log itself, is swallowed, so
        /// logging never interrupts a load.
        /// </summary>
        public void saveLog(string Message, string type)
        {
            try
            {
                // The name combines the current day as dd-MM-yyyy with CONFIG.Username and
                // CONFIG.ProjectCode, giving one file per day, user and project.
                string logname = string.Format(@"{0}\{1}_{2}_{3}.txt", @"../log", System.DateTime.Now.ToString("dd-MM-yyyy"), LORVAVEX.PROCNASA.GLOBAL.CONFIG.Username, LORVAVEX.PROCNASA.GLOBAL.CONFIG.ProjectCode);

                if (!Directory.Exists(@"../log/"))
                {
                    Directory.CreateDirectory(@"../log/");
                }
                if (!File.Exists(logname))
                {
                    // Dispose releases the handle returned by File.Create at once, so AppendText
                    // can open the same file next.
                    File.Create(logname).Dispose();
                };
                StreamWriter writer = File.AppendText(logname);
                writer.Write(string.Format("{0} {1} Message: {2}",
                    DateTime.Now, type, Message));
                writer.WriteLine();
                writer.Flush();
                writer.Close();
            }
            catch (Exception) { }
        }


        /// <summary>
        /// Rewrites schema-location text, rejects "cfdi :Comprobante", strips the node GetFirmaNode
        /// finds and stray tags, then test-parses the result into a throwaway DataSet that must
        /// contain a comprobante table. It returns true or throws, every error is rethrown with the
        /// MsgErrXmlInvalido prefix, and the edited text reaches the caller through ref.
        /// </summary>
        private bool ValidateXml(ref string xmlString)
        {
            //schemaLocation="http://www.sat.gob.mx/cfd/3 http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv3.xsd"
            try
            {
                // Renames an xmlns:schemaLocation attribute to xsi:schemaLocation and shortens
                // every sitio_internet/cfd address to the plain cfd path.
                xmlString = xmlString.Replace("xmlns:schemaLocation", "xsi:schemaLocation").Replace("http://www.sat.gob.mx/sitio_internet/cfd", "http://www.sat.gob.mx/cfd");
                xmlString = xmlString.Replace("http://www.sat.gob.mx/cfd/3http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv3.xsd", "http://www.sat.gob.mx/cfd/3 http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv3.xsd");

                int i = 0;

                // After each match, i sits 18 characters past the match start, on the attribute's
                // '=', and the inserted text does not contain the search string. The next IndexOf
                // from i therefore moves past the handled match, so the loop visits each attribute
                // once.
                while (xmlString.IndexOf("xsi:schemaLocation=\"", i) != -1)
                {
                    i = xmlString.IndexOf("xsi:schemaLocation=\"", i) + 18;
                    xmlString = xmlString.Insert(i + 2, "http://www.sat.gob.mx/cfd/3http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv3.xsd");
                    xmlString = xmlString.Insert(i + 6, "http://www.sat.gob.mx/cfd/3http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv3.xsd");
                    xmlString = xmlString.Insert(i + 12, "http://www.sat.gob.mx/cfd/3http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv3.xsd");
                }

                //CASO: Cfds con espacios antes del ":" ,ej. cfdi :Compreobante
                if (xmlString.Contains("cfdi :Comprobante"))
                {
                    // Raised directly, before any parsing, and reaches the caller with the
                    // MsgErrXmlInvalido prefix.
                    throw new Exception("El CFD contiene espacios en las letra 'i' de Cfdi , ejemplo:cfdi :Comprobante");
                }

                //Quitamos la firma mal puesta.
                QuitarFirmaCFD(ref xmlString);
                // Works on the text QuitarFirmaCFD returned, which may now carry a tfd namespace
                // declaration added by GetFirmaNode.
                QuitarTagsMalFormados(ref xmlString);

                StringReader _sr = new StringReader(xmlString);

                DataSet dsTemp = new DataSet();

                /*
                 * Si hay nodos cuyo nombre corresponde a la misma tabla generada en el Data Set a partir del XML
                 * se cambia su nombre a la tabla para registro que no sea temporal. Esto ocurre cuando un comprobante
                 * contiene Conceptos, Impuestos, etc. En otras palabras, cuando en un
                 * comprobante hay mas de un nodo de concepto, impuesto, etc.
                 */
                dsTemp.Tables.CollectionChanging += new CollectionChangeEventHandler(dsValidation_CollectionChanging);
                // iUniq is not reset before this parse, so the suffixes given by the two handlers
                // continue from its current value.
                dsTemp.Relations.CollectionChanged += new CollectionChangeEventHandler(dsValidation_CollectionChanged);

                // DTD processing is prohibited, so a document with a DOCTYPE fails to parse here
                // and the file is rejected.
                dsTemp.ReadXml(new XmlTextReader(_sr) { DtdProcessing = DtdProcessing.Prohibit });

                // Either comprobante table name is enough; the parsed DataSet is discarded once
                // this check passes.
                if (!dsTemp.Tables.Contains(Resources.NameTableComprobante) && !dsTemp.Tables.Contains(Resources.NameTableComprobanteCFD40))
                {
                    throw new Exception(Resources.MsgErrXmlMinErp);
                }

                return true;
            }
            catch (Exception dal)
            {
                throw new Exception(Resources.MsgErrXmlInvalido + dal.Message);
            }
        }

        /// <summary>
        /// Este método elimina de la cadena contenida en ref xml, la etiqueta Firma de un Cfd correspondiente a la versión 3.3
        /// y de la versión 3.2, pero que en esta última la Firma del CFD se creó con algún valor.
        /// </summary>
        /// <param name="xml">Cadena que se evaluara para remover el nodo de la firma.</param>
        private static void QuitarFirmaCFD(ref string xml)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(xml))
                {
                    throw new Exception(Resources.MsgErrInformacionVacioNuloInvalido);
                }

                // GetFirmaNode parses its own copy of the text, so the node removed here and the
                // document written back belong to that copy, tfd declaration included. When no
                // node is found, xml stays unchanged.
                XmlNode firmaNode = GetFirmaNode(xml);

                if (firmaNode != null)
                {
                    XmlNode parentNode = firmaNode.ParentNode;
                    XmlDocument xmlDoc = parentNode.OwnerDocument;
                    parentNode.RemoveChild(firmaNode);

                    StringWriter sw = new StringWriter();
                    XmlTextWriter xtw = new XmlTextWriter(sw);
                    xmlDoc.WriteTo(xtw);
                    xml = sw.ToString();
                }
            }
            catch (Exception dAl)
            {
                throw new Exception(Resources.MsgErrNodoFirma + dAl.Message);
            }
        }


        /// <summary>
        /// Every error leaves this method with the MsgErrObtenerNodosXml prefix, which
        /// QuitarFirmaCFD wraps with MsgErrNodoFirma and ValidateXml with MsgErrXmlInvalido, so the
        /// final message carries all three prefixes.
        /// </summary>
        private static XmlNode GetFirmaNode(string xmlDoc)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(xmlDoc))
                {
                    throw new Exception(Resources.MsgErrContenidoXmlVacioOnulo);
                }

                //El XML que se usa para la consulta es xmlDoc pues XmlElement es un fragmento de XML y
                //no permite realizar algunos métodos a partir de este.
                if (!xmlDoc.Contains("xmlns:tfd="))
                    xmlDoc = xmlDoc.Replace(@"<tfd:TimbreFiscalDigital", @"<tfd:TimbreFiscalDigital xmlns:tfd=""http://www.sat.gob.mx/TimbreFiscalDigital""");

                // The tfd declaration is added only when the text contains none at all, so LoadXml
                // does not fail on an undeclared tfd prefix.
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.LoadXml(xmlDoc);
                }
                catch (Exception dal)
                {
                    throw new Exception(Resources.MsgErrConvertirXml + dal.Message);
                }

                // The loop below returns the first child of the root whose name contains
                // SufixComprobante and that has content. A root without child nodes throws
                // MsgErrSinNodos.
                if (doc != null && doc.DocumentElement != null)
                {
                    XmlElement xmlRoot = doc.DocumentElement;

                    if (xmlRoot != null && xmlRoot.ChildNodes != null && xmlRoot.ChildNodes.Count > 0)
                    {
                        foreach (XmlNode currentNode in xmlRoot.ChildNodes)
                        {
                            if (currentNode.Name.Contains(Resources.SufixComprobante) && currentNode.HasChildNodes)
                                return currentNode;
                        }
                    }
                    else
                    {
                        throw new Exception(Resources.MsgErrSinNodos);
                    }
                }

                return null;
            }
            catch (Exception dAl)
            {
                throw new Exception(Resources.MsgErrObtenerNodosXml + dAl.Message);
            }
        }

        /// <summary>
        /// Este método elimina de la cadena contenida en ref xml los nodos mal formados dentro del Comprobante
        /// y los nodos de esquema dentro de los ImpuestosLocales.
        /// </summary>
        /// <param name="xml">Cadena que se evaluara para remover los nodos mal formados.</param>
        /// <returns>True al terminar la revisión del documento.</returns>
        private static bool QuitarTagsMalFormados(ref string xml)
        {
            bool _result = false;
            try
            {
                if (string.IsNullOrWhiteSpace(xml))
                {
                    throw new Exception(Resources.MsgErrInformacionVacioNuloInvalido);
                }
                // Both constants hold the same text, so the two blocks below test the same
                // condition on each root child.
                const string v33 = "Comprobante";
                const string v40 = "Comprobante";
                const string impLocales = "ImpuestosLocales";

                XmlDocument doc = new XmlDocument();
                // A parse failure here is rethrown with the MsgErrNodoFirma prefix, the same
                // prefix QuitarFirmaCFD uses.
                doc.LoadXml(xml);

                //Get the documentElement ( Root ) node
                XmlElement oRootElem = doc.DocumentElement;
                if (oRootElem == null)
                {
                    throw new Exception(Resources.MsgErrSinNodos);
                }

                // When no root child qualifies, the document is still written back through
                // XmlTextWriter at the end.
                foreach (XmlNode current in oRootElem.ChildNodes)
                {
                    if (current.Name.ToString().Contains(v40) && current.HasChildNodes)
                    {
                        List<XmlNode> lstTemp = new List<XmlNode>();
                        foreach (XmlNode deepNode in current.ChildNodes)
                        {
                            // A grandchild whose upper-cased name contains COMPROBANTE ends the
                            // method at once with true, before the removals and before xml is
                            // rewritten. Any removals already made in doc for earlier root
                            // children are then lost, and the text stays as it came in.
                            if (deepNode.Name.ToString().ToUpper().Contains(v33.ToUpper()) || deepNode.Name.ToString().ToUpper().Contains(v40.ToUpper()))
                            {
                                _result = true;
                                return _result;
                            }
                            else if (!(deepNode.Name.ToString().ToUpper().Contains("CFDiA02:Comprobante".ToUpper())
                                || deepNode.Name.ToString().ToUpper().Contains("DocumentoDigital".ToUpper())
                                || deepNode.Name.ToString().ToUpper().Contains("CFD".ToUpper())
                                || deepNode.Name.ToString().ToUpper().Contains("cfdi:Comprobante".ToUpper())
                                || deepNode.Name.ToString().ToUpper().Contains("tfd:TimbreFiscalDigital".ToUpper())
                                || deepNode.Name.ToString().ToUpper().Contains("implocal:ImpuestosLocales".ToUpper())))
                            {
                                // A child is dropped unless its upper-cased name contains one of
                                // the listed tokens, and since CFD is one of them, any name
                                // containing CFD stays. Example: tfd:TimbreFiscalDigital and
                                // implocal:ImpuestosLocales stay, while Addenda, whitespace #text
                                // nodes and #comment nodes are removed.
                                lstTemp.Add(deepNode);
                            }
                        }
                        // Removal waits until the loop ends, because removing nodes from
                        // ChildNodes while enumerating it would disturb the enumeration.
                        lstTemp.ForEach((deepNode) => current.RemoveChild(deepNode));
                    }
                    if (current.Name.ToString().Contains(v33) && current.HasChildNodes)
                    {
                        foreach (XmlNode deepNode in current.ChildNodes)
                        {
                            if (deepNode.Name.ToString().ToUpper().Contains(impLocales.ToUpper()))
                            {
                                // ToList copies the children first, so RemoveChild inside the loop
                                // does not disturb the enumeration; only nodes whose name contains
                                // schemaLocation, in any case, are removed.
                                foreach (XmlNode _locales in deepNode.ChildNodes.Cast<XmlNode>().ToList())
                                {
                                    if (_locales.Name.ToString().ToUpper().Contains("schemaLocation".ToUpper())
                                        || _locales.Name.ToString().ToUpper().Contains("implocal:schemaLocation".ToUpper()))
                                    {
                                        deepNode.RemoveChild(_locales);

                                    }

                                }
                            }
                        }
                    }
                }

                // Reached only when no nested Comprobante stopped the method early; the edited
                // document replaces xml and the method reports true.
                StringWriter sw = new StringWriter();
                XmlTextWriter xtw = new XmlTextWriter(sw);
                doc.WriteTo(xtw);
                xml = sw.ToString();
                _result = true;
            }
            catch (Exception dAl)
            {
                throw new Exception(Resources.MsgErrNodoFirma + dAl.Message);
            }
            return _result;
        }

        /// <summary>
        /// Evento que cambia el nombre de la tabla del nuevo DataSet generado a partir del XML, siempre y
        /// cuanado el XML contenga un nodo cuyo nombre coincida con el nombre de una tabla (sin temporal)
        /// del DataSet, esto cuando existen mas de un nodo del mismo, por ejemplo, Concepto, Impuesto, etc.
        /// Este evento solo válida las tablas, el siguiente la relaciones.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dsValidation_CollectionChanging(object sender, CollectionChangeEventArgs e)
        {
            // Runs before each table is added to the collection. A table whose Prefix is exactly
            // DocumentoDigital gets the current iUniq appended, and the counter advances. Example:
            // with iUniq at 0, two such tables named A and B become A0 and B1.
            DataTable dTemp = (DataTable)e.Element;

            if (dTemp.Prefix.Equals("DocumentoDigital"))
            {
                dTemp.TableName += iUniq.ToString();
                iUniq++;
            }
        }

        /// <summary>
        ///  Evento que cambia el nombre de la tabla child de la relación del nuevo DataSet generado a partir
        ///  del XML, siempre y cuanado el XML contenga un nodo cuyo nombre coincida con el nombre de la tabla
        ///  del DataSet (sin temporal), esto cuando existen mas de un nodo del mismo, por ejemplo, Impuesto,
        ///  Addenda, etc.
        ///  Este evento solo válida las relaciones, el anterior las tablas.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dsValidation_CollectionChanged(object sender, EventArgs e)
        {
            // Runs after each relation is added. When its child table is named exactly
            // Complemento, the table and the relation both get the current iUniq suffix. Example:
            // with iUniq at 2, the table becomes Complemento2 and the relation name gains the same
            // 2. Both handlers advance the shared iUniq, so within one parse no number is given
            // out twice.
            DataRelation relation = (DataRelation)((CollectionChangeEventArgs)e).Element;
            if (relation.ChildTable.TableName.Equals("Complemento"))
            {
                relation.ChildTable.TableName = relation.ChildTable.TableName + iUniq.ToString();
                relation.RelationName = relation.RelationName + iUniq.ToString();
                iUniq++;
            }
        }

        /// <summary>
        /// The version comes from the Version (3.3, 4.0) or version (3.2) attribute of the root. Any other value gives an
        /// empty string, which the caller rejects as unsupported.
        /// </summary>
        private string GetVersionXML(string xml)
        {
            string version = string.Empty;

            #region Validar version
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            // The capitalised Version attribute wins whenever it exists, even when empty; the
            // lower-case version attribute is read only when it is absent, and GetAttribute yields
            // an empty string when that is missing too.
            string _atributo = doc.DocumentElement.HasAttribute("Version") ? doc.DocumentElement.GetAttribute("Version") : doc.DocumentElement.GetAttribute("version");

            if (_atributo == Resources.VersionLoader32)
                return Resources.VersionLoader32;

            if (_atributo == Resources.VersionLoader33)
                return Resources.VersionLoader33;

            if (_atributo == Resources.VersionLogader40)
                return Resources.VersionLogader40;
            #endregion

            return version;
        }

        /// <summary>
        /// Appends a failure row to the results table of dsData. The success, result and status
        /// columns get 0, Fallos gets 1, the path, XML, exception text and description go into
        /// their columns, and the current login and time are stamped. Example: with 4 rows already
        /// present, the new row gets Id 5. Any error, such as a missing results table or column, is
        /// rethrown with the MsgErrContenerInformacionErrorLog prefix.
        /// </summary>
        private void InsertLog(string xmlPath, string xml, string _exception, string description)
        {
            try
            {
                int __id = dsData.Tables[Resources.TableResultados].Rows.Count + 1;
                DataRow log = dsData.Tables[Resources.TableResultados].NewRow();

                log[Resources.COLSuccesufl] = 0;
                log[Resources.COLIdUsuario] = DBNull.Value;
                log[Resources.COLFechaUsuario] = System.DateTime.Now;
                log["IdClienteEmpresa"] = DBNull.Value;
                log[Resources.COLUsuarioUsuario] = LORVAVEX.PROCNASA.GLOBAL.gUsuario.Login;
                log["IdProveedorEmpresa"] = DBNull.Value;
                log["IdIntermediarioEmpresa"] = DBNull.Value;
                log[Resources.COLResultado] = 0;
                log[Resources.COLEstatus] = 0;
                log[Resources.COLFallos] = 1;
                log[Resources.COLId] = __id;
                log[Resources.COLRuta] = xmlPath;
                log[Resources.COLXML] = xml;
                // The exception text is stored in the column named by COLAddenda.
                log[Resources.COLAddenda] = _exception;
                log[Resources.COLDescripcion] = description;
                // NewRow only creates the row, so it joins the table only here, after every column
                // has been set.
                log.Table.Rows.Add(log);
            }
            catch (Exception dAl)
            {
                throw new Exception(Resources.MsgErrContenerInformacionErrorLog + dAl.Message);
            }
        }
        /// <summary>
        /// UUID of the comprobante being loaded. Load32, Load33 and Load40 write it before the
        /// existence check, so it still holds that file's UUID when the check refuses it.
        /// </summary>
        string comprobanteUUID;
        /// <summary>
        /// Parses the cleaned text into a fresh temporary DataSet and takes the UUID from the first
        /// TimbreFiscalDigital row, letting ExisteCFDLoader decide whether to go on. It then
        /// deserializes the Cfd32 model from the file on disk and maps both. Errors are rethrown
        /// with the MsgErrValidacionXml prefix and the original as inner exception, which is how
        /// Load(string) detects an out-of-memory error.
        /// </summary>
        private void Load32(string xmlPath, string xml)
        {
            try
            {
                DataSet dsTemp = new DataSet();

                /*
                 * Si hay nodos cuyo nombre corresponde a la misma tabla generada en el Data Set a partir del XML
                 * se cambia su nombre a la tabla para registro que no sea temporal. Esto ocurre cuando un comprobante
                 * contiene Conceptos, Impuestos, etc. En otras palabras, cuando en un
                 * comprobante hay mas de un nodo de concepto, impuesto, etc.
                 */
                iUniq = 0;
                // iUniq is reset before the handlers are attached, so the suffixes for this file
                // start at 0.
                dsTemp.Tables.CollectionChanging += new CollectionChangeEventHandler(dsValidation_CollectionChanging);
                dsTemp.Relations.CollectionChanged += new CollectionChangeEventHandler(dsValidation_CollectionChanged);

                dsTemp.ReadXml(new XmlTextReader(new StringReader(xml)) { DtdProcessing = DtdProcessing.Prohibit });

                // Throws when the TimbreFiscalDigital table is absent or has no rows, which the
                // catch wraps, so a file without that node cannot be loaded.
                comprobanteUUID = dsTemp.Tables[Resources.TableTimbreFiscalDigital].Rows[0][Resources.COLIdTimbreEmisor].ToString();
                if (!ExisteCFDLoader(dsTemp.Tables[Resources.TableTimbreFiscalDigital].Rows[0][Resources.COLIdTimbreEmisor].ToString()))
                {
                    throw new Exception(Resources.MsgErrComple);
                }

                // The model is read from the file path, not from the cleaned text, so the edits
                // made by ValidateXml affect only dsTemp.
                CFDlibSerializer.Entities.Cfd32.Comprobante CFDComprobante = CFDlibSerializer.Entities.Cfd32.Comprobante.LoadFromFile(xmlPath);

                MapsDataSetComprobante32(dsTemp, CFDComprobante, xml, xmlPath);
            }
            catch (Exception dAl)
            {
                throw new Exception(Resources.MsgErrValidacionXml + dAl.Message, dAl);
            }
        }

        /// <summary>
        /// Follows the same flow as Load32, with the Cfd33 model and MapsDataSetComprobante as the
        /// mapper.
        /// </summary>
        private void Load33(string xmlPath, string xml)
        {
            try
            {
                DataSet dsTemp = new DataSet();

                /*
                 * Si hay nodos cuyo nombre corresponde a la misma tabla generada en el Data Set a partir del XML
                 * se cambia su nombre a la tabla para registro que no sea temporal. Esto ocurre cuando un comprobante
                 * contiene Conceptos, Impuestos, etc. En otras palabras, cuando en un
                 * comprobante hay mas de un nodo de concepto, impuesto, etc.
                 */
                iUniq = 0;
                dsTemp.Tables.CollectionChanging += new CollectionChangeEventHandler(dsValidation_CollectionChanging);
                dsTemp.Relations.CollectionChanged += new CollectionChangeEventHandler(dsValidation_CollectionChanged);

                dsTemp.ReadXml(new XmlTextReader(new StringReader(xml)) { DtdProcessing = DtdProcessing.Prohibit });

                comprobanteUUID = dsTemp.Tables[Resources.TableTimbreFiscalDigital].Rows[0][Resources.COLIdTimbreEmisor].ToString();
                if (!ExisteCFDLoader(dsTemp.Tables[Resources.TableTimbreFiscalDigital].Rows[0][Resources.COLIdTimbreEmisor].ToString()))
                {
                    throw new Exception(Resources.MsgErrComple);
                }

                CFDlibSerializer.Entities.Cfd33.Comprobante CFDComprobante = CFDlibSerializer.Entities.Cfd33.Comprobante.LoadFromFile(xmlPath);

                MapsDataSetComprobante(dsTemp, CFDComprobante, xml, xmlPath);
            }
            catch (Exception dAl)
            {
                throw new Exception(Resources.MsgErrValidacionXml + dAl.Message, dAl);
            }
        }
        /// <summary>
        /// Follows the same flow as Load32, with the Cfd40 model read by
        /// Serializer.V40.DeserializeFromFile from the file on disk and mapped by
        /// MapsDataSetComprobante40.
        /// </summary>
        private void Load40(string xmlPath, string xml)
        {
            try
            {
                DataSet dsTemp = new DataSet();

                /*
                 * Si hay nodos cuyo nombre corresponde a la misma tabla generada en el Data Set a partir del XML
                 * se cambia su nombre a la tabla para registro que no sea temporal. Esto ocurre cuando un comprobante
                 * contiene Conceptos, Impuestos, etc. En otras palabras, cuando en un
                 * comprobante hay mas de un nodo de concepto, impuesto, etc.
                 */
                iUniq = 0;
                dsTemp.Tables.CollectionChanging += new CollectionChangeEventHandler(dsValidation_CollectionChanging);
                dsTemp.Relations.CollectionChanged += new CollectionChangeEventHandler(dsValidation_CollectionChanged);

                dsTemp.ReadXml(new XmlTextReader(new StringReader(xml)) { DtdProcessing = DtdProcessing.Prohibit });

                comprobanteUUID = dsTemp.Tables[Resources.TableTimbreFiscalDigital].Rows[0][Resources.COLIdTimbreEmisor].ToString();
                if (!ExisteCFDLoader(dsTemp.Tables[Resources.TableTimbreFiscalDigital].Rows[0][Resources.COLIdTimbreEmisor].ToString()))
                {
                    throw new Exception(Resources.MsgErrComple);
                }

                CFDlibSerializer.Entities.Cfd40.Comprobante CFDComprobante = new CFDlibSerializer.Entities.Cfd40.Comprobante();
                CFDComprobante = CFDlibSerializer.Serializer.V40.DeserializeFromFile(xmlPath);

                MapsDataSetComprobante40(dsTemp, CFDComprobante, xml, xmlPath);
            }
            catch (Exception dAl)
            {
                throw new Exception(Resources.MsgErrValidacionXml + dAl.Message, dAl);
            }
        }
        /// <summary>
        /// Returns true when the comprobante should be loaded: when GetIdByUUID finds no record,
        /// that is a result of 0 or less, or when it finds one and Overwrite is on. In the second
        /// case the found Id and UUID are added to uuidsExistentes. A found record without
        /// Overwrite gives false, which the callers turn into MsgErrComple. It needs lLoaderQuerys
        /// from SetupFilters, and errors come back as a new Exception carrying only the message.
        /// </summary>
        bool ExisteCFDLoader(string UUID)
        {
            try
            {
                bool _result = false;
                //Validamos la existencia del comprobante
                int _existe = lLoaderQuerys.GetIdByUUID(UUID);
                if (_existe > 0)
                {
                    if (LoaderSettings.Overwrite) //Cancelar el registro existente, y capturar el nuevo
                    {
                        _result = true;
                        DataRow _row = uuidsExistentes.NewRow();
                        _row[Resources.COLId] = _existe;
                        _row[Resources.COLUUID] = UUID;
                        uuidsExistentes.Rows.Add(_row);
                    }
                    else //No continuar sobreescribiendo el comprobante
                    {
                        _result = false;
                    }
                }
                else
                {
                    _result = true;
                }

                return _result;
            }
            catch (Exception dAl)
            {
                throw new Exception(dAl.Message);
            }
        }
        #endregion

        #region Mapeo del Comprobante CFD
        /// <summary>
        /// Runs the mapping steps for one Cfd32 comprobante in a fixed order, each later step using
        /// the ids returned by the first two. __CurrentStep records how far it got, so the catch
        /// can hand the ids and the step to MapsDataSetLogFailedRow before rethrowing with the
        /// LblErrComprobante prefix and the original inner exception.
        /// </summary>
        private void MapsDataSetComprobante32(DataSet dsTemp
            , CFDlibSerializer.Entities.Cfd32.Comprobante CFDmodel, string xml, string xmlpath)
        {
            int _idComprobante = 0;
            int _idConceptos = 0;
            // The step values set are 0, 1, 3, 4, 5, 6, 7, 8, 11 and 13, and a failure leaves the
            // value set after the last completed step. Example: a failure in
            // MapsDataSetConceptosImp32 leaves 7.
            int __CurrentStep = 0;
            try
            {
                #region Mapear tablas.

                _idComprobante = 0;
                _idConceptos = 0;
                __CurrentStep = 0;

                _idComprobante = MapsDataSetComprobante32(CFDmodel, dsTemp, xml);
                __CurrentStep = 1;

                // Returns a single concept id, which the customs-information step receives; the
                // predial step takes the comprobante id instead.
                _idConceptos = MapsDataSetConceptos32(CFDmodel, dsTemp, _idComprobante);
                __CurrentStep = 3;

                MapsDataSetConceptosInformacionAduanera32(CFDmodel, _idConceptos);
                __CurrentStep = 4;

                MapsDataSetConceptosCuentaPredial32(CFDmodel, _idComprobante);
                __CurrentStep = 5;

                MapsDataSetConceptosComplementos32(xmlpath, _idComprobante);
                __CurrentStep = 6;

                MapsDataSetConceptosComplementosParcial32(xmlpath, _idComprobante);
                __CurrentStep = 7;

                MapsDataSetConceptosImp32(CFDmodel, _idComprobante);
                __CurrentStep = 8;

                MapsDataSetComprobanteImp32(xmlpath, CFDmodel, null, null, _idComprobante, _idConceptos, dsTemp);
                __CurrentStep = 11;

                // Needs Complemento and its Any list; a null Complemento or Any throws here, and
                // the catch logs step 11.
                LoadImpuestoLocales(CFDmodel.Complemento.Any.ToList(), _idComprobante);
                __CurrentStep = 13;

                #endregion

                // Reads COLintIDRegistro from whatever row is last in the results table at this
                // point; an empty table gives index -1, which throws and is logged with step 13.
                string _cveSolicitud = dsData.Tables[Resources.TableResultados].Rows[dsData.Tables[Resources.TableResultados].Rows.Count - 1][Resources.COLintIDRegistro].ToString();

                // The optional mappings follow the same flag order as SetupFilters and all receive
                // the same key.
                if (LoaderSettings.Clients)
                {
                    MapsDataSetReceptorComprobante(CFDmodel, _cveSolicitud);
                }
                if (LoaderSettings.Suppliers)
                {
                    MapsDataSetEmisorComprobante(CFDmodel, _cveSolicitud);
                }
                if (LoaderSettings.Employees)
                {
                    MapsDataSetNominaComprobante(dsTemp, CFDmodel, _cveSolicitud);
                }
                if (LoaderSettings.Products)
                {
                    MapsDataSetConceptosVenta(CFDmodel, _cveSolicitud);
                }
                if (LoaderSettings.ProductSuppliers)
                {
                    MapsDataSetConceptosCompra(CFDmodel, _cveSolicitud);
                }
                if (LoaderSettings.ProductEmployees)
                {
                    MapsDataSetConceptosNomina(dsTemp, CFDmodel, _cveSolicitud);
                }
            }
            catch (Exception _Exc)
            {
                // Passes the ids of the steps that completed; ids of steps that never ran are
                // still 0.
                MapsDataSetLogFailedRow(_idComprobante, _idConceptos, __CurrentStep, false);
                throw new Exception(Resources.LblErrComprobante + _Exc.Message, _Exc);
            }
        }

        #endregion
    }
}
