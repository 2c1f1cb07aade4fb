// Stand-in for the maker's DbShell driver library (not available): the SQLite and SQL Server drivers and the connection provider.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using DbShell.Common;
using DbShell.Driver.Common.AbstractDb;
using DbShell.Driver.Common.CommonDataLayer;
using DbShell.Driver.Common.CommonTypeSystem;
using DbShell.Driver.Common.Sql;
using DbShell.Driver.Common.Structure;
using DbShell.Driver.Sqlite;
using DbShell.Driver.SqlServer;
using Microsoft.Data.Sqlite;

namespace DbShell.Driver.Common.AbstractDb
{
    internal static class AnalyserTool
    {
        public static void Query(DbConnection conn, string sql, Action<IDataRecord> row, params object[] args)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                for (int i = 0; i < args.Length; i++)
                {
                    var p = cmd.CreateParameter();
                    p.ParameterName = "@p" + i;
                    p.Value = args[i];
                    cmd.Parameters.Add(p);
                }
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                        row(reader);
            }
        }

        public static ForeignKeyAction ParseAction(string text) =>
            Enum.TryParse((text ?? "").Replace(" ", "").Replace("_", ""), true, out ForeignKeyAction action) ? action : ForeignKeyAction.NoAction;

        public static string Str(IDataRecord r, int i) => r.IsDBNull(i) ? null : Convert.ToString(r.GetValue(i));
    }

    public static class DatabaseFactories
    {
        private static readonly string[] SqlServerKeys = { "server", "initial catalog", "database", "integrated security", "user id", "uid", "trusted_connection" };

        public static IDatabaseFactory ForConnectionString(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            return SqlServerKeys.Any(builder.ContainsKey) ? (IDatabaseFactory)SqlServerDatabaseFactory.Instance : SqliteDatabaseFactory.Instance;
        }
    }
}

namespace DbShell.Driver.Sqlite
{
    public class SqliteDatabaseFactory : IDatabaseFactory
    {
        public static readonly SqliteDatabaseFactory Instance = new SqliteDatabaseFactory();

        public DbConnection CreateConnection(string connectionString) => new SqliteConnection(connectionString);
        public DataReaderAdapter CreateDataAdapter() => new DataReaderAdapter();
        public IParsingService CreateParsingService() => new SqlParsingService();
        public SqlDumper CreateDumper(TextWriter writer) => new SqliteDumper(writer);

        public DatabaseInfo AnalyseDatabase(DbConnection connection)
        {
            var db = new DatabaseInfo();
            var names = new List<string>();
            AnalyserTool.Query(connection, "SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%' ORDER BY name", r => names.Add(r.GetString(0)));
            foreach (var name in names)
            {
                var table = db.AddTable(new NameWithSchema(null, name));
                AnalyserTool.Query(connection, "SELECT name, type, \"notnull\", pk FROM pragma_table_info(@p0)", r => table.Columns.Add(new ColumnInfo
                {
                    Name = r.GetString(0),
                    DataType = AnalyserTool.Str(r, 1),
                    CommonType = DbTypeBase.FromTypeName(AnalyserTool.Str(r, 1)),
                    NotNull = Convert.ToInt64(r.GetValue(2)) != 0,
                    PrimaryKey = Convert.ToInt64(r.GetValue(3)) != 0,
                }), name);
                ForeignKeyInfo fk = null;
                long lastId = -1;
                AnalyserTool.Query(connection, "SELECT id, \"table\", \"from\", \"to\", on_update, on_delete FROM pragma_foreign_key_list(@p0) ORDER BY id, seq", r =>
                {
                    long id = Convert.ToInt64(r.GetValue(0));
                    if (fk == null || id != lastId)
                    {
                        fk = table.AddForeignKey("FK_" + name + "_" + id, new NameWithSchema(null, r.GetString(1)));
                        fk.OnUpdateAction = AnalyserTool.ParseAction(AnalyserTool.Str(r, 4));
                        fk.OnDeleteAction = AnalyserTool.ParseAction(AnalyserTool.Str(r, 5));
                        lastId = id;
                    }
                    fk.Columns.Add(r.GetString(2));
                    fk.RefColumns.Add(AnalyserTool.Str(r, 3));
                }, name);
                AnalyserTool.Query(connection, "SELECT name, \"unique\", origin FROM pragma_index_list(@p0)", r => table.Indexes.Add(new IndexInfo
                {
                    Name = r.GetString(0),
                    OwnerTable = table,
                    IsUnique = Convert.ToInt64(r.GetValue(1)) != 0,
                    IsPrimaryKey = AnalyserTool.Str(r, 2) == "pk",
                }), name);
                foreach (var index in table.Indexes)
                    AnalyserTool.Query(connection, "SELECT name FROM pragma_index_info(@p0) ORDER BY seqno", r => index.Columns.Add(AnalyserTool.Str(r, 0)), index.Name);
                if (table.Columns.Any(c => c.PrimaryKey) && !table.Indexes.Any(i => i.IsPrimaryKey))
                {
                    // A rowid primary key (INTEGER PRIMARY KEY) has no index of its own.
                    var pk = new IndexInfo { Name = "PK_" + name, OwnerTable = table, IsUnique = true, IsPrimaryKey = true };
                    pk.Columns.AddRange(table.Columns.Where(c => c.PrimaryKey).Select(c => c.Name));
                    table.Indexes.Add(pk);
                }
            }
            AnalyserTool.Query(connection, "SELECT name, sql FROM sqlite_master WHERE type='view' ORDER BY name",
                               r => db.Views.Add(new SqlObjectInfo { FullName = new NameWithSchema(null, r.GetString(0)), CreateSql = AnalyserTool.Str(r, 1) }));
            db.LoadedPhases = DatabaseAnalysePhase.Tables;
            return db;
        }
    }

