// Stand-in for SQL Server, for the code that opens System.Data.SqlClient itself (the CFDI import's save: SqlConnection,
// SqlTransaction, SqlCommand, SqlBulkCopy). It listens on 127.0.0.1 and speaks the part of TDS 7.4 that SqlClient sends
// for that work: pre-login (no encryption), login, SQL batches, parameterised commands (sp_executesql), begin / commit /
// rollback of a transaction, and SqlBulkCopy (its metadata query, "insert bulk" and the rows). Every statement runs as
// sent on the PostgreSQL database the login names (Npgsql, with the login's user and password), with no translation: one
// that PostgreSQL can't run comes back as a SQL error with PostgreSQL's message. Row sets and counts go back with the
// types the PostgreSQL columns have.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Npgsql;

namespace SqlServerStandIn
{
    /// <summary>
    /// Start binds the listener to the loopback address and hands each accepted connection to a
    /// Session, which runs on its own background thread. A Session reads one TDS message at a time,
    /// lets Handle answer it into a TdsWriter, and sends that reply before it reads the next, so
    /// requests on one connection never overlap. The Session holds the PostgreSQL connection opened
    /// at login, the open transaction, and the table named by the last "insert bulk", which the
    /// next bulk-load message consumes. Statements and transactions rely on login having run first
    /// on the connection.
    /// </summary>
    public class SqlServerStandInServer
    {
        private TcpListener _listener;

        public int Port { get; private set; }
        /// <summary>The PostgreSQL server the statements run on.</summary>
        public string PostgresHost { get; set; } = "127.0.0.1";
        public int PostgresPort { get; set; } = 5432;
        /// <summary>Where each login and statement is logged (one line); null logs nothing.</summary>
        public TextWriter Log { get; set; }

        /// <summary>mono SqlServerStandIn.exe [port, default 1433] [PostgreSQL host:port, default 127.0.0.1:5432]</summary>
        public static void Main(string[] args)
        {
            var server = new SqlServerStandInServer { Log = Console.Out };
            if (args.Length > 1)
            {
                string[] hostPort = args[1].Split(':');
                server.PostgresHost = hostPort[0];
                if (hostPort.Length > 1) server.PostgresPort = int.Parse(hostPort[1], CultureInfo.InvariantCulture);
            }
            server.Start(args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 1433);
            Console.WriteLine("SQL Server stand-in en 127.0.0.1:{0}, PostgreSQL en {1}:{2}", server.Port, server.PostgresHost, server.PostgresPort);
            using (var stop = new ManualResetEvent(false))
            {
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            server.Stop();
        }

        public void Start(int port)
        {
            Port = port;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "SqlServerStandIn" }.Start();
        }

        public void Stop()
        {
            var listener = _listener;
            _listener = null;
            listener?.Stop();
        }

        private void Listen()
        {
            var listener = _listener;
            while (listener != null && _listener != null)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                var session = new Session(this, client);
                new Thread(session.Run) { IsBackground = true, Name = "SqlServerStandIn session" }.Start();
            }
        }

        internal void Write(string format, params object[] args)
        {
            var log = Log;
            if (log == null) return;
            lock (log) log.WriteLine(format, args);
        }

