/*
 * Lists the schema differences between the two models and runs the chosen ones against the current
 * database. The constructor walks source tables in reference order and records table, column and
 * key differences as ModelSyncDiffItem entries with SQL from TableSqlWriter. It then records
 * tables found only on the target. Each item reports check changes to UpdateScript, which rebuilds
 * Script from CheckedItems. Merge runs those same items after two confirmations and then requests
 * a new analysis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DbShell.Driver.Common.AbstractDb;
using DbShell.Driver.Common.DbDiff;
using DbShell.Driver.Common.Structure;
using ICSharpCode.AvalonEdit.Document;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.Project;
using TeldaVan.Core.TableEditor;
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
            // Ignore items, which are given null SQL here, start unchecked.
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
                // Setting true on an Ignore item still stores false, but the notice and
                // CheckedChanged fire either way, so the script is rebuilt.
                _isChecked = value && ActionType != DbDiffActionType.Ignore;
                NotifyChanged("IsChecked");
                CheckedChanged?.Invoke();
            }
        }

        public override string ToString() => ActionType + " " + Name;
    }

    // Compares the source structure with the target (the current database) by tables, columns,
    // keys and foreign keys; the checked differences make the Script that Merge runs on the target.
    // Keys and foreign keys match by what they do (a changed one is dropped and created again);
    // tables come after the tables they reference.
    public class ModelSyncViewModel : DocumentViewModel
    {
        public ModelSyncViewModel(DatabaseInfo source, DatabaseInfo target, IDatabaseFactory factory)
        {
            var sql = new TableSqlWriter(factory);
            foreach (var table in ByReferences(source.Tables))
            {
                var other = target.FindTable(table.FullName);
                // A table that exists on the target gets an unchecked Ignore entry so it is still
                // listed; only a missing table gets its create statements, joined by ";\n".
                Objects.Add(other == null ? Item(DbDiffActionType.Create, table.FullName, string.Join(";\n", sql.CreateTable(table))) : Item(DbDiffActionType.Ignore, table.FullName, null));
                // Columns and keys are compared only for tables that are present on both sides.
                if (other == null) continue;
                // Single-column foreign keys on a column that is new to the target are written
                // inline with that column's add and left out of the separate foreign key creates
                // below. For example, a source key on a new CustomerId column goes into
                // CustomerId's AddColumn.
                var inlineFks = table.ForeignKeys.Where(k => k.Columns.Count == 1 && other.Columns.All(c => c.Name != k.Columns[0])).ToList();
                foreach (var column in table.Columns)
                {
                    var otherColumn = other.Columns.FirstOrDefault(c => c.Name == column.Name);
                    string name = table.FullName + "." + column.Name;
                    if (otherColumn == null)
                        Columns.Add(Item(DbDiffActionType.Create, name, sql.AddColumn(table.FullName, column, inlineFks.FirstOrDefault(k => k.Columns[0] == column.Name))));
                    else if (otherColumn.DataType != column.DataType || otherColumn.NotNull != column.NotNull)
                        Columns.Add(Item(DbDiffActionType.Alter, name, sql.AlterColumn(table.FullName, column)));
                    else
                        Columns.Add(Item(DbDiffActionType.Ignore, name, null));
                }
                // Target columns that the source lacks become Drop items.
                foreach (var column in other.Columns.Where(c => table.Columns.All(x => x.Name != c.Name)))
                    Columns.Add(Item(DbDiffActionType.Drop, table.FullName + "." + column.Name, sql.DropColumn(table.FullName, column.Name)));
                // Keys are compared by their SQL definition, not by name: an identical key under
                // another name gives no item, and a changed key gives a Drop plus a Create.
                foreach (var fk in other.ForeignKeys.Where(k => table.ForeignKeys.All(x => sql.Definition(x) != sql.Definition(k))))
                    Keys.Add(Item(DbDiffActionType.Drop, fk.Name, sql.DropConstraint(table.FullName, fk.Name)));
                foreach (var key in other.Indexes.Where(k => table.Indexes.All(x => sql.Definition(x) != sql.Definition(k))))
                    Keys.Add(Item(DbDiffActionType.Drop, key.Name, sql.DropKey(table.FullName, key)));
                foreach (var key in table.Indexes.Where(k => other.Indexes.All(x => sql.Definition(x) != sql.Definition(k))))
                    Keys.Add(Item(DbDiffActionType.Create, key.Name, sql.AddKey(table.FullName, key)));
                foreach (var fk in table.ForeignKeys.Where(k => !inlineFks.Contains(k) && other.ForeignKeys.All(x => sql.Definition(x) != sql.Definition(k))))
                    Keys.Add(Item(DbDiffActionType.Create, fk.Name, sql.AddForeignKey(table.FullName, fk)));
            }
            // Tables found only on the target are dropped, listed after all source tables.
            foreach (var table in target.Tables.Where(t => source.FindTable(t.FullName) == null))
                Objects.Add(Item(DbDiffActionType.Drop, table.FullName, sql.Format("^drop ^table %f", table.FullName)));
            UpdateScript();
        }

        public override string HeaderText => "Model synchronization";
        public List<ModelSyncDiffItem> Objects { get; } = new List<ModelSyncDiffItem>();
        public List<ModelSyncDiffItem> Columns { get; } = new List<ModelSyncDiffItem>();
        public List<ModelSyncDiffItem> Keys { get; } = new List<ModelSyncDiffItem>();
        public TextDocument Script { get; } = new TextDocument();

        /// <summary>
        /// Runs key and foreign key drops first, then tables, then columns, then key creates, so a
        /// changed key is dropped before it is created again and new columns exist before keys that
        /// use them. Unchecked items are filtered out after this ordering.
        /// </summary>
        IEnumerable<ModelSyncDiffItem> CheckedItems => Keys.Where(x => x.ActionType == DbDiffActionType.Drop).Concat(Objects).Concat(Columns).Concat(Keys.Where(x => x.ActionType != DbDiffActionType.Drop)).Where(x => x.IsChecked);

        ModelSyncDiffItem Item(DbDiffActionType action, object name, string sql)
        {
            var item = new ModelSyncDiffItem(action, name.ToString(), sql);
            // Every item is wired to UpdateScript, so any check change rewrites the whole script.
            item.CheckedChanged += UpdateScript;
            return item;
        }

        static IEnumerable<TableInfo> ByReferences(IEnumerable<TableInfo> tables)
        {
            var left = tables.ToList();
            while (left.Count > 0)
            {
                // Takes the first remaining table whose foreign keys point only to itself or to
                // tables no longer remaining, so Customers comes before Orders when Orders
                // references it. In a reference cycle no table qualifies, and the first remaining
                // one is taken so the loop still ends.
                var next = left.FirstOrDefault(t => t.ForeignKeys.All(fk => fk.RefTableName == t.FullName || left.All(x => x.FullName != fk.RefTableName))) ?? left[0];
                left.Remove(next);
                yield return next;
            }
        }

        /// <summary>
        /// Statements are joined by ";\n" with no trailing separator; nothing checked gives an
        /// empty script.
        /// </summary>
        void UpdateScript() => Script.Text = string.Join(";\n", CheckedItems.Select(x => x.Sql));

        public override bool SaveToFile()
        {
            // Saving this document means merging into the database, and it reports success even
            // when the merge is cancelled.
            Merge();
            return true;
        }

        public void Merge()
        {
            var items = CheckedItems.ToList();
            // Stops when nothing is checked or the merge window is cancelled; the SQL confirmation
            // then shows the current script text.
            if (items.Count == 0 || !Injecting.Dialog.ShowMergeModelWindow(new MergeModelDialogModel(items))) return;
            if (!Injecting.Dialog.ConfirmSql(Script.Text, DatabaseConnection.Current)) return;
            using (var conn = DatabaseConnection.Current.Connect())
            {
                // Each item runs as its own command on one connection, in CheckedItems order. An
                // exception stops the remaining items, leaves the earlier statements executed and
                // skips the re-analysis.
                foreach (var item in items)
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = item.Sql;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            DatabaseConnection.Current.RequestAnalysis(true);
        }
    }
}