    public class SqliteDumper : SqlDumper
    {
        public SqliteDumper(TextWriter writer) : base(writer)
        {
        }

        public override string QuoteIdentifier(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        protected override string FormatBinary(byte[] bytes) => "X'" + BitConverter.ToString(bytes).Replace("-", "") + "'";

        public override string FormatType(DbTypeBase type) => type is DbTypeBlob ? "BLOB" : type is DbTypeString || type == null ? "TEXT" : base.FormatType(type);
    }

    public class SqliteStorage : IDisposable
    {
        private readonly string _file;
        private readonly SqliteConnection _conn;
        private SqliteTransaction _transaction;
        private SqliteCommand _insert;

        public SqliteStorage(TableInfo structure)
        {
            Structure = structure;
            _file = Path.Combine(Path.GetTempPath(), "dbshell_" + Guid.NewGuid().ToString("N") + ".db");
            _conn = new SqliteConnection("Data Source=" + _file + ";Pooling=False");
            _conn.Open();
            var cols = new List<string>();
            var pars = new List<string>();
            for (int i = 0; i < structure.ColumnCount; i++)
            {
                cols.Add("c" + i);
                pars.Add("@c" + i);
            }
            using (var cmd = _conn.CreateCommand())
            {
                // Typed columns compare as the source's do; the view gives them the source's names.
                var dumper = new SqliteDumper(TextWriter.Null);
                cmd.CommandText = "CREATE TABLE data (" + (cols.Count > 0 ? string.Join(", ", cols.Select((c, i) => c + " " + dumper.FormatType(structure.Columns[i].CommonType))) : "dummy") + ");"
                    + "CREATE VIEW rows AS SELECT " + (cols.Count > 0 ? string.Join(", ", cols.Select((c, i) => c + " AS " + dumper.QuoteIdentifier(structure.Columns[i].Name))) : "*") + " FROM data";
                cmd.ExecuteNonQuery();
            }
            _insert = _conn.CreateCommand();
            _insert.CommandText = "INSERT INTO data (" + string.Join(", ", cols) + ") VALUES (" + string.Join(", ", pars) + ")";
            foreach (var p in pars)
                _insert.Parameters.Add(new SqliteParameter(p, DBNull.Value));
        }

        public TableInfo Structure { get; }
        public int RowCount { get; private set; }

        public void Write(ICdlRecord row)
        {
            if (_transaction == null)
            {
                _transaction = _conn.BeginTransaction();
                _insert.Transaction = _transaction;
            }
            for (int i = 0; i < Structure.ColumnCount; i++)
                _insert.Parameters[i].Value = ToStored(i < row.FieldCount ? row[i] : null);
            _insert.ExecuteNonQuery();
            RowCount++;
        }