        /// <summary>One client connection and its PostgreSQL connection and transaction.</summary>
        private class Session
        {
            private const int PacketSize = 4096;
            private const string ServerName = "SqlServerStandIn";
            private static readonly Regex BulkMetadataQuery = new Regex(@"^\s*select @@trancount;\s*SET FMTONLY ON select \* from (?<table>.+?) SET FMTONLY OFF",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            private static readonly Regex InsertBulk = new Regex(@"^\s*insert bulk (?<table>.+?)\s*\(", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            private static readonly Regex Facets = new Regex(@"\((?<a>\d+)(,\s*(?<b>\d+))?\)");

            private readonly SqlServerStandInServer _server;
            private readonly TcpClient _client;
            private Stream _stream;
            private NpgsqlConnection _pg;
            private NpgsqlTransaction _transaction;
            private long _transactionId;
            private string _bulkTable;

            public Session(SqlServerStandInServer server, TcpClient client)
            {
                _server = server;
                _client = client;
            }

            public void Run()
            {
                try
                {
                    _stream = _client.GetStream();
                    byte type, status;
                    byte[] payload;
                    while (TdsPackets.Read(_stream, out type, out status, out payload))
                    {
                        var reply = new TdsWriter();
                        // Both reset flags are handled alike: the open transaction is rolled back
                        // even for the flag that keeps it in SQL Server. PostgreSQL session state,
                        // such as temporary tables or settings, is kept, whereas
                        // sp_reset_connection clears it.
                        if ((status & 0x18) != 0)
                        {
                            // A pooled connection taken again: sp_reset_connection, acknowledged with its ENVCHANGE.
                            EndTransaction(false);
                            _bulkTable = null;
                            reply.EnvChange(18, new byte[0], new byte[0]);
                        }
                        if (!Handle(type, new TdsReader(payload), reply)) break;
                        TdsPackets.Write(_stream, TdsPackets.Reply, reply.ToArray(), PacketSize);
                    }
                }
                catch (IOException) { }
                catch (Exception ex) { _server.Write("sesión terminada: {0}", ex); }
                finally
                {
                    EndTransaction(false);
                    _pg?.Dispose();
                    _client.Close();
                }
            }

            /// <summary>Answers one message; false when the connection must be closed after the reply (failed login).</summary>
            private bool Handle(byte type, TdsReader r, TdsWriter reply)
            {
                switch (type)
                {
                    case TdsPackets.PreLogin:
                        PreLogin(reply);
                        return true;
                    case TdsPackets.Login7:
                        return Login(r, reply);
                    case TdsPackets.SqlBatch:
                        r.SkipAllHeaders();
                        string batch = r.Chars((r.Length - r.Position) / 2);
                        Execute(batch, new List<KeyValuePair<string, object>>(), false, reply);
                        return true;
                    case TdsPackets.Rpc:
                        Rpc(r, reply);
                        return true;
                    case TdsPackets.TransactionManager:
                        TransactionRequest(r, reply);
                        return true;
                    case TdsPackets.BulkLoad:
                        BulkLoad(r, reply);
                        return true;
                    // Nothing is cancelled: each request has already been answered before the next
                    // message is read, so the attention is only acknowledged.
                    case TdsPackets.Attention:
                        reply.DoneToken(TdsWriter.Done, TdsWriter.DoneAttention, 0, 0);
                        return true;
                    default:
                        reply.Error(40, 20, string.Format("Mensaje TDS 0x{0:X2} no soportado", type), ServerName);
                        reply.DoneToken(TdsWriter.Done, TdsWriter.DoneError, 0, 0);
                        return true;
                }
            }

            /// <summary>Options VERSION (14.0), ENCRYPTION (not supported: nothing is encrypted), INSTOPT and MARS (off).</summary>
            private static void PreLogin(TdsWriter reply)
            {
                reply.Write(new byte[]
                {
                    0x00, 0, 21, 0, 6,
                    0x01, 0, 27, 0, 1,
                    0x02, 0, 28, 0, 1,
                    0x04, 0, 29, 0, 1,
                    0xFF,
                    14, 0, 0x0F, 0xA0, 0, 0,
                    0x02,
                    0x00,
                    0x00
                });
            }

            private bool Login(TdsReader r, TdsWriter reply)
            {
                r.Position = 40;
                int userOffset = r.UShort(), userLength = r.UShort();
                int passwordOffset = r.UShort(), passwordLength = r.UShort();
                r.Position = 68;
                int databaseOffset = r.UShort(), databaseLength = r.UShort();
                string user = r.TextAt(userOffset, userLength);
                string database = r.TextAt(databaseOffset, databaseLength);
                r.Position = passwordOffset;
                // LOGIN7 sends the password with each byte's nibbles swapped and XORed with 0xA5.
                byte[] scrambled = r.Bytes(passwordLength * 2);
                byte[] plain = scrambled.Select(b => (byte)(((b ^ 0xA5) >> 4) | (((b ^ 0xA5) << 4) & 0xF0))).ToArray();
                string password = System.Text.Encoding.Unicode.GetString(plain);
                // An empty database name falls back to the user's name, whereas SQL Server would
                // use the login's default database.
                if (string.IsNullOrEmpty(database)) database = user;

                var builder = new NpgsqlConnectionStringBuilder
                {
                    Host = _server.PostgresHost,
                    Port = _server.PostgresPort,
                    Database = database,
                    Username = user,
                    Password = password,
                    Enlist = false
                };
                try
                {
                    _pg = new NpgsqlConnection(builder.ConnectionString);
                    _pg.Open();
                }
                catch (Exception ex)
                {
                    _server.Write("login de {0} a {1} rechazado: {2}", user, database, ex.Message);
                    reply.Error(18456, 14, string.Format("Login failed for user '{0}'. {1}", user, ex.Message), ServerName);
                    reply.DoneToken(TdsWriter.Done, TdsWriter.DoneError, 0, 0);
                    TdsPackets.Write(_stream, TdsPackets.Reply, reply.ToArray(), PacketSize);
                    return false;
                }
                _server.Write("login de {0} a {1}", user, database);
                reply.EnvChange(1, database, "master");
                reply.EnvChange(7, TdsWriter.Collation, new byte[0]);
                reply.EnvChange(2, "us_english", string.Empty);
                reply.LoginAck(ServerName);
                reply.EnvChange(4, PacketSize.ToString(CultureInfo.InvariantCulture), PacketSize.ToString(CultureInfo.InvariantCulture));
                reply.DoneToken(TdsWriter.Done, TdsWriter.DoneFinal, 0, 0);
                return true;
            }

            /// <summary>sp_executesql (procedure id 10 or its name): the statement, its declarations, then the values.</summary>
            private void Rpc(TdsReader r, TdsWriter reply)
            {
                r.SkipAllHeaders();
                ushort nameLength = r.UShort();
                string procedure = nameLength == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "?") : r.Chars(nameLength);
                r.UShort();
                var values = new List<KeyValuePair<string, object>>();
                while (!r.AtEnd && r.Peek() != 0x80 && r.Peek() != 0xFF)
                {
                    string name = r.BVarChar();
                    r.Byte();
                    TdsColumn type = r.TypeInfo();
                    values.Add(new KeyValuePair<string, object>(name, r.Value(type)));
                }
                // Only sp_executesql is run; any other procedure gets error 2812, while SQL Server
                // would run it.
                if (!procedure.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0)
                {
                    reply.Error(2812, 16, string.Format("Could not find stored procedure '{0}'.", procedure), ServerName);
                    reply.DoneToken(TdsWriter.DoneProc, TdsWriter.DoneError, 0, 0);
                    return;
                }
                // The parameter declarations, the second value, are dropped, so parameter types
                // come from the values and from what PostgreSQL infers, not from the declared SQL
                // Server types.
                Execute(Convert.ToString(values[0].Value), values.Skip(2).ToList(), true, reply);
            }

            private void Execute(string sql, List<KeyValuePair<string, object>> parameters, bool rpc, TdsWriter reply)
            {
                _server.Write("sql: {0}", sql.Length > 300 ? sql.Substring(0, 300) + "..." : sql);
                Match bulk = BulkMetadataQuery.Match(sql);
                if (bulk.Success)
                {
                    BulkMetadata(Unquote(bulk.Groups["table"].Value), reply);
                    return;
                }
                Match insertBulk = InsertBulk.Match(sql);
                if (insertBulk.Success)
                {
                    // Only the table name is kept: the column list and any WITH options of insert
                    // bulk are not read, and the columns come from the COLMETADATA that precedes
                    // the rows.
                    _bulkTable = Unquote(insertBulk.Groups["table"].Value);
                    reply.DoneToken(TdsWriter.Done, TdsWriter.DoneFinal, 0, 0);
                    return;
                }
                byte statementDone = rpc ? TdsWriter.DoneInProc : TdsWriter.Done;
                try
                {
                    using (var cmd = new NpgsqlCommand(sql, _pg, _transaction))
                    {
                        cmd.CommandTimeout = 0;
                        foreach (var p in parameters)
                        {
                            cmd.Parameters.AddWithValue(p.Key.TrimStart('@'), p.Value);
                        }
                        int affected;
                        using (NpgsqlDataReader reader = cmd.ExecuteReader())
                        {
                            do
                            {
                                if (reader.FieldCount > 0) ResultSet(reader, statementDone, reply);
                            } while (reader.NextResult());
                            reader.Close();
                            affected = reader.RecordsAffected;
                        }
                        if (rpc)
                        {
                            if (affected >= 0) reply.DoneToken(TdsWriter.DoneInProc, TdsWriter.DoneMore | TdsWriter.DoneCount, 0, affected);
                            reply.DoneToken(TdsWriter.DoneProc, TdsWriter.DoneFinal, 0, 0);
                        }
                        else
                        {
                            reply.DoneToken(TdsWriter.Done, affected >= 0 ? TdsWriter.DoneCount : TdsWriter.DoneFinal, 0, Math.Max(affected, 0));
                        }
                    }
                }
                catch (Exception ex) when (ex is NpgsqlException || ex is InvalidOperationException || ex is NotSupportedException)
                {
                    SqlError(ex, rpc ? TdsWriter.DoneProc : TdsWriter.Done, reply);
                }
            }

            private void SqlError(Exception ex, byte done, TdsWriter reply)
            {
                var postgres = ex as PostgresException;
                string message = postgres != null ? postgres.MessageText : ex.Message;
                _server.Write("error: {0}", message);
                // Every failure goes back as error 50000, severity 16, with PostgreSQL's text,
                // instead of the specific number and state SQL Server would give.
                reply.Error(50000, 16, message, ServerName);
                reply.DoneToken(done, TdsWriter.DoneError, 0, 0);
            }

            /// <summary>The rows of the current result, with the types of its PostgreSQL columns.</summary>
            private static void ResultSet(NpgsqlDataReader reader, byte done, TdsWriter reply)
            {
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    rows.Add(values);
                }
                var columns = new List<TdsColumn>();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    TdsColumn column = ColumnOf(reader.GetName(i), reader.GetDataTypeName(i), reader.GetFieldType(i));
                    if (column.Type == TdsColumn.DecimalN && column.Precision == 0)
                    {
                        // Unconstrained numeric: the largest scale of its values.
                        column.Precision = 38;
                        column.Scale = (byte)rows.Select(v => v[i] is decimal ? (decimal.GetBits((decimal)v[i])[3] >> 16) & 0xFF : 0).DefaultIfEmpty(0).Max();
                    }
                    columns.Add(column);
                }
                reply.ColMetadata(columns);
                foreach (object[] row in rows) reply.Row(columns, row);
                reply.DoneToken(done, TdsWriter.DoneMore | TdsWriter.DoneCount, TdsWriter.CmdSelect, rows.Count);
            }

