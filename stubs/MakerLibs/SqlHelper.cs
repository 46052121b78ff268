// Stand-in for the maker's data-access helper LORVAVEX.PROCNASA.DataAccess.SqlHelper, written over PostgreSQL (Npgsql):
// it takes the program's SQL Server connection strings (Data Source=...;Initial Catalog=...;User ID=...;Password=...),
// turns them into Npgsql ones and runs the same plain SQL. Only the members the in-build code calls.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Npgsql;

namespace LORVAVEX.PROCNASA.DataAccess
{
    public static class SqlHelper
    {
        public static string BuildSQLConnectionString(string server, string user, string password, string database)
        {
            return string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3}", server, database, user, password);
        }

        /// <summary>Turns a SQL Server connection string into an Npgsql one; "server,port" gives the port.</summary>
        public static string ToNpgsql(string connectionString)
        {
            var source = new DbConnectionStringBuilder { ConnectionString = connectionString ?? "" };
            var target = new NpgsqlConnectionStringBuilder();
            foreach (string key in source.Keys)
            {
                string value = Convert.ToString(source[key]);
                switch (key.ToLowerInvariant().Replace(" ", ""))
                {
                    case "datasource":
                    case "server":
                    case "host":
                        string[] hostPort = value.Split(',');
                        target.Host = hostPort[0];
                        if (hostPort.Length > 1) target.Port = int.Parse(hostPort[1]);
                        break;
                    case "port": target.Port = int.Parse(value); break;
                    case "initialcatalog":
                    case "database": target.Database = value; break;
                    case "userid":
                    case "uid":
                    case "username": target.Username = value; break;
                    case "password":
                    case "pwd": target.Password = value; break;
                    case "connecttimeout":
                    case "timeout": target.Timeout = int.Parse(value); break;
                }
            }
            return target.ConnectionString;
        }

        public static bool VerifyDatabaseConnection(string connectionString)
        {
            try
            {
                using (var conn = new NpgsqlConnection(ToNpgsql(connectionString)))
                {
                    conn.Open();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static DataTable ExecuteDatatable(string sql, string connectionString)
        {
            return ExecuteDatatable(sql, null, connectionString, 30);
        }

        public static DataTable ExecuteDatatable(string sql, string connectionString, int timeoutSeconds)
        {
            return ExecuteDatatable(sql, null, connectionString, timeoutSeconds);
        }

        /// <summary>Runs a query with its values as @name parameters (keys of <paramref name="parameters"/>).</summary>
        public static DataTable ExecuteDatatable(string sql, Hashtable parameters, string connectionString, int timeoutSeconds = 30)
        {
            using (var conn = new NpgsqlConnection(ToNpgsql(connectionString)))
            using (var cmd = Command(sql, parameters, conn, timeoutSeconds))
            using (var adapter = new NpgsqlDataAdapter(cmd))
            {
                var table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }

        public static int ExecuteNonQuery(string sql, string connectionString)
        {
            return ExecuteNonQuery(sql, null, connectionString);
        }

        public static int ExecuteNonQuery(string sql, Hashtable parameters, string connectionString)
        {
            using (var conn = new NpgsqlConnection(ToNpgsql(connectionString)))
            using (var cmd = Command(sql, parameters, conn, 30))
            {
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        public static object ExecuteScalar(string sql, Hashtable parameters, string connectionString)
        {
            using (var conn = new NpgsqlConnection(ToNpgsql(connectionString)))
            using (var cmd = Command(sql, parameters, conn, 30))
            {
                conn.Open();
                object value = cmd.ExecuteScalar();
                return value == DBNull.Value ? null : value;
            }
        }

        /// <summary>Runs an INSERT into a table with an identity column and returns the new identity.</summary>
        public static int ExecuteInsert(string sql, Hashtable parameters, string connectionString)
        {
            using (var conn = new NpgsqlConnection(ToNpgsql(connectionString)))
            using (var cmd = Command(sql, parameters, conn, 30))
            {
                conn.Open();
                cmd.ExecuteNonQuery();
                using (var identity = new NpgsqlCommand("SELECT lastval()", conn))
                {
                    return Convert.ToInt32(identity.ExecuteScalar());
                }
            }
        }

        /// <summary>The import's save step runs on its own SQL Server connection and transaction (the SQL Server stand-in here).</summary>
        public static int ExecuteNonQuery(string sql, SqlConnection connection, SqlTransaction transaction)
        {
            using (var cmd = new SqlCommand(sql, connection, transaction))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>The import's additional books query on their own SQL Server connection (the SQL Server stand-in here).</summary>
        public static DataTable ExecuteDatatable(string sql, SqlConnection connection)
        {
            using (var cmd = new SqlCommand(sql, connection))
            using (var adapter = new SqlDataAdapter(cmd))
            {
                var table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }

        private static NpgsqlCommand Command(string sql, Hashtable parameters, NpgsqlConnection conn, int timeoutSeconds)
        {
            var cmd = new NpgsqlCommand(sql, conn) { CommandTimeout = timeoutSeconds };
            if (parameters != null)
            {
                foreach (DictionaryEntry p in parameters)
                {
                    cmd.Parameters.AddWithValue(p.Key.ToString().TrimStart('@'), p.Value ?? DBNull.Value);
                }
            }
            return cmd;
        }
    }
}
