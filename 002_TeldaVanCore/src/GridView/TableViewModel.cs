using System.Data;
using System.Linq;
using DbShell.Driver.Common.AbstractDb;
using DbShell.Driver.Common.Sql;
using DbShell.Driver.Common.Structure;
using DbShell.Driver.Common.Utility;
using TeldaVan.Core.Project;

namespace TeldaVan.Core.GridView
{
    // Data of one database table, read and saved through the current connection.
    public class TableViewModel : TableDataViewModelBase
    {
        readonly DatabaseConnection _connection;

        public TableViewModel(TableInfo table, DatabaseConnection connection)
        {
            Table = table;
            _connection = connection;
        }

        public TableInfo Table { get; }
        public override string HeaderText => Table.FullName.ToString() + (IsModified ? " *" : "");
        protected override DatabaseConnection Connection => _connection;
        public override string GetCloseConnectionWarning() => IsModified ? "Unsaved changes of table " + Table.FullName : null;
        protected override IDatabaseFactory Factory => _connection.Factory;
        protected override string TableSql => SqlDumper.Format(Factory, "%f", Table.FullName);
        protected override string QuoteName(string name) => SqlDumper.Format(Factory, "%i", name);
        protected override IDbConnection OpenConnection() => _connection.Connect();
    }

    // Table browse used as a row picker: the first column is the key of the picked row.
    public class TableRowSelectorViewModel : TableViewModel
    {
        public TableRowSelectorViewModel(TableInfo table, DatabaseConnection connection) : base(table, connection)
        {
            _checkedKeyIndex = 0;
        }

        public override bool IsReadOnly => true;
        public override bool AllowMultiSelect => false;

        protected override void AfterSetSelection()
        {
            if (Selection.Rows.Any())
                SetCheckedKeys(new[] { Selection.CdlRows.First().Row[_checkedKeyIndex.Value].SafeToString() });
        }
    }
}

namespace TeldaVan.Core.GridView
{
    // The rows of a query on a connection, read when the export script runs.
    public class TableDataSource : DbShell.Common.ITabularDataSource
    {
        readonly DatabaseConnection _connection;
        readonly string _sql;

        public TableDataSource(DatabaseConnection connection, string sql)
        {
            _connection = connection;
            _sql = sql;
        }

        public DbShell.Driver.Common.CommonDataLayer.ICdlReader CreateReader(DbShell.Common.IShellContext context)
        {
            var cmd = _connection.Connect().CreateCommand();
            cmd.CommandText = _sql;
            return new DbShell.Driver.Common.CommonDataLayer.DataReaderAdapter().AdaptReader(cmd.ExecuteReader(CommandBehavior.CloseConnection));
        }
    }
}
