/*
 * Runs one command-line job whose space-separated arguments carry a login, a password, an option
 * key and that option's own values. ExecuteOption stores the execution folder and calls Login.
 * Login loads the shared static configuration when needed, checks the database and the user, and
 * splits the option and its values into OptionKey and ParameterList. The switch then picks one of
 * five options. Each branch first lets SetDatabaseConnectionParameters rebuild the global
 * connection strings from a project id found among the values, then runs one download or import
 * process. The process stores a pipe-separated result that CreateResponse turns into a Response
 * whose Data is a one-row DataSet in XML, and any exception caught in ExecuteOption becomes a
 * failure Response instead.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Classes
{
    public class CLS_Execute
    {
        #region Members

        /// <summary>
        /// Option token read from the third argument by Login; the switch in ExecuteOption matches
        /// it against "-pd", "-de", "-x", "-pi" and "-pxm".
        /// </summary>
        private string _optionKey;
        /// <summary>
        /// Values after the option token, in their original order. Login assigns it only when a
        /// fourth token exists, so on a new instance it stays null when none is given. A process
        /// method that indexes it then throws, and ExecuteOption reports that exception.
        /// </summary>
        private List<string> _Parameters;

        /// <summary>
        /// Folder given to ExecuteOption. It is passed on to the download processes, and
        /// PerformIportarXMLManual uses it to resolve a relative error path.
        /// </summary>
        private string _executionPath;
        /// <summary>
        /// Result returned by ExecuteOption. It starts as an empty Response and is replaced either
        /// by a process method on success or by the failure branch of ExecuteOption.
        /// </summary>
        private LORVAVEX.PROCNASA.BusinessLayer.CLS_ServerZeroClient.Response _response = new LORVAVEX.PROCNASA.BusinessLayer.CLS_ServerZeroClient.Response();
        /// <summary>
        /// First pipe-separated field of every result string, and so the cColumna1 value in the
        /// response XML. It stays "1", independent of the Id passed to ExecuteOption.
        /// </summary>
        private string _Id = "1";
        /// <summary>
        /// Configuration path last given to Login. Login also passes it to CLS_Config99 when it has
        /// to build the global configuration.
        /// </summary>
        private string _path = string.Empty;

        #endregion

        #region Default Constructor

        /// <summary>
        /// No setup happens here; ExecuteOption fills the fields before any process runs.
        /// </summary>
        public CLS_Execute()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Set by Login from the third token and read by the switch in ExecuteOption.
        /// </summary>
        public string OptionKey
        {
            get { return _optionKey; }
            set { _optionKey = value; }
        }

        /// <summary>
        /// Tokens from the fourth onward. SetDatabaseConnectionParameters searches it for the
        /// project token, and the process methods read their values from it by position.
        /// </summary>
        public List<string> ParameterList
        {
            get { return _Parameters; }
            set { _Parameters = value; }
        }

        #endregion

        #region Main Method

        /// <summary>
        /// Read by the download processes and by the manual import; it is null until ExecuteOption
        /// sets it.
        /// </summary>
        private string ExecutionPath()
        {
            return _executionPath;
        }
        /// <summary>
        /// ExecuteOption calls this before Login, so the folder is known before any option runs.
        /// </summary>
        private void ExecutionPath(string p)
        {
            _executionPath = p;
        }

        /// <summary>
        /// Returns an empty string when the configuration, the connection and the credentials pass
        /// and an option token is present; any other return value is a message for the caller.
        /// Exceptions are not passed on but returned as their message. Example: tokens user, pass,
        /// -x, 17 give OptionKey "-x" and ParameterList [17]. Tokens user, pass stop with the
        /// missing-option message, but only after gUsuario has been set.
        /// </summary>
        public string Login(string[] Parameters, string Path)
        {
            try
            {
                _path = Path;

                // The global configuration is built only once. When it already has a system
                // connection string, that string is reused, including one that an earlier
                // SetDatabaseConnectionParameters call built for a project.
                if (LORVAVEX.PROCNASA.GLOBAL.CONFIG == null || string.IsNullOrEmpty(LORVAVEX.PROCNASA.GLOBAL.CONFIG.SystemConnectionString))
                {
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG = new PROCNASA.BusinessLayer.CLS_Config99("", Path);
                    // Read loads the stored settings. The lines after it copy the connection
                    // strings into the CONN_STRING fields with the same mapping
                    // SetDatabaseConnectionParameters uses: SIST from Estuder, PASS from Pass,
                    // BOOK from System.
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.Read();
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.CONN_STRING_SIST = LORVAVEX.PROCNASA.GLOBAL.CONFIG.EstuderConnectionString;
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.CONN_STRING_PASS = LORVAVEX.PROCNASA.GLOBAL.CONFIG.PassConnectionString;
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.CONN_STRING_BOOK = LORVAVEX.PROCNASA.GLOBAL.CONFIG.SystemConnectionString;
                    // Login sets this to "~"; a later project selection in
                    // SetDatabaseConnectionParameters sets it to "000001".
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.CLAVE_SISTEMA = "~";
                }

                //Revisar que el proyecto acepte la coneccion
                if (!LORVAVEX.PROCNASA.DataAccess.SqlHelper.VerifyDatabaseConnection(LORVAVEX.PROCNASA.GLOBAL.CONFIG.SystemConnectionString))
                {
                    // Returned as a message rather than thrown. ExecuteOption then throws it, so
                    // the caller gets a failure response naming the project from the
                    // configuration.
                    return string.Format("No es posible realizar la conexión con la configuración del proyecto {0}",
                        LORVAVEX.PROCNASA.GLOBAL.CONFIG.ProjectName);
                }

                //Primer parámetro es el usuario y segundo es el pass
                if (Parameters.Length > 1)
                {
                    // Both tokens are required, and ExistUsuario_ compares them with the user
                    // table. An error inside it is thrown, caught by this method's catch and
                    // returned as its message.
                    if (ExistUsuario_(Parameters[0], Parameters[1]))
                    {
                        // The matching user record is stored in the global gUsuario, which every
                        // later step of the process shares.
                        PROCNASA.GLOBAL.gUsuario = PROCNASA.Classes.CLS_USUARIO.GetUsuaurioByLogin_(Parameters[0]);
                    }
                    else
                    {
                        return "El login o la contraseña no son correctos.";
                    }
                }
                else
                {
                    return "No se ingresó el usuario y la contraseña.";
                }

                //El tercer parámetro es la operación a realizar
                if (Parameters.Length > 2)
                {
                    // Login only checks that the token exists; whether it names a known option is
                    // decided by the switch in ExecuteOption.
                    OptionKey = Parameters[2];
                }
                else
                {
                    return "No se ingresó la opcion a realizar.";
                }

                //Los demás pametros dependen de la operación
                if (Parameters.Length > 3)
                {
                    // A fresh list is built on each call, so values from an earlier call are
                    // replaced whenever at least one option value is given.
                    ParameterList = new List<string>();
                    for (int i = 3; i < Parameters.Length; i++)
                    {
                        ParameterList.Add(Parameters[i]);
                    }
                }

                // The empty string is the success signal that ExecuteOption tests with
                // IsNullOrEmpty.
                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Checks a login and password pair against CNF_USUARIO over the password connection
        /// string. The password first goes through Funciones.Codifica_, so the table is compared
        /// with its encoded form. EscapeSql doubles the quotes in both values before they are
        /// placed in the query text. Returns true when at least one row matches, and false for no
        /// rows or a null table.
        /// </summary>
        public bool ExistUsuario_( string cLOGIN, string cPASS)
        {
            try
            {
                DataTable dt = PROCNASA.DataAccess.SqlHelper.ExecuteDatatable(
                  string.Format("SELECT * from CNF_USUARIO where cLOGIN= '{0}' AND cPASS = '{1}'", EscapeSql(cLOGIN), EscapeSql(PROCNASA.Funciones.Codifica_(cPASS))),
                  LORVAVEX.PROCNASA.GLOBAL.CONFIG.PassConnectionString);
                if (dt != null && dt.Rows.Count > 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any failure during the query is rethrown with a Spanish prefix plus the original
                // message; the original exception is not attached as inner exception.
                throw new Exception(String.Format("Ocurrió un error al tratar de validar los datos.\n\n {0}", ex.Message));
            }
            return false;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside the quoted SQL literal: a'b becomes
        /// a''b, which SQL reads back as a'b. Null is returned as null, which string.Format writes
        /// as an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Entry point for one job. Id is forwarded to the processes that take it, args is the
        /// whole argument line, and path is the execution folder. Returns the Response object,
        /// typed as object, both on success and when the catch builds a failure response.
        /// </summary>
        public object ExecuteOption(string Id, string args, string path)
        {
            try
            {
                // Split on single spaces: "user pass -x 17" gives four tokens. Two spaces in a row
                // give an empty token, and a quoted value containing spaces is cut apart;
                // PerformIportarXMLManual re-reads args itself to recover such a quoted folder.
                string[] Parameters = args.Split(' ');
                ExecutionPath(path);
                // A non-empty message means Login failed. Throwing it routes the message into the
                // failure response built in the catch.
                string s = Login(Parameters, path);
                if (!string.IsNullOrEmpty(s))
                {                    
                    throw new Exception(s);
                }

                // Every branch calls SetDatabaseConnectionParameters before the process, so a
                // project token among the values can switch the global connection strings first. A
                // process that succeeds overwrites _response; one that fails throws, and its
                // message reaches the catch below.
                switch (OptionKey)
                {
                    case "-pd":     SetDatabaseConnectionParameters(ParameterList); ExecuteDescargaCFDIS(Id); //Programar
                        break;
                    case "-de":     SetDatabaseConnectionParameters(ParameterList); ExecuteEnvioSolicitud(Id);  //Descargar automático de días pendientes
                        break;
                    case "-x":      SetDatabaseConnectionParameters(ParameterList); descargarXML();//Descargar XML
                        break;
                    case "-pi":     SetDatabaseConnectionParameters(ParameterList); ImportarCFDIS();//importar CFDI
                        break;
                    case "-pxm":    SetDatabaseConnectionParameters(ParameterList); PerformIportarXMLManual(Id, ParameterList, args);//Importar Manual
                        break;
                    default:
                        // An unknown or empty option token ends here and becomes a failure
                        // response naming the token.
                        throw new Exception(string.Format("La opción <<{0}>> no existe. Por favor valide las opciones del programa.", OptionKey));
                }

                return _response;
            }
            catch (Exception ex)
            {
                // Failure result: the second field is the formatted bool "False", so
                // CreateResponse sets OK to false, and the third field, the exception message,
                // becomes Description.
                this._response = CreateResponse(string.Format("{0}|{1}|{2}|A|||||'EL PROCESO FINALIZO SIN ERRORES.'|", _Id, false, ex.Message));
                return _response;
            }
        }        

        /// <summary>
        /// Turns a pipe-separated result into a Response. Field 1 gives OK and field 2 gives
        /// Description, and fields 0 to 9 are stored as one row of string columns whose XML goes
        /// into Data. Example: the success format "1|True|msg|A|||||'...'|" splits into exactly ten
        /// fields, the last one empty. With fewer than ten fields the Response is returned with its
        /// defaults.
        /// </summary>
        private LORVAVEX.PROCNASA.BusinessLayer.CLS_ServerZeroClient.Response CreateResponse(string ResultString)
        {
            int i;
            LORVAVEX.PROCNASA.BusinessLayer.CLS_ServerZeroClient.Response Res = new PROCNASA.BusinessLayer.CLS_ServerZeroClient.Response();

            try
            {
                string[] StringResArray = ResultString.Split('|');
                if (StringResArray.Length >= 10)
                {
                    // Compared case-insensitively with "true", so the "True" produced by
                    // formatting a bool counts and any other text gives false. A message
                    // containing a pipe shifts the later fields and cuts Description at that pipe.
                    Res.OK = StringResArray[1].Trim().ToLower() == "true";
                    Res.Description = StringResArray[2];
                    DataTable tblDGG_EMP_PAGO_GEMELO = new DataTable("DGG_EMP_PAGO");
                    // Columns are numbered from 1 while fields are taken from index 0, so field i
                    // lands in cColumna(i+1). Fields past the tenth are not stored.
                    for (i = 1; i <= 10; i++)
                    {
                        tblDGG_EMP_PAGO_GEMELO.Columns.Add(String.Format("cColumna{0}", i.ToString()), typeof(string));
                    }
                    DataRow mi_Row2 = tblDGG_EMP_PAGO_GEMELO.NewRow();
                    for (i = 0; i < 10; i++)
                    {
                        mi_Row2[i] = StringResArray[i];
                    }
                    tblDGG_EMP_PAGO_GEMELO.Rows.Add(mi_Row2);
                    // The DataSet and table names become the element names in the XML string
                    // stored in Data.
                    DataSet mi_DataSet = new DataSet("ReporteSatelite");
                    mi_DataSet.Tables.Add(tblDGG_EMP_PAGO_GEMELO);
                    Res.Data = mi_DataSet.GetXml();
                }
                return Res;
            }
            catch (Exception ex)
            {
                // The new exception carries only the original message, not its type or stack
                // trace.
                throw new Exception(ex.Message);
            }
        }

        #endregion

        #region Parameters

        /// <summary>
        /// Id de BIBPRO del proyecto
        /// </summary>
        /// <param name="Id"></param>
        private void SetDatabaseConnectionParameters(int Id)
        {
            // Int overload. It looks the project up by id, first with GetProjectFromSys and, when
            // that returns null, through the license web service. It then copies the project
            // fields into the global configuration, rebuilds the three connection strings and
            // checks that the system database answers. Ids of zero or below leave the
            // configuration as it is. A project missing from the service throws here instead of
            // ending the process as the list overload does.
            if (System.Convert.ToInt32(Id) > 0)
            {
                LORVAVEX.MINETRA.CoreFoundation.CHK_NET.EntityObjects.CLS_ProjectInfo ProjectInfoSys = new CoreFoundation.Chk_Net.BusinessLayer.CLS_Project().GetProjectFromSys(System.Convert.ToInt32(Id));
                if (ProjectInfoSys == null)
                {
                    using (CoreFoundation.MinetraLicenseService.Service ws_Service = new CoreFoundation.MinetraLicenseService.Service())
                    {
                        // The SOAP header values come from stored AES256-encrypted values that are
                        // decrypted with AES256_Decrypt and then encrypted again with Encrypt
                        // before they are sent.
                        ws_Service.AuthSoapHdValue = new CoreFoundation.MinetraLicenseService.AuthSoapHd();
                        ws_Service.AuthSoapHdValue.UserName = PROCNASA.BusinessLayer.CLS_Encryption.Encrypt(PROCNASA.BusinessLayer.CLS_Encryption.AES256_Decrypt("<ENCRYPTED_LICENSE_SERVICE_USERNAME>"));
                        ws_Service.AuthSoapHdValue.Password = PROCNASA.BusinessLayer.CLS_Encryption.Encrypt(PROCNASA.BusinessLayer.CLS_Encryption.AES256_Decrypt("<ENCRYPTED_LICENSE_SERVICE_PASSWORD>"));
                        CoreFoundation.MinetraLicenseService.CLS_ProjectInfo ProjectInfoLic = ws_Service.GetProject(System.Convert.ToInt32(Id));
                        if (ProjectInfoLic == null)
                        {
                            throw new Exception(String.Format("No se encontraron datos de configuración para el proyecto con Id : {0}.", Id));
                        }
                        else
                        {
                            // Maps the service record onto the local project type. IdSerial is
                            // fixed at 0 and LicenseSerial at empty, so LicenseCode below becomes
                            // "0" for a project found only through the service.
                            ProjectInfoSys = new LORVAVEX.MINETRA.CoreFoundation.CHK_NET.EntityObjects.CLS_ProjectInfo()
                            {
                                EstuderDatabase = ProjectInfoLic.EstuderDatabsase,
                                PasswordDatabase = ProjectInfoLic.PasswordDatabase,
                                EbookDatabase = ProjectInfoLic.EbookDatabase,
                                PasswordPassword = ProjectInfoLic.PasswordPassword,
                                ConfigurationName = ProjectInfoLic.ConfigurationName,
                                PasswordServer = ProjectInfoLic.PasswordServer,
                                PasswordUser = ProjectInfoLic.PasswordUser,
                                IdSerial = 0,
                                Id = ProjectInfoLic.Id,
                                LicenseObjectId = ProjectInfoLic.LicenseObjectId,
                                LicenseSerial = string.Empty,
                            };
                        }
                    }
                }

                // Overwrites the global settings that later database calls read. ProjectCode set
                // here is what descargarXML and ImportarCFDIS pass as LogIdentifier.
                LORVAVEX.PROCNASA.GLOBAL.CONFIG.DbEstuder = ProjectInfoSys.EstuderDatabase;
                LORVAVEX.PROCNASA.GLOBAL.CONFIG.DbPass = ProjectInfoSys.PasswordDatabase;
                LORVAVEX.PROCNASA.GLOBAL.CONFIG.DbSystem = ProjectInfoSys.EbookDatabase;
                LORVAVEX.PROCNASA.GLOBAL.CONFIG.Password = ProjectInfoSys.PasswordPassword;
                LORVAVEX.PROCNASA.GLOBAL.CONFIG.ProjectName = ProjectInfoSys.ConfigurationName;
                LORVAVEX.PROCNASA.GLOBAL.CONFIG.Server = ProjectInfoSys.PasswordServer;
                LORVAVEX.PROCNASA.GLOBAL.CONFIG.Username = ProjectInfoSys.PasswordUser;
                LORVAVEX.PROCNASA.GLOBAL.CONFIG.LicenseCode = ProjectInfoSys.IdSerial.ToString();
                LORVAVEX.PROCNASA.GLOBAL.CONFIG.ProjectCode = ProjectInfoSys.Id.ToString();
                LORVAVEX.PROCNASA.GLOBAL.CONFIG.LicenseObjectId = ProjectInfoSys.LicenseObjectId;
                LORVAVEX.PROCNASA.GLOBAL.CONFIG.LicenseSerial = ProjectInfoSys.LicenseSerial;

                // A non-empty user name selects SQL authentication; otherwise integrated security
                // is used. In this format index 3 is the catalog. Example: server " srv ", user
                // "u", password "p" and system database "Book" give "Data Source=srv;Initial
                // Catalog=Book;User ID=u;Password=p;", with every value trimmed.
                if (!string.IsNullOrEmpty(PROCNASA.GLOBAL.CONFIG.Username))
                {
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.SystemConnectionString = String.Format(
                    "Data Source={0};Initial Catalog={3};User ID={1};Password={2};",
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.Server.ToString().Trim(),
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.Username.ToString().Trim(),
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.Password.ToString().Trim(),
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.DbSystem.ToString().Trim());

                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.PassConnectionString = String.Format(
                        "Data Source={0};Initial Catalog={3};User ID={1};Password={2};",
                        LORVAVEX.PROCNASA.GLOBAL.CONFIG.Server.ToString().Trim(),
                        LORVAVEX.PROCNASA.GLOBAL.CONFIG.Username.ToString().Trim(),
                        LORVAVEX.PROCNASA.GLOBAL.CONFIG.Password.ToString().Trim(),
                        LORVAVEX.PROCNASA.GLOBAL.CONFIG.DbPass.ToString().Trim());

                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.EstuderConnectionString = String.Format(
                        "Data Source={0};Initial Catalog={3};User ID={1};Password={2};",
                        LORVAVEX.PROCNASA.GLOBAL.CONFIG.Server.ToString().Trim(),
                        LORVAVEX.PROCNASA.GLOBAL.CONFIG.Username.ToString().Trim(),
                        LORVAVEX.PROCNASA.GLOBAL.CONFIG.Password.ToString().Trim(),
                        LORVAVEX.PROCNASA.GLOBAL.CONFIG.DbEstuder.ToString().Trim());
                }
                else
                {
                    // Here the indexes are swapped, with {0} the database and {1} the server:
                    // "Book" on "srv" gives "Data Source=srv;Initial Catalog=Book;Integrated
                    // Security=True;".
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.SystemConnectionString = String.Format(
                       @"Data Source={1};Initial Catalog={0};Integrated Security=True;",
                       LORVAVEX.PROCNASA.GLOBAL.CONFIG.DbSystem.ToString().Trim(),
                       LORVAVEX.PROCNASA.GLOBAL.CONFIG.Server.ToString().Trim());

                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.PassConnectionString = String.Format(
                        @"Data Source={1};Initial Catalog={0};Integrated Security=True;",
                        LORVAVEX.PROCNASA.GLOBAL.CONFIG.DbPass.ToString().Trim(),
                        LORVAVEX.PROCNASA.GLOBAL.CONFIG.Server.ToString().Trim());

                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.EstuderConnectionString = String.Format(
                        @"Data Source={1};Initial Catalog={0};Integrated Security=True;",
                        LORVAVEX.PROCNASA.GLOBAL.CONFIG.DbEstuder.ToString().Trim(),
                        LORVAVEX.PROCNASA.GLOBAL.CONFIG.Server.ToString().Trim());
                }

                // Same mapping as in Login, so code reading the CONN_STRING fields follows the new
                // project too.
                LORVAVEX.PROCNASA.GLOBAL.CONFIG.CONN_STRING_SIST = LORVAVEX.PROCNASA.GLOBAL.CONFIG.EstuderConnectionString;
                LORVAVEX.PROCNASA.GLOBAL.CONFIG.CONN_STRING_PASS = LORVAVEX.PROCNASA.GLOBAL.CONFIG.PassConnectionString;
                LORVAVEX.PROCNASA.GLOBAL.CONFIG.CONN_STRING_BOOK = LORVAVEX.PROCNASA.GLOBAL.CONFIG.SystemConnectionString;
                LORVAVEX.PROCNASA.GLOBAL.CONFIG.CLAVE_SISTEMA = "000001";

                //Revisar que el proyecto acepte la coneccion
                if (!LORVAVEX.PROCNASA.DataAccess.SqlHelper.VerifyDatabaseConnection(LORVAVEX.PROCNASA.GLOBAL.CONFIG.SystemConnectionString))
                {
                    // Thrown to the caller with the project id in the message.
                    throw new Exception(String.Format(
                    "No se pudo realizar la conexión con la configuración del proyecto con Id :{0}.",
                    Id));
                }
            }
        }

        /// <summary>
        /// Parámetros de configuración de conexión a base de datos (Obtiene el proyecto desde la lista de parámetros)
        /// </summary>
        /// <param name="paramList">Lista de parámetros de la operación</param>
        private void SetDatabaseConnectionParameters(List<string> paramList)
        {
            // This does nothing when no parameter contains "-MinetraLicense_". In that case the
            // connection strings set up in Login stay as they are.
            if (paramList != null && paramList.Count > 0)
            {
                // Finds the first value containing "-MinetraLicense_". The token is not removed
                // from ParameterList, so it keeps its position when a process method reads values
                // by index. Placed after the positional values, it leaves their indexes unchanged.
                string ConnParam = paramList.Find(delegate (string s) { return s.Contains("-MinetraLicense_"); });
                if (!string.IsNullOrEmpty(ConnParam))
                {
                    // The pattern takes the last run of digits in the parameter. For
                    // "-MinetraLicense_42" that is "42". If the parameter has no digits,
                    // Convert.ToInt32 throws.
                    string idProyecto = System.Text.RegularExpressions.Regex.Match(ConnParam, @"(\d+)(?!.*\d+)").Value;
                    // The local project store is tried first; the license web service is called
                    // only when it returns null.
                    LORVAVEX.MINETRA.CoreFoundation.CHK_NET.EntityObjects.CLS_ProjectInfo ProjectInfoSys = new CoreFoundation.Chk_Net.BusinessLayer.CLS_Project().GetProjectFromSys(System.Convert.ToInt32(idProyecto));
                    if (ProjectInfoSys == null)
                    {
                        using (CoreFoundation.MinetraLicenseService.Service ws_Service = new CoreFoundation.MinetraLicenseService.Service())
                        {
                            // Same header construction as in the int overload: each value is
                            // decrypted with AES256_Decrypt and encrypted again with Encrypt.
                            ws_Service.AuthSoapHdValue = new CoreFoundation.MinetraLicenseService.AuthSoapHd();
                            ws_Service.AuthSoapHdValue.UserName = PROCNASA.BusinessLayer.CLS_Encryption.Encrypt(PROCNASA.BusinessLayer.CLS_Encryption.AES256_Decrypt("<ENCRYPTED_LICENSE_SERVICE_USERNAME>"));
                            ws_Service.AuthSoapHdValue.Password = PROCNASA.BusinessLayer.CLS_Encryption.Encrypt(PROCNASA.BusinessLayer.CLS_Encryption.AES256_Decrypt("<ENCRYPTED_LICENSE_SERVICE_PASSWORD>"));
                            CoreFoundation.MinetraLicenseService.CLS_ProjectInfo ProjectInfoLic = ws_Service.GetProject(System.Convert.ToInt32(idProyecto));
                            // In this overload a missing project shows a message box and ends the
                            // process with exit code 0. It does not throw, so ExecuteOption never
                            // returns a response for this case.
                            if (ProjectInfoLic == null)
                            {
                                System.Windows.Forms.MessageBox.Show(String.Format("No se encontraron datos de configuración para el proyecto con Id : {0}.", idProyecto));
                                Environment.Exit(0);
                            }
                            else
                            {
                                // Same mapping as in the int overload, with IdSerial 0 and
                                // LicenseSerial empty.
                                ProjectInfoSys = new LORVAVEX.MINETRA.CoreFoundation.CHK_NET.EntityObjects.CLS_ProjectInfo()
                                {
                                    EstuderDatabase = ProjectInfoLic.EstuderDatabsase,
                                    PasswordDatabase = ProjectInfoLic.PasswordDatabase,
                                    EbookDatabase = ProjectInfoLic.EbookDatabase,
                                    PasswordPassword = ProjectInfoLic.PasswordPassword,
                                    ConfigurationName = ProjectInfoLic.ConfigurationName,
                                    PasswordServer = ProjectInfoLic.PasswordServer,
                                    PasswordUser = ProjectInfoLic.PasswordUser,
                                    IdSerial = 0,
                                    Id = ProjectInfoLic.Id,
                                    LicenseObjectId = ProjectInfoLic.LicenseObjectId,
                                    LicenseSerial = string.Empty,
                                };
                            }
                        }
                    }

                    // From here on the steps match the int overload: copy the project into the
                    // global configuration, rebuild the three connection strings, refresh the
                    // CONN_STRING fields and verify the system connection.
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.DbEstuder = ProjectInfoSys.EstuderDatabase;
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.DbPass = ProjectInfoSys.PasswordDatabase;
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.DbSystem = ProjectInfoSys.EbookDatabase;
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.Password = ProjectInfoSys.PasswordPassword;
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.ProjectName = ProjectInfoSys.ConfigurationName;
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.Server = ProjectInfoSys.PasswordServer;
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.Username = ProjectInfoSys.PasswordUser;
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.LicenseCode = ProjectInfoSys.IdSerial.ToString();
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.ProjectCode = ProjectInfoSys.Id.ToString();
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.LicenseObjectId = ProjectInfoSys.LicenseObjectId;
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.LicenseSerial = ProjectInfoSys.LicenseSerial;

                    // Credentials are used when a user name is set and integrated security when it
                    // is empty; the format indexes differ between the two forms.
                    if (!string.IsNullOrEmpty(PROCNASA.GLOBAL.CONFIG.Username))
                    {
                        LORVAVEX.PROCNASA.GLOBAL.CONFIG.SystemConnectionString = String.Format(
                        "Data Source={0};Initial Catalog={3};User ID={1};Password={2};",
                        LORVAVEX.PROCNASA.GLOBAL.CONFIG.Server.ToString().Trim(),
                        LORVAVEX.PROCNASA.GLOBAL.CONFIG.Username.ToString().Trim(),
                        LORVAVEX.PROCNASA.GLOBAL.CONFIG.Password.ToString().Trim(),
                        LORVAVEX.PROCNASA.GLOBAL.CONFIG.DbSystem.ToString().Trim());

                        LORVAVEX.PROCNASA.GLOBAL.CONFIG.PassConnectionString = String.Format(
                            "Data Source={0};Initial Catalog={3};User ID={1};Password={2};",
                            LORVAVEX.PROCNASA.GLOBAL.CONFIG.Server.ToString().Trim(),
                            LORVAVEX.PROCNASA.GLOBAL.CONFIG.Username.ToString().Trim(),
                            LORVAVEX.PROCNASA.GLOBAL.CONFIG.Password.ToString().Trim(),
                            LORVAVEX.PROCNASA.GLOBAL.CONFIG.DbPass.ToString().Trim());

                        LORVAVEX.PROCNASA.GLOBAL.CONFIG.EstuderConnectionString = String.Format(
                            "Data Source={0};Initial Catalog={3};User ID={1};Password={2};",
                            LORVAVEX.PROCNASA.GLOBAL.CONFIG.Server.ToString().Trim(),
                            LORVAVEX.PROCNASA.GLOBAL.CONFIG.Username.ToString().Trim(),
                            LORVAVEX.PROCNASA.GLOBAL.CONFIG.Password.ToString().Trim(),
                            LORVAVEX.PROCNASA.GLOBAL.CONFIG.DbEstuder.ToString().Trim());
                    }
                    else
                    {
                        LORVAVEX.PROCNASA.GLOBAL.CONFIG.SystemConnectionString = String.Format(
                           @"Data Source={1};Initial Catalog={0};Integrated Security=True;",
                           LORVAVEX.PROCNASA.GLOBAL.CONFIG.DbSystem.ToString().Trim(),
                           LORVAVEX.PROCNASA.GLOBAL.CONFIG.Server.ToString().Trim());

                        LORVAVEX.PROCNASA.GLOBAL.CONFIG.PassConnectionString = String.Format(
                            @"Data Source={1};Initial Catalog={0};Integrated Security=True;",
                            LORVAVEX.PROCNASA.GLOBAL.CONFIG.DbPass.ToString().Trim(),
                            LORVAVEX.PROCNASA.GLOBAL.CONFIG.Server.ToString().Trim());

                        LORVAVEX.PROCNASA.GLOBAL.CONFIG.EstuderConnectionString = String.Format(
                            @"Data Source={1};Initial Catalog={0};Integrated Security=True;",
                            LORVAVEX.PROCNASA.GLOBAL.CONFIG.DbEstuder.ToString().Trim(),
                            LORVAVEX.PROCNASA.GLOBAL.CONFIG.Server.ToString().Trim());
                    }

                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.CONN_STRING_SIST = LORVAVEX.PROCNASA.GLOBAL.CONFIG.EstuderConnectionString;
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.CONN_STRING_PASS = LORVAVEX.PROCNASA.GLOBAL.CONFIG.PassConnectionString;
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.CONN_STRING_BOOK = LORVAVEX.PROCNASA.GLOBAL.CONFIG.SystemConnectionString;
                    LORVAVEX.PROCNASA.GLOBAL.CONFIG.CLAVE_SISTEMA = "000001";

                    //Revisar que el proyecto acepte la coneccion
                    // A failed connection throws, so ExecuteOption answers with the error.
                    if (!LORVAVEX.PROCNASA.DataAccess.SqlHelper.VerifyDatabaseConnection(LORVAVEX.PROCNASA.GLOBAL.CONFIG.SystemConnectionString))
                    {
                        throw new Exception(String.Format(
                        "No se pudo realizar la conexión con la configuración del proyecto con Id :{0}.",
                        idProyecto));
                    }
                }                
            }
        }

        #endregion

        #region PerformMethods

        /// <summary>
        /// Handles "-pd". Values: [0] start date, [1] end date, [2] "0" for Emitidos or "1" for
        /// Recibidos, [3] a day count, and an optional [4] where "1" keeps a single day. The dates
        /// are parsed with Convert.ToDateTime in the current culture and must be valid even when
        /// the day count replaces them. The process object is connected with Id before use and
        /// disconnected in the finally.
        /// </summary>
        private void ExecuteDescargaCFDIS(string Id)
        {
            try
            {
                // Four values are required; the fifth is optional.
                if (ParameterList == null || ParameterList.Count < 4)
                { throw new Exception("Para ejecutar el programa de descarga de CFDIs con un proceso automatizado favor de ingresar todos los parámetros requeridos"); }

                LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess.CLS_AnalisisMetadatos objDescargaXMLYMeta = new LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess.CLS_AnalisisMetadatos();

                try
                {
                    // The disconnect in the finally runs whether StartProcess succeeds or anything
                    // in this block throws, including ServerZeroConnect itself.
                    objDescargaXMLYMeta.ServerZeroConnect(Id);
                    objDescargaXMLYMeta.ExecutionPath = ExecutionPath();

                    objDescargaXMLYMeta.InitialDate = Convert.ToDateTime(ParameterList[0]);
                    objDescargaXMLYMeta.FinalDate = Convert.ToDateTime(ParameterList[1]);


                    // Only the exact strings "0" and "1" are accepted; any other value stops the
                    // job.
                    if (ParameterList[2] == "0")
                        objDescargaXMLYMeta.Tipo = LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess.CLS_SatCfdiDiarioInfo.Tipo.Emitidos;
                    else if (ParameterList[2] == "1")
                        objDescargaXMLYMeta.Tipo = LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess.CLS_SatCfdiDiarioInfo.Tipo.Recibidos;
                    else throw new Exception("Los parámetros de selección de emisión del CFDI como emisor o receptor no son válidos, favor de checar la documentación");

                    //Se incluye la lógica para que la búsqueda se realice de los últimos x días hasta ayer
                    if (Convert.ToInt32(ParameterList[3]) > 0)
                    {
                        //Si viene con x días de búsqueda le asigno la fecha final como ayer y la fecha inicial la fecha final - x número de días
                        objDescargaXMLYMeta.FinalDate = DateTime.Today.AddDays(-1);
                        // Example: with [3] "7", FinalDate is yesterday and InitialDate is seven
                        // days before today, which gives a seven-day range ending yesterday. Zero
                        // or a negative count keeps the dates from [0] and [1].
                        objDescargaXMLYMeta.InitialDate = DateTime.Today.AddDays((Convert.ToInt32(ParameterList[3]) * -1));
                    }

                    // Collapses the range to its start: with [3] "7" and [4] "1", only the day
                    // seven days before today is processed.
                    if (ParameterList.Count >= 5 && ParameterList[4] == "1")
                    {
                        objDescargaXMLYMeta.FinalDate = objDescargaXMLYMeta.InitialDate;
                    }

                    objDescargaXMLYMeta.StartProcess();

                    // The third field becomes Description, and CreateResponse reads True from the
                    // second field.
                    _response = CreateResponse(string.Format("{0}|{1}|{2}|A|||||'EL PROCESO FINALIZO SIN ERRORES.'|", _Id, true, "EL PROCESO FINALIZO SIN ERRORES."));
                    _response.OK = true;

                }
                finally
                {
                    objDescargaXMLYMeta.ServerZeroDisconnect();
                }
            }
            catch (Exception ex)
            {
                // The prefix names the process; ExecuteOption's catch puts the whole text into the
                // failure response.
                throw new Exception("Ocurrió un error al ejecutar el proceso automático de la descarga de los CFDIs:" + ex.Message);
            }
        }

        /// <summary>
        /// Handles "-de". Values: [0] start date, [1] end date, [2] "0" Emitidos or "1" Recibidos,
        /// [3] overwrite, [4] keep XML, [5] days before yesterday as an integer, [6] last day only.
        /// Like "-pd", it connects with Id first and disconnects in the finally whether the request
        /// succeeds or throws.
        /// </summary>
        private void ExecuteEnvioSolicitud(string Id)
        {
            try
            {
                // Six parameters are required; the seventh is optional.
                if (ParameterList == null || ParameterList.Count < 6)
                { throw new Exception("Para ejecutar el programa de descarga automática diaria de días pendientes debe ingresar todos los parámetros requeridos"); }

                LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess.CLS_EnvioSolicitud objEnvioSolicitud = new LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.SATWSProcess.CLS_EnvioSolicitud();

                try
                {
                    objEnvioSolicitud.ServerZeroConnect(Id);
                    objEnvioSolicitud.ExecutionPath = ExecutionPath();

                    objEnvioSolicitud.FechaInicial = Convert.ToDateTime(ParameterList[0]);
                    objEnvioSolicitud.FechaFinal = Convert.ToDateTime(ParameterList[1]);

                    if (ParameterList[2] == "0")
                        objEnvioSolicitud.Tipo = LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess.CLS_SatCfdiDiarioInfo.Tipo.Emitidos;
                    else if (ParameterList[2] == "1")
                        objEnvioSolicitud.Tipo = LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess.CLS_SatCfdiDiarioInfo.Tipo.Recibidos;
                    else throw new Exception("Los parámetros de selección de emisión del CFDI como emisor o receptor no son válidos, favor de checar la documentación");

                    // These flags are true only for the exact string "1"; "0" or any other text
                    // gives false.
                    objEnvioSolicitud.Sobreescribir = ParameterList[3] == "1";
                    objEnvioSolicitud.MantenerXML = ParameterList[4] == "1";
                    // Convert.ToInt32 throws on non-numeric text, which ends the job with the
                    // wrapped message.
                    objEnvioSolicitud.DiasAnterioresAyer = Convert.ToInt32(ParameterList[5]);

                    objEnvioSolicitud.SoloUltimoDia = ParameterList.Count >= 7 && ParameterList[6] == "1";

                    objEnvioSolicitud.EnviarSolicitud();

                    // The default text is replaced by ServerZeroResult when that has visible
                    // characters; the response is marked OK in both cases.
                    string s = "EL PROCESO finalizó sin errores";
                    if(!string.IsNullOrWhiteSpace(objEnvioSolicitud.ServerZeroResult))
                    {
                        s = objEnvioSolicitud.ServerZeroResult;
                    }

                    _response = CreateResponse(string.Format("{0}|{1}|{2}|A|||||'EL PROCESO FINALIZO SIN ERRORES.'|", _Id, true, s));
                    _response.OK = true;
                }
                finally
                {
                    objEnvioSolicitud.ServerZeroDisconnect();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Ocurrió un error al ejecutar el proceso automático de descarga diaria de los CFDIs:" + ex.Message);
            }
        }        

        /// <summary>
        /// Handles "-x". ParameterList[0] must be the numeric request id; a null list or a
        /// non-numeric value throws and is wrapped below. The log identifier is the ProjectCode in
        /// the global configuration at that moment, which a project token will just have set.
        /// </summary>
        private void descargarXML()
        {
            try
            {
                LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Service.CLS_DescargaCFDI_BAL objDescargaCFDI = new LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Service.CLS_DescargaCFDI_BAL();
                int idSolicitud = Convert.ToInt32(ParameterList[0]);
                objDescargaCFDI.LogIdentifier = LORVAVEX.PROCNASA.GLOBAL.CONFIG.ProjectCode;
                objDescargaCFDI.StartProcess(idSolicitud);
                _response = CreateResponse(string.Format("{0}|{1}|{2}|A|||||'EL PROCESO FINALIZO SIN ERRORES.'|", _Id, true, "Proceso terminó sin errores."));
                _response.OK = true;
            }
            catch (Exception ex)
            {
                throw new Exception("Ocurrió un error al ejecutar el proceso de descarga de los CFDIs :" + ex.Message);
            }
        }
        /// <summary>
        /// Handles "-pi" in the same shape as descargarXML: [0] is the request id, the global
        /// ProjectCode is the log identifier, and success stores a fixed message.
        /// </summary>
        private void ImportarCFDIS()
        {
            try
            {
                LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Service.CLS_ImportacionCFDI_BAL impcfdi = new LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Service.CLS_ImportacionCFDI_BAL();
                int idSolicitud = Convert.ToInt32(ParameterList[0]);
                impcfdi.LogIdentifier = LORVAVEX.PROCNASA.GLOBAL.CONFIG.ProjectCode;
                impcfdi.StartProcess(idSolicitud);
                _response = CreateResponse(string.Format("{0}|{1}|{2}|A|||||'EL PROCESO FINALIZO SIN ERRORES.'|", _Id, true, "Proceso terminó sin errores."));
                _response.OK = true;
            }
            catch (Exception ex)
            {
                throw new Exception("Ocurrió un error al ejecutar el proceso de importación de los CFDIs :" + ex.Message);
            }
        }
        /// <summary>
        /// Handles "-pxm". It builds import options for CLS_ImportCFDI2 from up to nine positional
        /// values, starting from defaults where overwrite and keep files are true and every import
        /// flag is false. Values: [0] destination folder, [1] overwrite, [2] keep files, [3]
        /// clients, [4] suppliers, [5] supplier products, [6] products, [7] employees, [8] employee
        /// products. "0" or "1" sets a flag directly; for the import flags, "$.$.S" or an empty
        /// value takes the general configuration setting; other text keeps the default.
        /// </summary>
        public void PerformIportarXMLManual(string Id, List<string> paramList, string args)
        {
            try
            {
                LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess.CLS_SolicitudInfo objsol = new LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.SATWSProcess.CLS_SolicitudInfo();
                string carpetaDest = string.Empty;
                bool overwrite = true;
                bool keepFiles = true;
                bool importClients = false;
                bool importSuppliers = false;
                bool importSuplierProduct = false;
                bool importProducts = false;
                bool importEmployes = false;
                bool importEmployesProduct = false;

                // The general configuration is read before parsing because the "$.$.S" values and
                // the error folder fall back to it.
                LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.CLS_GeneralConfig_BAL gralbal = new Core.BusinessLayer.CLS_GeneralConfig_BAL();
                LORVAVEX.MINETRA.Satelites.AuditaNET.Core.EntityObjects.CLS_GeneralConfig_Info gralInfo = gralbal.GetGeneralConfigInfo();

                // When any value contains "/automatico", the list is rebuilt from args around
                // double quotes so that a folder with spaces survives. The quoted text becomes
                // [0]. The text after the closing quote starts with a space, so its first token is
                // empty, and it must hold at least nine more tokens, of which the first eight
                // become [1] to [8]. A null list throws here and is wrapped below.
                if (!string.IsNullOrEmpty(paramList.Find(delegate (string s) { return s.Contains("/automatico"); })))
                {
                    //programado

                    string[] parametersPath = args.Split('"');
                    string[] parameters = parametersPath[0].Split(' ');
                    string[] parameters2 = parametersPath[2].Split(' ');

                    paramList = new List<string>();

                    // Example: args user pass -pxm /automatico "in dir" 1 0 $.$.S 0 1 1 0 0
                    // -MinetraLicense_42 gives [in dir, 1, 0, $.$.S, 0, 1, 1, 0, 0,
                    // -MinetraLicense_42]; the tenth entry is not read below.
                    paramList.Add(parametersPath[1]);
                    paramList.Add(parameters2[1]);
                    paramList.Add(parameters2[2]);
                    paramList.Add(parameters2[3]);
                    paramList.Add(parameters2[4]);
                    paramList.Add(parameters2[5]);
                    paramList.Add(parameters2[6]);
                    paramList.Add(parameters2[7]);
                    paramList.Add(parameters2[8]);
                    paramList.Add(parameters2[9]);

                }

                // "$.$.S" means no explicit folder. The folder then comes from the general
                // configuration's ImportErrorPath, combined with the execution folder when that
                // path has no root; a rooted ImportErrorPath leaves carpetaDest empty. Example:
                // execution folder X and ImportErrorPath "Errores" give X combined with "Errores".
                if (paramList[0].ToString() != "$.$.S")
                {
                    carpetaDest = paramList[0].ToString();
                }
                else
                {

                    if (string.IsNullOrWhiteSpace(System.IO.Path.GetPathRoot(gralInfo.ImportErrorPath)))
                    {
                        carpetaDest = System.IO.Path.Combine(ExecutionPath(), gralInfo.ImportErrorPath);
                    }
                }

                // Missing or unrecognised values keep the default true for overwrite and for keep
                // files.
                if (paramList.Count > 1)
                {
                    //sobreescribir
                    if (paramList[1].ToString() == "0")
                    {
                        overwrite = false;
                    }
                    if (paramList[1].ToString() == "1")
                    {
                        overwrite = true;
                    }
                }

                if (paramList.Count > 2)
                {
                    //Mantener archivos
                    if (paramList[2].ToString() == "0")
                    {
                        keepFiles = false;
                    }
                    if (paramList[2].ToString() == "1")
                    {
                        keepFiles = true;
                    }
                }

                // Clients: "$.$.S" or empty takes AutoImmportClient from the general
                // configuration, and "0" or "1" set the flag directly. When the list has no [3],
                // the flag stays false instead of following the configuration.
                if (paramList.Count > 3)
                {
                    //Importar clients
                    if (paramList[3].ToString() == "$.$.S" || paramList[3].ToString() == string.Empty)
                    {
                        importClients = gralInfo.AutoImmportClient;
                    }
                    if (paramList[3].ToString() == "0")
                    {
                        importClients = false;
                    }
                    if (paramList[3].ToString() == "1")
                    {
                        importClients = true;
                    }
                }

                // Suppliers follow the same rule, falling back to AutoImmportSupplier.
                if (paramList.Count > 4)
                {
                    //Importar suppliers
                    if (paramList[4].ToString() == "$.$.S" || paramList[4].ToString() == string.Empty)
                    {
                        importSuppliers = gralInfo.AutoImmportSupplier;
                    }
                    if (paramList[4].ToString() == "0")
                    {
                        importSuppliers = false;
                    }
                    if (paramList[4].ToString() == "1")
                    {
                        importSuppliers = true;
                    }
                }

                // Supplier products follow the same rule, falling back to
                // AutoImportSupplierProduct.
                if (paramList.Count > 5)
                {
                    //Importar suplier product
                    if (paramList[5].ToString() == "$.$.S" || paramList[5].ToString() == string.Empty)
                    {
                        importSuplierProduct = gralInfo.AutoImportSupplierProduct;
                    }
                    if (paramList[5].ToString() == "0")
                    {
                        importSuplierProduct = false;
                    }
                    if (paramList[5].ToString() == "1")
                    {
                        importSuplierProduct = true;
                    }
                }

                // Products follow the same rule, falling back to AutoImmportProduct.
                if (paramList.Count > 6)
                {
                    //Importar product
                    if (paramList[6].ToString() == "$.$.S" || paramList[6].ToString() == string.Empty)
                    {
                        importProducts = gralInfo.AutoImmportProduct;
                    }
                    if (paramList[6].ToString() == "0")
                    {
                        importProducts = false;
                    }
                    if (paramList[6].ToString() == "1")
                    {
                        importProducts = true;
                    }
                }

                // Employees follow the same rule, falling back to AutoImmportTrabajador.
                if (paramList.Count > 7)
                {
                    //Importar trabajadores
                    if (paramList[7].ToString() == "$.$.S" || paramList[7].ToString() == string.Empty)
                    {
                        importEmployes = gralInfo.AutoImmportTrabajador;
                    }
                    if (paramList[7].ToString() == "0")
                    {
                        importEmployes = false;
                    }
                    if (paramList[7].ToString() == "1")
                    {
                        importEmployes = true;
                    }
                }

                // Employee products follow the same rule, falling back to
                // AutoImportTrabajadorProduct.
                if (paramList.Count > 8)
                {
                    //Importar trabajadores product
                    if (paramList[8].ToString() == "$.$.S" || paramList[8].ToString() == string.Empty)
                    {
                        importEmployesProduct = gralInfo.AutoImportTrabajadorProduct;
                    }
                    if (paramList[8].ToString() == "0")
                    {
                        importEmployesProduct = false;
                    }
                    if (paramList[8].ToString() == "1")
                    {
                        importEmployesProduct = true;
                    }
                }

                // Copies the parsed choices into the request info; these eight fields are the only
                // ones set on it here.
                objsol.ImportClients = importClients;
                objsol.ImportEmployes = importEmployes;
                objsol.ImportEmployesProduct = importEmployesProduct;
                objsol.ImportProducts = importProducts;
                objsol.ImportSuplierProduct = importSuplierProduct;
                objsol.ImportSuppliers = importSuppliers;
                objsol.Overwrite = overwrite;
                objsol.KeepFiles = keepFiles;

                // The import object is built with the Id given to ExecuteOption and started with
                // the options and the resolved folder, which may be empty.
                LORVAVEX.MINETRA.Satelites.AuditaNET.Core.BusinessLayer.Procesos.Importacion.CLS_ImportCFDI2 nuevoCFDI =
                    new Core.BusinessLayer.Procesos.Importacion.CLS_ImportCFDI2(Id);
                nuevoCFDI.Start(objsol, carpetaDest);
                _response = CreateResponse(string.Format("{0}|{1}|{2}|A|||||'EL PROCESO FINALIZO SIN ERRORES.'|", _Id, true, "Proceso terminó sin errores."));
                _response.OK = true;
            }
            catch (Exception ex)
            {
                // Same prefix as the "-pi" import, so both import options report failures with the
                // same text.
                throw new Exception("Ocurrió un error al ejecutar el proceso de importación de los CFDIs :" + ex.Message);
            }
        }

        #endregion
    }
}
