using System;
using LORVAVEX.PROCNASA.DataAccess;
using SqlServerStandIn;

namespace AuditaNETCore.Tests.Import
{
    /// <summary>
    /// The SQL Server stand-in shared by every test that reaches the import's save (import, -pi, -pxm, engine, service):
    /// one instance, started on first use on 127.0.0.1:1433, where SqlClient goes for the configured Data Source=127.0.0.1.
    /// </summary>
    public static class SqlServerStandInFixture
    {
        private static readonly Lazy<SqlServerStandInServer> server = new Lazy<SqlServerStandInServer>(() =>
        {
            var s = new SqlServerStandInServer();
            s.Start(1433);
            AppDomain.CurrentDomain.DomainUnload += (o, e) => s.Stop();
            return s;
        });

        /// <summary>Starts the stand-in if needed and empties the tables the save writes.</summary>
        public static void Start(string connectionString)
        {
            _ = server.Value;
            foreach (string tabla in new[] { "impCfdiMaestra", "impCfdiMaestraDetalle", "impCfdiMaestraCuentaPredial", "impCfdiMaestraRelacionados",
                "gdClientes", "gdProveedores", "gdEmpleados", "gdProductos", "gdProductosComprados", "gdProductosUsados" })
            {
                SqlHelper.ExecuteNonQuery("DELETE FROM " + tabla, connectionString);
            }
        }

        /// <summary>The next free folio of a book (ebLibros), which the save reserves and advances.</summary>
        public static int Folio(string libro, string connectionString)
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar("SELECT Folio FROM ebLibros WHERE Clave = @Clave",
                new System.Collections.Hashtable { { "@Clave", libro } }, connectionString));
        }
    }
}
