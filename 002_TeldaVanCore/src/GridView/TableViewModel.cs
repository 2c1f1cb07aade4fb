/*
 * Binds the paged grid base to one database table on a connection, giving it that dialect's quoted
 * table and column names, the primary key columns used to locate rows on save, and the analysed
 * column types. OpenReference follows a foreign key from a row, either as a master–detail document
 * or as a new browse of the other table filtered to the row's key values. A read-only,
 * single-select variant reports the first column of the selected row as the checked key. A
 * separate source runs a SQL text on the connection and hands its reader to the export pipeline.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DbShell.Driver.Common.AbstractDb;
using DbShell.Driver.Common.CommonTypeSystem;
using DbShell.Driver.Common.Sql;
using DbShell.Driver.Common.Structure;
using DbShell.Driver.Common.Utility;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Project;
using TeldaVan.Core.Relations;
using TeldaVan.Core.Utility;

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
            RelatedConnection = connection?.Item;
        }

        public TableInfo Table { get; }
        /// <summary>
        /// The asterisk marks unsaved edits in the document header.
        /// </summary>
        public override string HeaderText => Table.FullName.ToString() + (IsModified ? " *" : "");
        protected override DatabaseConnection Connection => _connection;
        public override DocumentConnectionMode ConnectionMode => DocumentConnectionMode.SingleConnection;
        public override string GetCloseConnectionWarning() => IsModified ? "Unsaved changes of table " + Table.FullName : null;
        protected override IDatabaseFactory Factory => _connection.Factory;
        protected override string TableSql => SqlDumper.Format(Factory, "%f", Table.FullName);
        /// <summary>
        /// A table without a primary key gives no key columns, so saving locates rows by all
        /// non-blob columns.
        /// </summary>
        protected override IEnumerable<string> KeyColumns => Table.Columns.Where(c => c.PrimaryKey).Select(c => c.Name);
        protected override DbTypeBase StructureType(string column) => Table.Columns.FirstOrDefault(c => c.Name == column)?.CommonType;
        protected override string QuoteName(string name) => SqlDumper.Format(Factory, "%i", name);
        protected override IDbConnection OpenConnection() => _connection.Connect();

        public bool HasReferences => Table.ForeignKeys.Count > 0 || Table.GetReferences().Any();

        // Follows a reference chosen in the dialog: the other table filtered by the keys of the
        // row, or the referenced and referencing tables as master and detail.
        public void OpenReference(CdlRowWrapper row, bool masterDetail)
        {
            var choose = new ChooseReferenceViewModel(Table);
            // Nothing happens when the dialog is cancelled or no reference is chosen.
            if (!Injecting.Dialog.ShowChooseReferenceWindow(choose) || choose.SelectedValue == null) return;
            var fk = choose.SelectedValue.ForeignKey;
            if (masterDetail)
            {
                MainWindowModel.Instance.AddDocument(new MasterDetailViewModel(new TableViewModel(fk.RefTable, _connection), new TableViewModel(fk.OwnerTable, _connection), fk));
                return;
            }
            var target = new TableViewModel(choose.SelectedValue.Table, _connection);
            // True when going from the table that owns the key to the table it references: the row
            // supplies the key's own columns and filters the referenced ones; in any other case
            // the roles are swapped, e.g. from a referenced row to the rows that point at it.
            bool toRefTable = choose.SelectedValue.Table == fk.RefTable && fk.OwnerTable == Table;
            var rowColumns = toRefTable ? fk.Columns : fk.RefColumns;
            var targetColumns = toRefTable ? fk.RefColumns : fk.Columns;
            // Opening reads the target's structure so its AllColumns exist for the filters below.
            target.Open();
            for (int i = 0; i < rowColumns.Count; i++)
            {
                var value = row.Row[AllColumns.FindIndex(c => c.Name == rowColumns[i])];
                // A null value filters for NULL; any other value becomes an equality with quotes
                // doubled and invariant formatting, e.g. it's becomes ='it''s'.
                target.GetFilter(target.AllColumns.First(c => c.Name == targetColumns[i])).FilterText = value == null ? "NULL" : "='" + System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture).Replace("'", "''") + "'";
            }
            MainWindowModel.Instance.AddDocument(target);
        }
    }

    // Table browse used as a row picker: the first column is the key of the picked row.
    public class TableRowSelectorViewModel : TableViewModel
    {
        public TableRowSelectorViewModel(TableInfo table, DatabaseConnection connection) : base(table, connection)
        {
            // The first column holds the key of the picked row.
            _checkedKeyIndex = 0;
        }

        public override bool IsReadOnly => true;
        public override bool AllowMultiSelect => false;

        protected override void AfterSetSelection()
        {
            // Only the first selected row counts; an empty selection leaves the checked keys
            // unchanged.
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
            // CloseConnection ties the connection's lifetime to the reader, so closing the reader
            // closes the connection opened here.
            return new DbShell.Driver.Common.CommonDataLayer.DataReaderAdapter().AdaptReader(cmd.ExecuteReader(CommandBehavior.CloseConnection));
        }
    }
}
