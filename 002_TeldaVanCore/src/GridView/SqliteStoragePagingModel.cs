using System.Collections.Generic;
using System.Linq;
using DbShell.Driver.Sqlite;

namespace TeldaVan.Core.GridView
{
    // Pages through rows kept in local SQLite storage, e.g. a query result copied there.
    public class SqliteStoragePagingModel : TableDataViewModelBase
    {
        readonly SqliteStorage _storage;

        public SqliteStoragePagingModel(SqliteStorage storage)
        {
            _storage = storage;
        }

        public override bool IsReadOnly => true;

        protected override int ReadRowCount() => _storage.RowCount;

        protected override List<object[]> ReadRows(int skip, int take, bool schema)
        {
            if (schema)
                AllColumns = _storage.Structure.Columns.Select((c, i) => new DisplayColumn { Name = c.Name, Expr = QuoteName(c.Name), ResultIndex = i, CommonType = c.CommonType }).ToList();
            return _storage.LoadRows(skip, take).Select(r => r.Values).ToList();
        }

        public override void Close()
        {
            base.Close();
            _storage.Dispose();
        }
    }
}
