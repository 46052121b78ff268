/*
 * Builds per-user project lists and turns a chosen project into the connection settings held in
 * the shared CONFIG object. The two list methods create a two-column table (IdProyecto, Proyecto)
 * and keep only projects with an Id above 0 for which CLS_ProjectPermit grants access to the
 * current user's Iniciales. GetConnectionStringOfProject and both VerifySelectProject overloads
 * copy one project's server, database and credential fields into CONFIG and derive the System,
 * Pass and Estuder connection strings from them. Because these methods overwrite global state,
 * later code that reads CONFIG, including this class's constructor, sees whichever project was
 * selected last.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using LORVAVEX.MINETRA.CoreFoundation.ABCP.BusinessLayer;
using LORVAVEX.MINETRA.CoreFoundation.Chk_Net.BusinessLayer;
using LORVAVEX.MINETRA.CoreFoundation.CHK_NET.EntityObjects;
using LORVAVEX.MINETRA.CoreFoundation.eBook.BusinessLayer.InternalBooks;
using LORVAVEX.MINETRA.CoreFoundation.eBook.EntityObjects.InternalBooks;
using LORVAVEX.MINETRA.CoreFoundation.MinetraLicenseService;
using LORVAVEX.PROCNASA.BusinessLayer;
using LORVAVEX.PROCNASA.DataAccess;
using static LORVAVEX.PROCNASA.GLOBAL;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties;
using CLS_ProjectInfo = LORVAVEX.MINETRA.CoreFoundation.CHK_NET.EntityObjects.CLS_ProjectInfo;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Classes
{
    public class CLS_Proyectos
    {
        #region C&E

        /// <summary>
        /// Copies CONFIG.SystemConnectionString only when it is non-empty, so an instance created
        /// before any project is selected keeps a null ConnectionString rather than an empty one.
        /// </summary>
        public CLS_Proyectos()
        {
            if (!string.IsNullOrEmpty(CONFIG.SystemConnectionString))
            {
                ConnectionString = CONFIG.SystemConnectionString;
            }
        }

        #endregion

        #region Variables

        private string strConnectionString;

        #endregion

        #region Propiedades

        public string ConnectionString
        {
            get { return strConnectionString; }
            set { strConnectionString = value; }
        }

        #endregion

        #region Metodos

        /// <summary>
        /// Chooses the project source by whether the Confapp.dll file exists under ArchivosExternos
        /// next to the executing assembly. If it exists, projects come from a query on the
        /// corporate database; otherwise they come from the locally deserialized project list, the
        /// same source GetProjects uses.
        /// </summary>
        public DataTable GetProjectsCorpByUser()
        {
            DataTable VMdtbTable;

            try
            {
                var VMclsPermitirProyectoBaseDatos = new CLS_ProjectPermit();
                // CodeBase is a file URI, and after Path.GetDirectoryName it still starts with
                // "file:\"; removing that prefix leaves a plain directory path that can be joined
                // with the ArchivosExternos subfolder.
                string VMstrRuta = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Replace(@"file:\", string.Empty);
                VMdtbTable = new DataTable();
                VMdtbTable.Columns.Add("IdProyecto", typeof(int));
                VMdtbTable.Columns.Add("Proyecto", typeof(string));
                DataTable VMdtbConfig = null;
                string strCadena = string.Empty;

                if (File.Exists(VMstrRuta + @"\ArchivosExternos\Confapp.dll"))
                {
                    // Replaces the global CONFIG_CORP with a fresh reader for the "CORP" section
                    // on every call, so other code that reads CONFIG_CORP sees the values read
                    // here.
                    CONFIG_CORP = new CLS_ConfigCorp("CORP", VMstrRuta);
                    CONFIG_CORP.Read();
                    strCadena = CONFIG_CORP.DbMinetraConnectionString;
                    // The user's initials are wrapped in single quotes, with each embedded quote
                    // doubled, before they replace @PUSUARIO in the script text. A null Iniciales
                    // becomes the empty string, so the query runs with ''. The 999 argument is
                    // passed to SqlHelper as given.
                    VMdtbConfig = SqlHelper.ExecuteDatatable(Resources.scr_PermisosProyectos.Replace("@PUSUARIO", @"'" + (gUsuario.Iniciales ?? string.Empty).Replace("'", "''") + @"'"), strCadena, 999);
                    if (VMdtbConfig != null && VMdtbConfig.Rows.Count > 0)
                    {
                        foreach (DataRow VMrow in VMdtbConfig.Rows)
                        {
                            // A CVE_PROYECTO value that cannot be converted makes Convert.ToInt32
                            // throw, and the catch below reports only its message. Rows with an Id
                            // of 0 or less are skipped before the permission check runs.
                            var VMintIdProyecto = Convert.ToInt32(VMrow["CVE_PROYECTO"]);
                            if (VMintIdProyecto > 0 && VMclsPermitirProyectoBaseDatos.UserHasPermitionToProject(gUsuario.Iniciales, VMintIdProyecto)) 
                            {                                   
                                // The key is added as a string, and DataTable converts it to the
                                // int type of the IdProyecto column; for example "12" is stored as
                                // 12.
                                VMdtbTable.Rows.Add(new object[] { VMrow["CVE_PROYECTO"].ToString(), VMrow["DESCRIPCION"].ToString() });
                            }
                        }
                    }
                }
                else
                {
                    // Local fallback: a null or empty list leaves the table with its columns but
                    // no rows, so callers should expect an empty table rather than null.
                    var VMlstcolProyectos = new CLS_Project().DeserializeProjects();
                    if (VMlstcolProyectos != null && VMlstcolProyectos.Count > 0)
                    {
                        foreach (CLS_ProjectInfo VMclsProyecto in VMlstcolProyectos)
                        {
                            if (VMclsProyecto.Id > 0 && VMclsPermitirProyectoBaseDatos.UserHasPermitionToProject(gUsuario.Iniciales, VMclsProyecto.Id))
                            {
                                VMdtbTable.Rows.Add(new object[] { VMclsProyecto.Id, VMclsProyecto.ConfigurationName });
                            }
                        }
                    }                    
                }
            }
            catch (Exception exc)
            {
                // Any failure is rethrown as a plain Exception with only the prefixed message. The
                // original exception type is not kept, so callers can catch only Exception.
                throw new Exception("GetProjectsCorpByUser -> Exception: " + exc.Message);
            }

            return VMdtbTable;
        }

        /// <summary>
        /// Reads only the locally deserialized project list and applies the same filter as the
        /// fallback branch of GetProjectsCorpByUser: Id greater than 0 and permission granted for
        /// gUsuario.Iniciales.
        /// </summary>
        public DataTable GetProjects()
        {
            DataTable VMdtbTable;

            try
            {
                var VMclsPermitirProyectoBaseDatos = new CLS_ProjectPermit();
                VMdtbTable = new DataTable();
                VMdtbTable.Columns.Add("IdProyecto", typeof(int));
                VMdtbTable.Columns.Add("Proyecto", typeof(string));
                var VMlstcolProyectos = new CLS_Project().DeserializeProjects();
                if (VMlstcolProyectos != null && VMlstcolProyectos.Count > 0)
                {
                    foreach (CLS_ProjectInfo VMclsProyecto in VMlstcolProyectos)
                    {
                        if (VMclsProyecto.Id > 0 && VMclsPermitirProyectoBaseDatos.UserHasPermitionToProject(gUsuario.Iniciales, VMclsProyecto.Id))
                        {
                            VMdtbTable.Rows.Add(new object[] { VMclsProyecto.Id, VMclsProyecto.ConfigurationName });
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                throw new Exception("GetProjectsCorpByUser -> Exception: " + exc.Message);
            }

            return VMdtbTable;
        }

        /// <summary>
        /// Returns the connection string for the project's eBook server and database, built through
        /// CLS_DatabaseConnection. As a side effect, it rewrites every project-related CONFIG value
        /// and the three derived connection strings. If GetProjectFromSys returns null, the first
        /// property read throws, and the error comes back as the wrapped exception below.
        /// </summary>
        public string GetConnectionStringOfProject(int projectId)
        {
            try
            {
                string VMstrConexion = string.Empty;

                var VmclsProject = new CLS_Project().GetProjectFromSys(projectId);

                var VMclsConnection = new CLS_DatabaseConnectionInfo
                {
                    Server = VmclsProject.EbookServer,
                    Database = VmclsProject.EbookDatabase,
                    UserName = VmclsProject.EbookUser,
                    Password = VmclsProject.EbookPassword
                };
                VMstrConexion = new CLS_DatabaseConnection().GetConnectionString(VMclsConnection);

                // These global settings are filled before the connection strings are formatted,
                // because the formatting below reads them back from CONFIG rather than from the
                // project object.
                CONFIG.DbEstuder = VmclsProject.EstuderDatabase;
                CONFIG.DbPass = VmclsProject.PasswordDatabase;
                CONFIG.DbSystem = VmclsProject.EbookDatabase;
                CONFIG.Password = VmclsProject.PasswordPassword;
                CONFIG.ProjectName = VmclsProject.ConfigurationName;
                CONFIG.Server = VmclsProject.PasswordServer;
                CONFIG.Username = VmclsProject.PasswordUser;
                CONFIG.LicenseCode = VmclsProject.IdSerial.ToString();
                CONFIG.ProjectCode = VmclsProject.Id.ToString();
                CONFIG.LicenseObjectId = VmclsProject.LicenseObjectId;
                CONFIG.LicenseSerial = VmclsProject.LicenseSerial;

                // An empty PasswordUser selects the OBJ_MSSQLSTRINGCONNECWINDOW template, which
                // takes database then server. A non-empty one selects OBJ_MSSQLSQLSERVER, which
                // takes server, user, password and database in that order. If Server, Password or
                // a database name is null, the ToString().Trim() calls throw.
                if (!string.IsNullOrEmpty(CONFIG.Username))
                {
                    CONFIG.SystemConnectionString = string.Format(LORVAVEX.PROCNASA.GLOBAL.CONFIG.OBJ_MSSQLSQLSERVER, CONFIG.Server.ToString().Trim(), CONFIG.Username.ToString().Trim(), CONFIG.Password.ToString().Trim(), CONFIG.DbSystem.ToString().Trim());
                    CONFIG.PassConnectionString = string.Format(LORVAVEX.PROCNASA.GLOBAL.CONFIG.OBJ_MSSQLSQLSERVER, CONFIG.Server.ToString().Trim(), CONFIG.Username.ToString().Trim(), CONFIG.Password.ToString().Trim(), CONFIG.DbPass.ToString().Trim());
                    CONFIG.EstuderConnectionString = string.Format(LORVAVEX.PROCNASA.GLOBAL.CONFIG.OBJ_MSSQLSQLSERVER, CONFIG.Server.ToString().Trim(), CONFIG.Username.ToString().Trim(), CONFIG.Password.ToString().Trim(), CONFIG.DbEstuder.ToString().Trim());

                }
                else
                {
                    CONFIG.SystemConnectionString = string.Format(LORVAVEX.PROCNASA.GLOBAL.CONFIG.OBJ_MSSQLSTRINGCONNECWINDOW, CONFIG.DbSystem.ToString().Trim(), CONFIG.Server.ToString().Trim());
                    CONFIG.PassConnectionString = string.Format(LORVAVEX.PROCNASA.GLOBAL.CONFIG.OBJ_MSSQLSTRINGCONNECWINDOW, CONFIG.DbPass.ToString().Trim(), CONFIG.Server.ToString().Trim());
                    CONFIG.EstuderConnectionString = string.Format(LORVAVEX.PROCNASA.GLOBAL.CONFIG.OBJ_MSSQLSTRINGCONNECWINDOW, CONFIG.DbEstuder.ToString().Trim(), CONFIG.Server.ToString().Trim());
                }
                // The legacy keys are copied only after all three strings exist. CONN_STRING_SIST
                // receives the Estuder string, CONN_STRING_PASS the Pass string and
                // CONN_STRING_BOOK the System string.
                CONFIG.CONN_STRING_SIST = CONFIG.EstuderConnectionString;
                CONFIG.CONN_STRING_PASS = CONFIG.PassConnectionString;
                CONFIG.CONN_STRING_BOOK = CONFIG.SystemConnectionString;
                CONFIG.CLAVE_SISTEMA = Resources.ProgramName;
                return VMstrConexion;
            }
            catch (Exception exc)
            {
                throw new Exception("GetConnectionStringOfProject -> Exception: " + exc.Message);
            }
        }

        /// <summary>
        /// Selects a project by its numeric text and leaves CONFIG pointing at it. The project is
        /// looked up locally first and, if it is not found there, through the licensing web
        /// service. A ProjectId that is not numeric throws from Convert.ToInt32 before any lookup,
        /// and these exceptions are not wrapped.
        /// </summary>
        public static void VerifySelectProject(string ProjectId) 
        {
            var VMclsProyecto = new CLS_Project().GetProjectFromSys(Convert.ToInt32(ProjectId));
            if (VMclsProyecto == null)
            {
                // The service instance is disposed when the using block ends. Its SOAP header
                // credentials come from resource values that are AES256-decrypted and then
                // encrypted again with CLS_Encryption.Encrypt before they are sent.
                using (var VMsrvLicensingServicio = new Service())
                {
                    VMsrvLicensingServicio.AuthSoapHdValue = new AuthSoapHd()
                    {   
                        UserName = CLS_Encryption.Encrypt(CLS_Encryption.AES256_Decrypt(Resources.AuthSoapHdValueVal)),
                        Password = CLS_Encryption.Encrypt(CLS_Encryption.AES256_Decrypt(Resources.AuthSoapHdValueValE))
                    };
                    var VMclsProyectoFromLicensing = VMsrvLicensingServicio.GetProject(Convert.ToInt32(ProjectId));
                    if (VMclsProyectoFromLicensing == null)
                        throw new Exception(string.Format(Resources.ErrorIdLicence, ProjectId));
                    // The service result is mapped into the local project shape. It has no serial,
                    // so IdSerial becomes 0 and LicenseSerial becomes empty, which later sets
                    // CONFIG.LicenseCode to "0" and CONFIG.LicenseSerial to "".
                    VMclsProyecto = new CLS_ProjectInfo()
                    {
                        EstuderDatabase = VMclsProyectoFromLicensing.EstuderDatabsase,
                        PasswordDatabase = VMclsProyectoFromLicensing.PasswordDatabase,
                        EbookDatabase = VMclsProyectoFromLicensing.EbookDatabase,
                        PasswordPassword = VMclsProyectoFromLicensing.PasswordPassword,
                        ConfigurationName = VMclsProyectoFromLicensing.ConfigurationName,
                        PasswordServer = VMclsProyectoFromLicensing.PasswordServer,
                        PasswordUser = VMclsProyectoFromLicensing.PasswordUser,
                        IdSerial = 0,
                        Id = VMclsProyectoFromLicensing.Id,
                        LicenseObjectId = VMclsProyectoFromLicensing.LicenseObjectId,
                        LicenseSerial = string.Empty
                    };
                }
            }
            CONFIG.DbEstuder = VMclsProyecto.EstuderDatabase;
            CONFIG.DbPass = VMclsProyecto.PasswordDatabase;
            CONFIG.DbSystem = VMclsProyecto.EbookDatabase;
            CONFIG.Password = VMclsProyecto.PasswordPassword;
            CONFIG.ProjectName = VMclsProyecto.ConfigurationName;
            CONFIG.Server = VMclsProyecto.PasswordServer;
            CONFIG.Username = VMclsProyecto.PasswordUser;
            CONFIG.LicenseCode = VMclsProyecto.IdSerial.ToString();
            CONFIG.ProjectCode = VMclsProyecto.Id.ToString();
            CONFIG.LicenseObjectId = VMclsProyecto.LicenseObjectId;
            CONFIG.LicenseSerial = VMclsProyecto.LicenseSerial;

            if (!string.IsNullOrEmpty(CONFIG.Username))
            {
                CONFIG.SystemConnectionString = string.Format(LORVAVEX.PROCNASA.GLOBAL.CONFIG.OBJ_MSSQLSQLSERVER, CONFIG.Server.ToString().Trim(), CONFIG.Username.ToString().Trim(), CONFIG.Password.ToString().Trim(), CONFIG.DbSystem.ToString().Trim());
                CONFIG.PassConnectionString = string.Format(LORVAVEX.PROCNASA.GLOBAL.CONFIG.OBJ_MSSQLSQLSERVER, CONFIG.Server.ToString().Trim(), CONFIG.Username.ToString().Trim(), CONFIG.Password.ToString().Trim(), CONFIG.DbPass.ToString().Trim());
                CONFIG.EstuderConnectionString = string.Format(LORVAVEX.PROCNASA.GLOBAL.CONFIG.OBJ_MSSQLSQLSERVER, CONFIG.Server.ToString().Trim(), CONFIG.Username.ToString().Trim(), CONFIG.Password.ToString().Trim(), CONFIG.DbEstuder.ToString().Trim());
            }
            else
            {
                CONFIG.SystemConnectionString = string.Format(LORVAVEX.PROCNASA.GLOBAL.CONFIG.OBJ_MSSQLSTRINGCONNECWINDOW, CONFIG.DbSystem.ToString().Trim(), CONFIG.Server.ToString().Trim());
                CONFIG.PassConnectionString = string.Format(LORVAVEX.PROCNASA.GLOBAL.CONFIG.OBJ_MSSQLSTRINGCONNECWINDOW, CONFIG.DbPass.ToString().Trim(), CONFIG.Server.ToString().Trim());
                CONFIG.EstuderConnectionString = string.Format(LORVAVEX.PROCNASA.GLOBAL.CONFIG.OBJ_MSSQLSTRINGCONNECWINDOW, CONFIG.DbEstuder.ToString().Trim(), CONFIG.Server.ToString().Trim());
            }
            CONFIG.CONN_STRING_SIST = CONFIG.EstuderConnectionString;
            CONFIG.CONN_STRING_PASS = CONFIG.PassConnectionString;
            CONFIG.CONN_STRING_BOOK = CONFIG.SystemConnectionString;
            CONFIG.CLAVE_SISTEMA = Resources.ProgramName;
            // The connection test runs only after CONFIG has been fully overwritten. When it
            // fails, the exception is thrown, but CONFIG still holds the new project's values.
            if (!SqlHelper.VerifyDatabaseConnection(CONFIG.SystemConnectionString))
                throw new Exception(string.Format(Resources.ErrorIdConnection, ProjectId));
        }
        /// <summary>
        /// Finds the project for an issuer RFC and a month and year through the
        /// CatalogoOrganizacion.xml catalog under the current working directory, then selects it as
        /// the string overload does. It returns the System connection string, or an empty string
        /// with CONFIG left unchanged when no positive project Id is found, including when the
        /// catalog file does not exist.
        /// </summary>
        public static string VerifySelectProject(Int32 mes, Int32 anio, string RFC)
        {
            string strConnection = string.Empty;
            // The path is built from Environment.CurrentDirectory, not from the assembly folder
            // used in GetProjectsCorpByUser, so the result depends on the process's working
            // directory.
            var path = System.IO.Path.Combine(Environment.CurrentDirectory, @"ArchivosExternos\CFDI");
            path = System.IO.Path.Combine(path, "CatalogoOrganizacion.xml");
            DataSet DtsDocumentos = null;
            if (System.IO.File.Exists(path))
            {
                DtsDocumentos = new DataSet();
                DtsDocumentos.ReadXml(path);
            }
            // With a null DataSet (no catalog file), the helper returns 0, so the block below is
            // skipped.
            Int32 idProyecto = GetProjectIdFromExcercice(mes, anio, RFC, DtsDocumentos);

            if (idProyecto > 0)
            {
                // The local and licensing lookup, the CONFIG assignments and the connection-string
                // building below follow the same steps as the string overload, keyed by the Id
                // taken from the catalog.
                var VMclsProyecto = new CLS_Project().GetProjectFromSys(Convert.ToInt32(idProyecto));
                if (VMclsProyecto == null)
                {
                    using (var VMsrvLicensingServicio = new Service())
                    {
                        VMsrvLicensingServicio.AuthSoapHdValue = new AuthSoapHd()
                        {
                            UserName = CLS_Encryption.Encrypt(CLS_Encryption.AES256_Decrypt(Resources.AuthSoapHdValueVal)),
                            Password = CLS_Encryption.Encrypt(CLS_Encryption.AES256_Decrypt(Resources.AuthSoapHdValueValE))
                        };
                        var VMclsProyectoFromLicensing = VMsrvLicensingServicio.GetProject(Convert.ToInt32(idProyecto));
                        if (VMclsProyectoFromLicensing == null)
                            throw new Exception(string.Format(Resources.ErrorIdLicence, idProyecto));
                        VMclsProyecto = new CLS_ProjectInfo()
                        {
                            EstuderDatabase = VMclsProyectoFromLicensing.EstuderDatabsase,
                            PasswordDatabase = VMclsProyectoFromLicensing.PasswordDatabase,
                            EbookDatabase = VMclsProyectoFromLicensing.EbookDatabase,
                            PasswordPassword = VMclsProyectoFromLicensing.PasswordPassword,
                            ConfigurationName = VMclsProyectoFromLicensing.ConfigurationName,
                            PasswordServer = VMclsProyectoFromLicensing.PasswordServer,
                            PasswordUser = VMclsProyectoFromLicensing.PasswordUser,
                            IdSerial = 0,
                            Id = VMclsProyectoFromLicensing.Id,
                            LicenseObjectId = VMclsProyectoFromLicensing.LicenseObjectId,
                            LicenseSerial = string.Empty
                        };
                    }
                }
                CONFIG.DbEstuder = VMclsProyecto.EstuderDatabase;
                CONFIG.DbPass = VMclsProyecto.PasswordDatabase;
                CONFIG.DbSystem = VMclsProyecto.EbookDatabase;
                CONFIG.Password = VMclsProyecto.PasswordPassword;
                CONFIG.ProjectName = VMclsProyecto.ConfigurationName;
                CONFIG.Server = VMclsProyecto.PasswordServer;
                CONFIG.Username = VMclsProyecto.PasswordUser;
                CONFIG.LicenseCode = VMclsProyecto.IdSerial.ToString();
                CONFIG.ProjectCode = VMclsProyecto.Id.ToString();
                CONFIG.LicenseObjectId = VMclsProyecto.LicenseObjectId;
                CONFIG.LicenseSerial = VMclsProyecto.LicenseSerial;

                if (!string.IsNullOrEmpty(CONFIG.Username))
                {
                    CONFIG.SystemConnectionString = string.Format(LORVAVEX.PROCNASA.GLOBAL.CONFIG.OBJ_MSSQLSQLSERVER, CONFIG.Server.ToString().Trim(), CONFIG.Username.ToString().Trim(), CONFIG.Password.ToString().Trim(), CONFIG.DbSystem.ToString().Trim());
                    CONFIG.PassConnectionString = string.Format(LORVAVEX.PROCNASA.GLOBAL.CONFIG.OBJ_MSSQLSQLSERVER, CONFIG.Server.ToString().Trim(), CONFIG.Username.ToString().Trim(), CONFIG.Password.ToString().Trim(), CONFIG.DbPass.ToString().Trim());
                    CONFIG.EstuderConnectionString = string.Format(LORVAVEX.PROCNASA.GLOBAL.CONFIG.OBJ_MSSQLSQLSERVER, CONFIG.Server.ToString().Trim(), CONFIG.Username.ToString().Trim(), CONFIG.Password.ToString().Trim(), CONFIG.DbEstuder.ToString().Trim());
                }
                else
                {
                    CONFIG.SystemConnectionString = string.Format(LORVAVEX.PROCNASA.GLOBAL.CONFIG.OBJ_MSSQLSTRINGCONNECWINDOW, CONFIG.DbSystem.ToString().Trim(), CONFIG.Server.ToString().Trim());
                    CONFIG.PassConnectionString = string.Format(LORVAVEX.PROCNASA.GLOBAL.CONFIG.OBJ_MSSQLSTRINGCONNECWINDOW, CONFIG.DbPass.ToString().Trim(), CONFIG.Server.ToString().Trim());
                    CONFIG.EstuderConnectionString = string.Format(LORVAVEX.PROCNASA.GLOBAL.CONFIG.OBJ_MSSQLSTRINGCONNECWINDOW, CONFIG.DbEstuder.ToString().Trim(), CONFIG.Server.ToString().Trim());
                }
                CONFIG.CONN_STRING_SIST = CONFIG.EstuderConnectionString;
                CONFIG.CONN_STRING_PASS = CONFIG.PassConnectionString;
                CONFIG.CONN_STRING_BOOK = CONFIG.SystemConnectionString;
                CONFIG.CLAVE_SISTEMA = Resources.ProgramName;
                // The return value is captured before the connection test, but a failed test
                // throws, so callers receive it only for a reachable database.
                strConnection = CONFIG.SystemConnectionString;
                if (!SqlHelper.VerifyDatabaseConnection(CONFIG.SystemConnectionString))
                    throw new Exception(string.Format(Resources.ErrorIdConnection, idProyecto));
            }

            return strConnection;
        }
        /// <summary>
        /// Returns the project Id stored in the Catalogo table for the first row whose RFCEmisor
        /// equals RFC. Only that first match is read, even when several rows match. The result is 0
        /// when the DataSet is null or empty, the table is missing, no row matches, or the period
        /// column does not exist.
        /// </summary>
        private static Int32 GetProjectIdFromExcercice(Int32 Period,Int32 Excercice , string RFC, DataSet DtsDocument)
        {
            Int32 Id = 0;
            if (DtsDocument != null && DtsDocument.Tables.Count > 0)
            {
                if (DtsDocument.Tables.Contains("Catalogo"))
                {
                    // The RFC is placed inside quotes in a DataTable.Select filter expression, so
                    // the comparison is an exact string match against RFCEmisor.
                    DataRow[] RGN = DtsDocument.Tables["Catalogo"].Select(string.Format("RFCEmisor='{0}'", RFC));
                    if (RGN != null && RGN.Count() > 0)
                    {
                        string sPeriod = string.Empty;
                        // Months 1 to 6 map to a column named "Ene-Jun" plus the year, and months
                        // 7 to 12 to "Jul-Dic" plus the year. For example, Period 8 with Excercice
                        // 7 looks up column "Jul-Dic7". Any other month leaves sPeriod empty, so
                        // the result is 0 unless a column has that empty name.
                        switch (Period)
                        {
                            case 1:
                            case 2:
                            case 3:
                            case 4:
                            case 5:
                            case 6:
                                sPeriod = string.Format("Ene-Jun{0}", Excercice);
                                break;
                            case 7:
                            case 8:
                            case 9:
                            case 10:
                            case 11:
                            case 12:
                                sPeriod = string.Format("Jul-Dic{0}", Excercice);
                                break;
                        }

                        if (RGN[0].Table.Columns.Contains(sPeriod))
                            Id = Convert.ToInt32(RGN[0][sPeriod]);
                    }
                }
            }
            return Id;
        }
        /// <summary>
        /// Resolves a project Id with the same catalog rules as GetProjectIdFromExcercice, but
        /// without selecting the project or touching CONFIG.
        /// </summary>
        public static int GetProjectId(Int32 mes, Int32 anio,string RFC)
        {
            var path = System.IO.Path.Combine(Environment.CurrentDirectory, @"ArchivosExternos\CFDI");
            path = System.IO.Path.Combine(path, "CatalogoOrganizacion.xml");
            DataSet DtsDocumentos = null;
            if (System.IO.File.Exists(path))
            {
                DtsDocumentos = new DataSet();
                DtsDocumentos.ReadXml(path);
            }
            // Once a catalog with at least one table has been loaded, its answer is final: a
            // failed match returns 0 rather than falling back to the current project.
            if (DtsDocumentos != null && DtsDocumentos.Tables.Count > 0)
            {
                Int32 Id = 0;
                if (DtsDocumentos.Tables.Contains("Catalogo"))
                {

                    DataRow[] RGN = DtsDocumentos.Tables["Catalogo"].Select(string.Format("RFCEmisor='{0}'", RFC));
                    if (RGN != null && RGN.Count() > 0)
                    {
                        string sPeriod = string.Empty;
                        switch (mes)
                        {
                            case 1:
                            case 2:
                            case 3:
                            case 4:
                            case 5:
                            case 6:
                                sPeriod = string.Format("Ene-Jun{0}", anio);
                                break;
                            case 7:
                            case 8:
                            case 9:
                            case 10:
                            case 11:
                            case 12:
                                sPeriod = string.Format("Jul-Dic{0}", anio);
                                break;
                        }

                        if (RGN[0].Table.Columns.Contains(sPeriod))
                            Id = Convert.ToInt32(RGN[0][sPeriod]);
                    }
                }
                return Id;
            }
            // Only when the catalog file is missing or has no tables does this return the Id of
            // the project currently selected in CONFIG, parsed from its ProjectCode text.
            return Convert.ToInt32(CONFIG.ProjectCode);
        }
        #endregion
    }
}
