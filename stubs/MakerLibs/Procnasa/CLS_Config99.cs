// Stand-in for LORVAVEX.PROCNASA.BusinessLayer.CLS_Config99 (the maker's PROCNASA library): the program's configuration
// file in the base folder. Here a small plain XML file, Config99.xml, with the server, the user and password, the three
// databases (System/eBook, Pass, Estuder) and the project code and name; Read() loads it and builds the three connection
// strings in the SQL Server form the program uses everywhere. It holds no licence key.
using System;
using System.IO;
using System.Xml.Linq;

namespace LORVAVEX.PROCNASA.BusinessLayer
{
    public class CLS_Config99
    {
        /// <summary>Name of the configuration file looked for in the folder given to the constructor.</summary>
        public const string FileName = "Config99.xml";

        private readonly string _path;

        /// <summary>The first argument (a configuration key; the callers pass "") is not used here.</summary>
        public CLS_Config99(string clave, string path)
        {
            _path = path;
        }

        public string Server { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string DbSystem { get; set; }
        public string DbPass { get; set; }
        public string DbEstuder { get; set; }
        public string ProjectCode { get; set; }
        public string ProjectName { get; set; }

        public string SystemConnectionString { get; set; }
        public string PassConnectionString { get; set; }
        public string EstuderConnectionString { get; set; }
        public string CONN_STRING_SIST { get; set; }
        public string CONN_STRING_PASS { get; set; }
        public string CONN_STRING_BOOK { get; set; }
        public string CLAVE_SISTEMA { get; set; }

        // Set by a project switch from the project's record; never read from the file, which holds no licence: empty.
        public string LicenseCode { get; set; } = string.Empty;
        public string LicenseSerial { get; set; } = string.Empty;
        public string LicenseObjectId { get; set; } = string.Empty;

        /// <summary>Loads the configuration file of the folder and builds the connection strings.</summary>
        public void Read()
        {
            string file = Path.Combine(string.IsNullOrEmpty(_path) ? AppDomain.CurrentDomain.BaseDirectory : _path, FileName);
            if (!File.Exists(file))
            {
                throw new FileNotFoundException(string.Format("No se encontró el archivo de configuración {0}.", file), file);
            }

            XElement root = XDocument.Load(file).Root;
            Server = Value(root, "Server");
            Username = Value(root, "Username");
            Password = Value(root, "Password");
            DbSystem = Value(root, "DbSystem");
            DbPass = Value(root, "DbPass");
            DbEstuder = Value(root, "DbEstuder");
            ProjectCode = Value(root, "ProjectCode");
            ProjectName = Value(root, "ProjectName");

            SystemConnectionString = ConnectionString(DbSystem);
            PassConnectionString = ConnectionString(DbPass);
            EstuderConnectionString = ConnectionString(DbEstuder);
        }

        private string ConnectionString(string database)
        {
            return string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};", Server, database, Username, Password);
        }

        private static string Value(XElement root, string name)
        {
            XElement element = root.Element(name);
            return element == null ? string.Empty : element.Value.Trim();
        }
    }
}
