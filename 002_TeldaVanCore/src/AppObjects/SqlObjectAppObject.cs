/*
 * Wraps a view or function from the database structure, keyed by the prefix it was given plus its
 * full name; its default action opens the object's CreateSql text in a new SQL window.
 * IndexAppObject describes an index by owner-qualified name, column list and kind.
 */
using DbShell.Driver.Common.Structure;
using TeldaVan.Core.MainWindow;

namespace TeldaVan.Core.AppObjects
{
    public class SqlObjectAppObject : AppObject
    {
        readonly string _keyPrefix;

        public SqlObjectAppObject(SqlObjectInfo obj, string keyPrefix)
        {
            Structure = obj;
            _keyPrefix = keyPrefix;
        }

        public SqlObjectInfo Structure { get; private set; }

        public override string DisplayName => Structure.FullName.ToString();

        public override string GetCoveringObjectKey() => _keyPrefix + ":" + DisplayName;

        public override void DefaultAction() => MainWindowModel.Instance.NewSqlWindow(Structure.CreateSql);
    }

    public class IndexAppObject : AppObject
    {
        readonly IndexInfo _index;

        public IndexAppObject(IndexInfo index)
        {
            _index = index;
        }

        public override string DisplayName => _index.OwnerTable.FullName + "." + _index.Name;

        public string Columns => string.Join(", ", _index.Columns);

        /// <summary>
        /// Checked in order, so a primary key reports PRIMARY KEY even when it is also unique.
        /// </summary>
        public string Kind => _index.IsPrimaryKey ? "PRIMARY KEY" : _index.IsUnique ? "UNIQUE" : "INDEX";
    }
}