            /// <summary>The TDS type a PostgreSQL column is reported with (its name as PostgreSQL gives it).</summary>
            private static TdsColumn ColumnOf(string name, string dataTypeName, Type clrType)
            {
                var c = new TdsColumn { Name = name };
                Match facets = Facets.Match(dataTypeName);
                if (clrType == typeof(int)) { c.Type = TdsColumn.IntN; c.Length = 4; }
                else if (clrType == typeof(short)) { c.Type = TdsColumn.IntN; c.Length = 2; }
                else if (clrType == typeof(long)) { c.Type = TdsColumn.IntN; c.Length = 8; }
                else if (clrType == typeof(bool)) { c.Type = TdsColumn.BitN; c.Length = 1; }
                else if (clrType == typeof(double)) { c.Type = TdsColumn.FloatN; c.Length = 8; }
                else if (clrType == typeof(float)) { c.Type = TdsColumn.FloatN; c.Length = 4; }
                else if (clrType == typeof(Guid)) { c.Type = TdsColumn.Guid; c.Length = 16; }
                else if (clrType == typeof(byte[])) { c.Type = TdsColumn.VarBinary; c.Length = TdsColumn.Max; }
                else if (clrType == typeof(decimal))
                {
                    c.Type = TdsColumn.DecimalN;
                    if (facets.Success)
                    {
                        c.Precision = byte.Parse(facets.Groups["a"].Value, CultureInfo.InvariantCulture);
                        c.Scale = facets.Groups["b"].Success ? byte.Parse(facets.Groups["b"].Value, CultureInfo.InvariantCulture) : (byte)0;
                    }
                }
                else if (clrType == typeof(DateTime) || clrType == typeof(DateTimeOffset))
                {
                    c.Type = dataTypeName == "date" ? TdsColumn.DateN : TdsColumn.DateTimeN;
                    c.Length = 8;
                }
                else
                {
                    c.Type = TdsColumn.NVarChar;
                    int length = facets.Success && clrType == typeof(string) ? int.Parse(facets.Groups["a"].Value, CultureInfo.InvariantCulture) : 0;
                    c.Length = length > 0 && length <= 4000 ? length * 2 : TdsColumn.Max;
                }
                return c;
            }

