using System.Collections.Generic;
using System.Data;
using System.Linq;
using DbShell.Driver.Common.AbstractDb;
using DbShell.Driver.Sqlite;

namespace TeldaVan.Core.GridView
{
    // Pages through rows kept in local SQLite storage, e.g. a query result copied there; sorted and
    // filtered in SQLite as a table's rows are.
    public class SqliteStoragePagingModel : TableDataViewModelBase
    {
        readonly SqliteStorage _storage;

        public SqliteStoragePagingModel(SqliteStorage storage)
        {
            _storage = storage;
        }

        public override bool IsReadOnly => true;
        protected override IDatabaseFactory Factory => SqliteDatabaseFactory.Instance;
        protected override IDbConnection OpenConnection() => _storage.OpenConnection();
        protected override string TableSql => "rows";

        // Columns are typed as the source's; their dates are stored as text and read back as DateTime.
        protected override List<object[]> ReadRows(int skip, int take, bool schema)
        {
            if (!schema)
                return base.ReadRows(skip, take, false);
            // The view names a repeated column apart (e.g. "Id:1"); the title stays the query's name.
            base.ReadRows(0, 0, true);
            var paths = AllColumns.Select(c => c.Name).ToList();
            AllColumns = _storage.Structure.Columns.Select((c, i) => new DisplayColumn { Name = c.Name, UniquePath = paths[i], Expr = QuoteName(paths[i]), ResultIndex = i, CommonType = c.CommonType }).ToList();
            return new List<object[]>();
        }

        public override void Close()
        {
            base.Close();
            _storage.Dispose();
        }
    }
}