        private static object ToStored(object value)
        {
            if (value == null)
                return DBNull.Value;
            if (value is string || value is byte[] || value is DateTime || value is decimal || value is Guid || value.GetType().IsPrimitive || value == DBNull.Value)
                return value;
            return value.ToString();
        }

        public void Flush()
        {
            _transaction?.Commit();
            _transaction = null;
        }

        // A new connection to the stored rows; the view "rows" names their columns as the structure does.
        public IDbConnection OpenConnection()
        {
            var conn = new SqliteConnection(_conn.ConnectionString);
            conn.Open();
            return conn;
        }

        public void Dispose()
        {
            Flush();
            _insert.Dispose();
            _conn.Dispose();
            File.Delete(_file);
        }
    }
}

namespace DbShell.Driver.SqlServer
{
    public class SqlServerDatabaseFactory : IDatabaseFactory
    {
        public static readonly SqlServerDatabaseFactory Instance = new SqlServerDatabaseFactory();

        public DbConnection CreateConnection(string connectionString) => new SqlConnection(connectionString);
        public DataReaderAdapter CreateDataAdapter() => new DataReaderAdapter();
        public IParsingService CreateParsingService() => new SqlParsingService();
        public SqlDumper CreateDumper(TextWriter writer) => new SqlServerDumper(writer);

        public DatabaseInfo AnalyseDatabase(DbConnection connection)
        {
            var db = new DatabaseInfo();
            AnalyserTool.Query(connection, "SELECT s.name, t.name FROM sys.tables t JOIN sys.schemas s ON s.schema_id = t.schema_id ORDER BY s.name, t.name",
                               r => db.AddTable(new NameWithSchema(r.GetString(0), r.GetString(1))));
            AnalyserTool.Query(connection, @"SELECT s.name, t.name, c.name, ty.name, c.is_nullable,
  CASE WHEN EXISTS(SELECT * FROM sys.indexes i JOIN sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id
                   WHERE i.object_id = t.object_id AND i.is_primary_key = 1 AND ic.column_id = c.column_id) THEN 1 ELSE 0 END, c.max_length, c.precision, c.scale
FROM sys.columns c JOIN sys.tables t ON t.object_id = c.object_id JOIN sys.schemas s ON s.schema_id = t.schema_id
JOIN sys.types ty ON ty.user_type_id = c.user_type_id ORDER BY t.object_id, c.column_id", r =>
            {
                var table = db.FindTable(new NameWithSchema(r.GetString(0), r.GetString(1)));
                string type = r.GetString(3);
                int length = r.GetInt16(6);
                table?.Columns.Add(new ColumnInfo
                {
                    Name = r.GetString(2),
                    DataType = type.Contains("char") || type.Contains("binary") ? type + "(" + (length == -1 ? "max" : (type.StartsWith("n") ? length / 2 : length).ToString()) + ")"
                        : type == "decimal" || type == "numeric" ? type + "(" + r.GetByte(7) + "," + r.GetByte(8) + ")" : type,
                    CommonType = DbTypeBase.FromTypeName(r.GetString(3)),
                    NotNull = !r.GetBoolean(4),
                    PrimaryKey = r.GetInt32(5) == 1,
                });
            });
            var fks = new Dictionary<string, ForeignKeyInfo>();
            AnalyserTool.Query(connection, @"SELECT fk.name, s.name, t.name, rs.name, rt.name, c.name, rc.name, fk.delete_referential_action_desc, fk.update_referential_action_desc
FROM sys.foreign_keys fk JOIN sys.foreign_key_columns fkc ON fkc.constraint_object_id = fk.object_id
JOIN sys.tables t ON t.object_id = fk.parent_object_id JOIN sys.schemas s ON s.schema_id = t.schema_id
JOIN sys.tables rt ON rt.object_id = fk.referenced_object_id JOIN sys.schemas rs ON rs.schema_id = rt.schema_id
JOIN sys.columns c ON c.object_id = fkc.parent_object_id AND c.column_id = fkc.parent_column_id
JOIN sys.columns rc ON rc.object_id = fkc.referenced_object_id AND rc.column_id = fkc.referenced_column_id
ORDER BY fk.object_id, fkc.constraint_column_id", r =>
            {
                var key = r.GetString(1) + "." + r.GetString(0);
                if (!fks.TryGetValue(key, out var fk))
                {
                    var table = db.FindTable(new NameWithSchema(r.GetString(1), r.GetString(2)));
                    if (table == null)
                        return;
                    fk = fks[key] = table.AddForeignKey(r.GetString(0), new NameWithSchema(r.GetString(3), r.GetString(4)));
                    fk.OnDeleteAction = AnalyserTool.ParseAction(r.GetString(7));
                    fk.OnUpdateAction = AnalyserTool.ParseAction(r.GetString(8));
                }
                fk.Columns.Add(r.GetString(5));
                fk.RefColumns.Add(r.GetString(6));
            });
            var indexes = new Dictionary<string, IndexInfo>();
            AnalyserTool.Query(connection, @"SELECT s.name, t.name, i.name, i.is_unique, i.is_primary_key, c.name
FROM sys.indexes i JOIN sys.tables t ON t.object_id = i.object_id JOIN sys.schemas s ON s.schema_id = t.schema_id
JOIN sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id
JOIN sys.columns c ON c.object_id = ic.object_id AND c.column_id = ic.column_id
WHERE ic.is_included_column = 0 ORDER BY t.object_id, i.index_id, ic.key_ordinal", r =>
            {
                var key = r.GetString(0) + "." + r.GetString(1) + "." + r.GetString(2);
                if (!indexes.TryGetValue(key, out var index))
                {
                    var table = db.FindTable(new NameWithSchema(r.GetString(0), r.GetString(1)));
                    table.Indexes.Add(index = indexes[key] = new IndexInfo { Name = r.GetString(2), OwnerTable = table, IsUnique = r.GetBoolean(3), IsPrimaryKey = r.GetBoolean(4) });
                }
                index.Columns.Add(r.GetString(5));
            });
            AnalyserTool.Query(connection, @"SELECT s.name, o.name, o.type, OBJECT_DEFINITION(o.object_id) FROM sys.objects o JOIN sys.schemas s ON s.schema_id = o.schema_id
WHERE o.type IN ('V', 'P', 'FN', 'IF', 'TF') AND o.is_ms_shipped = 0 ORDER BY s.name, o.name", r =>
            {
                var type = r.GetString(2).Trim();
                (type == "V" ? db.Views : db.Functions).Add(new SqlObjectInfo { FullName = new NameWithSchema(r.GetString(0), r.GetString(1)), CreateSql = AnalyserTool.Str(r, 3), IsProcedure = type == "P" });
            });
            db.LoadedPhases = DatabaseAnalysePhase.Tables;
            return db;
        }
    }

