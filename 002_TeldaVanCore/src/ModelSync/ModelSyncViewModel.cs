using System;
using System.Collections.Generic;
using System.Linq;
using DbShell.Driver.Common.AbstractDb;
using DbShell.Driver.Common.DbDiff;
using DbShell.Driver.Common.Sql;
using DbShell.Driver.Common.Structure;
using ICSharpCode.AvalonEdit.Document;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.Project;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.ModelSync
{
    // One difference between the source and the target model, with the SQL that removes it.
    public class ModelSyncDiffItem : ViewModelBase
    {
        bool _isChecked;

        public ModelSyncDiffItem(DbDiffActionType actionType, string name, string sql)
        {
            ActionType = actionType;
            Name = name;
            Sql = sql;
            _isChecked = actionType != DbDiffActionType.Ignore;
        }

        public event Action CheckedChanged;
        public DbDiffActionType ActionType { get; }
        public string Name { get; }
        public string Sql { get; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value && ActionType != DbDiffActionType.Ignore;
                NotifyChanged("IsChecked");
                CheckedChanged?.Invoke();
            }
        }

        public override string ToString() => ActionType + " " + Name;
    }

    // Compares the source structure with the target (the current database) by tables, columns
    // and foreign keys; the checked differences make the Script that Merge runs on the target.
    public class ModelSyncViewModel : DocumentViewModel
    {
        readonly IDatabaseFactory _factory;

        public ModelSyncViewModel(DatabaseInfo source, DatabaseInfo target, IDatabaseFactory factory)
        {
            _factory = factory;
            foreach (var table in source.Tables)
            {
                var other = target.FindTable(table.FullName);
                Objects.Add(other == null ? Item(DbDiffActionType.Create, table.FullName, CreateTableSql(table)) : Item(DbDiffActionType.Ignore, table.FullName, null));
                if (other == null) continue;
                foreach (var column in table.Columns)
                {
                    var otherColumn = other.Columns.FirstOrDefault(c => c.Name == column.Name);
                    string name = table.FullName + "." + column.Name;
                    if (otherColumn == null)
                        Columns.Add(Item(DbDiffActionType.Create, name, Format("^alter ^table %f ^add %s", table.FullName, ColumnSql(column))));
                    else if (otherColumn.DataType != column.DataType || otherColumn.NotNull != column.NotNull)
                        Columns.Add(Item(DbDiffActionType.Alter, name, Format("^alter ^table %f ^alter ^column %s", table.FullName, ColumnSql(column))));
                    else
                        Columns.Add(Item(DbDiffActionType.Ignore, name, null));
                }
                foreach (var column in other.Columns.Where(c => table.Columns.All(x => x.Name != c.Name)))
                    Columns.Add(Item(DbDiffActionType.Drop, table.FullName + "." + column.Name, Format("^alter ^table %f ^drop ^column %i", table.FullName, column.Name)));
                foreach (var fk in table.ForeignKeys.Where(k => other.ForeignKeys.All(x => x.Name != k.Name)))
                    Keys.Add(Item(DbDiffActionType.Create, fk.Name, Format("^alter ^table %f ^add %s", table.FullName, ForeignKeySql(fk))));
                foreach (var fk in other.ForeignKeys.Where(k => table.ForeignKeys.All(x => x.Name != k.Name)))
                    Keys.Add(Item(DbDiffActionType.Drop, fk.Name, Format("^alter ^table %f ^drop ^constraint %i", table.FullName, fk.Name)));
            }
            foreach (var table in target.Tables.Where(t => source.FindTable(t.FullName) == null))
                Objects.Add(Item(DbDiffActionType.Drop, table.FullName, Format("^drop ^table %f", table.FullName)));
            UpdateScript();
        }

        public override string HeaderText => "Model synchronization";
        public List<ModelSyncDiffItem> Objects { get; } = new List<ModelSyncDiffItem>();
        public List<ModelSyncDiffItem> Columns { get; } = new List<ModelSyncDiffItem>();
        public List<ModelSyncDiffItem> Keys { get; } = new List<ModelSyncDiffItem>();
        public TextDocument Script { get; } = new TextDocument();

        IEnumerable<ModelSyncDiffItem> CheckedItems => Objects.Concat(Columns).Concat(Keys).Where(x => x.IsChecked);

        ModelSyncDiffItem Item(DbDiffActionType action, object name, string sql)
        {
            var item = new ModelSyncDiffItem(action, name.ToString(), sql);
            item.CheckedChanged += UpdateScript;
            return item;
        }

        string Format(string format, params object[] args) => SqlDumper.Format(_factory, format, args);

        string ColumnSql(ColumnInfo column) => Format("%i %s", column.Name, column.DataType) + (column.NotNull ? Format(" ^not ^null") : "");

        string ForeignKeySql(ForeignKeyInfo fk) =>
            Format("^constraint %i ^foreign ^key (%s) ^references %f (%s)", fk.Name, string.Join(", ", fk.Columns.Select(c => Format("%i", c))), fk.RefTableName, string.Join(", ", fk.RefColumns.Select(c => Format("%i", c))));

        string CreateTableSql(TableInfo table) =>
            Format("^create ^table %f (\n  %s\n)", table.FullName, string.Join(",\n  ", table.Columns.Select(ColumnSql).Concat(table.ForeignKeys.Select(ForeignKeySql))));

        void UpdateScript() => Script.Text = string.Join(";\n", CheckedItems.Select(x => x.Sql));

        public override bool SaveToFile()
        {
            Merge();
            return true;
        }

        public void Merge()
        {
            var items = CheckedItems.ToList();
            if (items.Count == 0 || !Injecting.Dialog.ShowMergeModelWindow(new MergeModelDialogModel(items))) return;
            if (!Injecting.Dialog.ConfirmSql(Script.Text, DatabaseConnection.Current)) return;
            using (var conn = DatabaseConnection.Current.Connect())
            {
                foreach (var item in items)
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = item.Sql;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            DatabaseConnection.Current.RequestAnalysis(false);
        }
    }
}