            /// <summary>
            /// SqlBulkCopy's first batch: @@trancount, the destination's columns (no rows) and sp_tablecollations_100
            /// (colid, name, tds_collation_100, collation_name: one row per column).
            /// </summary>
            private void BulkMetadata(string table, TdsWriter reply)
            {
                var trancount = new List<TdsColumn> { new TdsColumn { Type = TdsColumn.IntN, Length = 4 } };
                reply.ColMetadata(trancount);
                // @@trancount is reported only as 0 or 1, from the transaction begun through the
                // transaction manager request, whereas SQL Server counts nested transactions.
                reply.Row(trancount, new object[] { _transaction != null ? 1 : 0 });
                reply.DoneToken(TdsWriter.Done, TdsWriter.DoneMore | TdsWriter.DoneCount, TdsWriter.CmdSelect, 1);
                List<TdsColumn> columns;
                try
                {
                    using (var cmd = new NpgsqlCommand("SELECT * FROM " + table + " LIMIT 0", _pg, _transaction))
                    using (NpgsqlDataReader reader = cmd.ExecuteReader())
                    {
                        columns = Enumerable.Range(0, reader.FieldCount)
                            .Select(i => ColumnOf(reader.GetName(i), reader.GetDataTypeName(i), reader.GetFieldType(i))).ToList();
                    }
                }
                catch (NpgsqlException ex)
                {
                    SqlError(ex, TdsWriter.Done, reply);
                    return;
                }
                // Unconstrained numeric destinations are described here as decimal(38,10), whereas
                // SQL Server columns always carry their own precision and scale.
                foreach (TdsColumn c in columns.Where(c => c.Type == TdsColumn.DecimalN && c.Precision == 0)) { c.Precision = 38; c.Scale = 10; }
                reply.ColMetadata(columns);
                reply.DoneToken(TdsWriter.Done, TdsWriter.DoneMore, TdsWriter.CmdSelect, 0);

                var collations = new List<TdsColumn>
                {
                    new TdsColumn { Name = "colid", Type = TdsColumn.IntN, Length = 4 },
                    new TdsColumn { Name = "name", Type = TdsColumn.NVarChar, Length = 256 },
                    new TdsColumn { Name = "tds_collation_100", Type = TdsColumn.VarBinary, Length = 5 },
                    new TdsColumn { Name = "collation_name", Type = TdsColumn.NVarChar, Length = 256 }
                };
                reply.ColMetadata(collations);
                // Every column gets null collation fields, whereas SQL Server gives the collation
                // of its character columns.
                for (int i = 0; i < columns.Count; i++) reply.Row(collations, new object[] { i + 1, columns[i].Name, null, null });
                reply.DoneToken(TdsWriter.Done, TdsWriter.DoneCount, TdsWriter.CmdSelect, columns.Count);
            }