    public class SqlServerDumper : SqlDumper
    {
        public SqlServerDumper(TextWriter writer) : base(writer)
        {
        }

        public override string QuoteIdentifier(string name) => "[" + name.Replace("]", "]]") + "]";

        protected override string QuoteString(string value) => "N" + base.QuoteString(value);
    }
}

namespace DbShell.Core.ConnectionProviders
{
    public class ConnectionProvider : IConnectionProvider
    {
        public ConnectionProvider(IDatabaseFactory factory, string connectionString)
        {
            Factory = factory;
            ConnectionString = connectionString;
        }

        public IDatabaseFactory Factory { get; }
        public string ConnectionString { get; }

        public DbConnection Connect()
        {
            var conn = Factory.CreateConnection(ConnectionString);
            conn.Open();
            return conn;
        }

        public static ConnectionProvider FromString(string connection)
        {
            if (connection.StartsWith("sqlserver://", StringComparison.OrdinalIgnoreCase))
                return new ConnectionProvider(DatabaseFactories.ForConnectionString(connection.Substring("sqlserver://".Length)), connection.Substring("sqlserver://".Length));
            if (connection.StartsWith("sqlite://", StringComparison.OrdinalIgnoreCase))
                return new ConnectionProvider(SqliteDatabaseFactory.Instance, connection.Substring("sqlite://".Length));
            throw new Exception("DBSH-00004 Unknown connection type: " + connection);
        }
    }
}