            /// <summary>The rows of "insert bulk": their COLMETADATA (the columns SqlBulkCopy matched), ROWs, DONE.</summary>
            private void BulkLoad(TdsReader r, TdsWriter reply)
            {
                var columns = new List<TdsColumn>();
                var rows = new List<object[]>();
                while (!r.AtEnd)
                {
                    byte token = r.Byte();
                    if (token == 0x81)
                    {
                        int count = r.UShort();
                        for (int i = 0; i < count; i++)
                        {
                            r.UInt();
                            r.UShort();
                            TdsColumn c = r.TypeInfo();
                            if (c.Type == 0x22 || c.Type == 0x23 || c.Type == 0x63)
                            {
                                for (int parts = r.Byte(); parts > 0; parts--) r.UsVarChar();
                            }
                            c.Name = r.BVarChar();
                            columns.Add(c);
                        }
                    }
                    else if (token == 0xD1)
                    {
                        rows.Add(columns.Select(c => r.Value(c)).ToArray());
                    }
                    else
                    {
                        break;
                    }
                }
                string table = _bulkTable;
                _bulkTable = null;
                string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", table, string.Join(", ", columns.Select(c => "\"" + c.Name + "\"")),
                    string.Join(", ", columns.Select((c, i) => "@p" + i)));
                _server.Write("bulk: {0} renglones a {1}", rows.Count, table);
                try
                {
                    using (var cmd = new NpgsqlCommand(sql, _pg, _transaction))
                    {
                        cmd.CommandTimeout = 0;
                        foreach (object[] row in rows)
                        {
                            cmd.Parameters.Clear();
                            for (int i = 0; i < row.Length; i++) cmd.Parameters.AddWithValue("p" + i, row[i]);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    reply.DoneToken(TdsWriter.Done, TdsWriter.DoneCount, 0, rows.Count);
                }
                catch (NpgsqlException ex)
                {
                    SqlError(ex, TdsWriter.Done, reply);
                }
            }

            /// <summary>TM_BEGIN_XACT (5), TM_COMMIT_XACT (7), TM_ROLLBACK_XACT (8), answered with their ENVCHANGE.</summary>
            private void TransactionRequest(TdsReader r, TdsWriter reply)
            {
                r.SkipAllHeaders();
                ushort request = r.UShort();
                byte[] descriptor = BitConverter.GetBytes(_transactionId);
                try
                {
                    switch (request)
                    {
                        case 5:
                            byte level = r.Byte();
                            // A begin while a transaction is open rolls that transaction back
                            // first, whereas SQL Server would nest it.
                            EndTransaction(false);
                            // TDS level 5, snapshot, runs as Serializable; levels 0, 2 and any
                            // unknown level run as ReadCommitted.
                            _transaction = _pg.BeginTransaction(level == 1 ? IsolationLevel.ReadUncommitted : level == 3 ? IsolationLevel.RepeatableRead
                                : level == 4 || level == 5 ? IsolationLevel.Serializable : IsolationLevel.ReadCommitted);
                            reply.EnvChange(8, BitConverter.GetBytes(++_transactionId), new byte[0]);
                            break;
                        case 7:
                        case 8:
                            EndTransaction(request == 7);
                            reply.EnvChange((byte)(request == 7 ? 9 : 10), new byte[0], descriptor);
                            break;
                        default:
                            // Save points and any other request are refused with an error, while
                            // SQL Server supports them.
                            throw new NotSupportedException(string.Format("Petición de transacción {0} no soportada", request));
                    }
                    reply.DoneToken(TdsWriter.Done, TdsWriter.DoneFinal, 0, 0);
                }
                catch (Exception ex) when (ex is NpgsqlException || ex is NotSupportedException)
                {
                    _transaction = null;
                    SqlError(ex, TdsWriter.Done, reply);
                }
            }

            private void EndTransaction(bool commit)
            {
                var transaction = _transaction;
                _transaction = null;
                if (transaction == null) return;
                _server.Write(commit ? "commit" : "rollback");
                try
                {
                    if (commit) transaction.Commit(); else transaction.Rollback();
                }
                finally
                {
                    transaction.Dispose();
                }
            }

            /// <summary>[dbo].[tabla] or "tabla" as the plain name PostgreSQL folds (the schema part is dropped).</summary>
            private static string Unquote(string name)
            {
                string last = name.Trim().Split('.').Last();
                return last.Trim('[', ']', '"');
            }
        }
    }
}
