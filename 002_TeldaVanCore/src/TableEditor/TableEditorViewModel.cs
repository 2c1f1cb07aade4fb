using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using DbShell.Driver.Common.Sql;
using DbShell.Driver.Common.Structure;
using GalaSoft.MvvmLight.Messaging;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.Project;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.TableEditor
{
    public class ColumnInfoEditor : ViewModelBase
    {
        public ColumnInfo Original { get; set; }
        public string Name { get; set; }
        public string DataType { get; set; }
        public string Length { get; set; }
        public string Scale { get; set; }
        public bool NotNull { get; set; }
        public bool IsComputed { get; set; }
        public bool IsLengthEnabled => DataType != null && (DataType.ToLower().Contains("char") || DataType.ToLower().Contains("binary") || IsScaleEnabled);
        public bool IsScaleEnabled => DataType != null && (DataType.ToLower() == "decimal" || DataType.ToLower() == "numeric");

        public string TypeSql => DataType + (IsLengthEnabled && !string.IsNullOrEmpty(Length) ? "(" + Length + (IsScaleEnabled && !string.IsNullOrEmpty(Scale) ? "," + Scale : "") + ")" : "");
    }

    public class ForeignKeyEditor
    {
        public ForeignKeyInfo Original { get; set; }
        public string Name { get; set; }
        public string ColumnName { get; set; }
        public string RefTableName { get; set; }
        public string RefColumnName { get; set; }
        public ForeignKeyAction OnDeleteAction { get; set; }
        public ForeignKeyAction OnUpdateAction { get; set; }
    }

    public class CheckEditor
    {
        public string Name { get; set; }
        public string Definition { get; set; }
    }

    public class IndexOrKeyColumnEditor
    {
        public string Name { get; set; }
        public override string ToString() => Name;
    }

    public class IndexOrKeyEditor : ViewModelBase
    {
        readonly TableEditorViewModel _owner;

        public IndexOrKeyEditor(TableEditorViewModel owner)
        {
            _owner = owner;
            AddColumnCommand = new RelayCommand(x =>
            {
                foreach (var name in SelectedColumns ?? new List<string>()) Columns.Add(new IndexOrKeyColumnEditor { Name = name });
                NotifyChanged("AvailableColumns");
            });
            RemoveColumnCommand = new RelayCommand(x =>
            {
                foreach (var column in SelectedKeyColumns ?? new List<IndexOrKeyColumnEditor>()) Columns.Remove(column);
                NotifyChanged("AvailableColumns");
            });
        }

        public string Name { get; set; }
        public string ObjectType { get; set; } = "PRIMARY KEY";
        public ObservableCollection<IndexOrKeyColumnEditor> Columns { get; } = new ObservableCollection<IndexOrKeyColumnEditor>();
        public IEnumerable<string> AvailableColumns => _owner.Columns.Select(c => c.Name).Where(n => Columns.All(k => k.Name != n)).ToList();
        public List<string> SelectedColumns { get; set; }
        public List<IndexOrKeyColumnEditor> SelectedKeyColumns { get; set; }
        public ICommand AddColumnCommand { get; }
        public ICommand RemoveColumnCommand { get; }
    }

    public class GoToAddedRowMessage
    {
        public object ItemsSource;
    }

    // Edits the columns, foreign keys, keys and checks of a table (a new one when Table is null);
    // Apply runs the SQL of the changes on the connection.
    public class TableEditorViewModel : DocumentViewModel
    {
        readonly DatabaseConnection _connection;

        public TableEditorViewModel(TableInfo table, DatabaseConnection connection)
        {
            Table = table;
            _connection = connection;
            foreach (var column in table?.Columns ?? new List<ColumnInfo>())
            {
                var type = column.DataType.Split('(', ',', ')');
                Columns.Add(new ColumnInfoEditor { Original = column, Name = column.Name, DataType = type[0], Length = type.ElementAtOrDefault(1), Scale = type.ElementAtOrDefault(2), NotNull = column.NotNull });
            }
            foreach (var fk in table?.ForeignKeys ?? new List<ForeignKeyInfo>())
                ForeignKeys.Add(new ForeignKeyEditor { Original = fk, Name = fk.Name, ColumnName = fk.Columns.FirstOrDefault(), RefTableName = fk.RefTableName?.ToString(), RefColumnName = fk.RefColumns.FirstOrDefault(), OnDeleteAction = fk.OnDeleteAction, OnUpdateAction = fk.OnUpdateAction });
            AddColumnCommand = new RelayCommand(x => Add(Columns, new ColumnInfoEditor { Name = "column" + (Columns.Count + 1), DataType = "int" }));
            AddForeignKeyCommand = new RelayCommand(x => Add(ForeignKeys, new ForeignKeyEditor { Name = "FK_" + (ForeignKeys.Count + 1) }));
            AddKeyCommand = new RelayCommand(x => Add(Keys, new IndexOrKeyEditor(this) { Name = "KEY_" + (Keys.Count + 1) }));
            AddCheckCommand = new RelayCommand(x => Add(Checks, new CheckEditor { Name = "CHK_" + (Checks.Count + 1) }));
            ApplyCommand = new RelayCommand(x => Apply());
        }

        public TableInfo Table { get; private set; }
        public override string HeaderText => Table?.FullName.ToString() ?? "New table";
        public override DocumentConnectionMode ConnectionMode => DocumentConnectionMode.SingleConnection;
        public ObservableCollection<ColumnInfoEditor> Columns { get; } = new ObservableCollection<ColumnInfoEditor>();
        public ObservableCollection<ForeignKeyEditor> ForeignKeys { get; } = new ObservableCollection<ForeignKeyEditor>();
        public ObservableCollection<IndexOrKeyEditor> Keys { get; } = new ObservableCollection<IndexOrKeyEditor>();
        public ObservableCollection<CheckEditor> Checks { get; } = new ObservableCollection<CheckEditor>();
        public IndexOrKeyEditor SelectedKey { get; set; }
        public ICommand AddColumnCommand { get; }
        public ICommand AddForeignKeyCommand { get; }
        public ICommand AddKeyCommand { get; }
        public ICommand AddCheckCommand { get; }
        public ICommand ApplyCommand { get; }

        public static IEnumerable GetObjectTypes() => new[] { "PRIMARY KEY", "UNIQUE", "INDEX" };

        void Add<T>(ObservableCollection<T> list, T item)
        {
            list.Add(item);
            Modify();
            Messenger.Default.Send(new GoToAddedRowMessage { ItemsSource = list });
        }

        string Format(string format, params object[] args) => SqlDumper.Format(_connection.Factory, format, args);

        string ColumnSql(ColumnInfoEditor c) => Format("%i %s", c.Name, c.TypeSql) + (c.NotNull ? Format(" ^not ^null") : "");

        string ReferenceSql(ForeignKeyEditor fk) =>
            Format(" ^references %f (%i)", NameWithSchema.Parse(fk.RefTableName), fk.RefColumnName ?? RefKey(fk))
            + Format(" ^on ^delete %s ^on ^update %s", ActionSql(fk.OnDeleteAction), ActionSql(fk.OnUpdateAction));

        string RefKey(ForeignKeyEditor fk) => _connection.Analysed?.FindTable(NameWithSchema.Parse(fk.RefTableName))?.Columns.FirstOrDefault(c => c.PrimaryKey)?.Name;

        static string ActionSql(ForeignKeyAction action) => action == ForeignKeyAction.NoAction ? "NO ACTION" : action == ForeignKeyAction.SetNull ? "SET NULL" : action == ForeignKeyAction.SetDefault ? "SET DEFAULT" : "CASCADE";

        string KeyColumns(IndexOrKeyEditor key) => string.Join(", ", key.Columns.Select(c => Format("%i", c.Name)));

        // One statement per change. A foreign key on a new column goes into its ADD COLUMN, which
        // also SQLite accepts.
        public List<string> GetSqlCommands(NameWithSchema name)
        {
            var res = new List<string>();
            var inlineFks = ForeignKeys.Where(f => f.Original == null && f.RefTableName != null && Columns.Any(c => c.Original == null && c.Name == f.ColumnName)).ToList();
            if (Table == null)
            {
                var parts = Columns.Select(c => ColumnSql(c) + string.Concat(inlineFks.Where(f => f.ColumnName == c.Name).Select(ReferenceSql)))
                    .Concat(Keys.Where(k => k.ObjectType != "INDEX").Select(k => Format("^constraint %i %s (%s)", k.Name, k.ObjectType, KeyColumns(k))))
                    .Concat(Checks.Select(c => Format("^constraint %i ^check (%s)", c.Name, c.Definition)));
                res.Add(Format("^create ^table %f (\n  %s\n)", name, string.Join(",\n  ", parts)));
            }
            else
            {
                foreach (var column in Table.Columns.Where(o => Columns.All(c => c.Original != o)))
                    res.Add(Format("^alter ^table %f ^drop ^column %i", name, column.Name));
                foreach (var c in Columns.Where(c => c.Original == null))
                    res.Add(Format("^alter ^table %f ^add %s", name, ColumnSql(c) + string.Concat(inlineFks.Where(f => f.ColumnName == c.Name).Select(ReferenceSql))));
                foreach (var c in Columns.Where(c => c.Original != null && (c.TypeSql != c.Original.DataType || c.NotNull != c.Original.NotNull)))
                    res.Add(Format("^alter ^table %f ^alter ^column %s", name, ColumnSql(c)));
                foreach (var fk in Table.ForeignKeys.Where(o => ForeignKeys.All(f => f.Original != o)))
                    res.Add(Format("^alter ^table %f ^drop ^constraint %i", name, fk.Name));
                foreach (var fk in ForeignKeys.Where(f => f.Original == null && f.RefTableName != null && !inlineFks.Contains(f)))
                    res.Add(Format("^alter ^table %f ^add ^constraint %i ^foreign ^key (%i)", name, fk.Name, fk.ColumnName) + ReferenceSql(fk));
                foreach (var key in Keys.Where(k => k.ObjectType != "INDEX"))
                    res.Add(Format("^alter ^table %f ^add ^constraint %i %s (%s)", name, key.Name, key.ObjectType, KeyColumns(key)));
                foreach (var check in Checks)
                    res.Add(Format("^alter ^table %f ^add ^constraint %i ^check (%s)", name, check.Name, check.Definition));
            }
            foreach (var index in Keys.Where(k => k.ObjectType == "INDEX"))
                res.Add(Format("^create ^index %i ^on %f (%s)", index.Name, name, KeyColumns(index)));
            return res;
        }

        public override bool SaveToFile() => Apply();

        public bool Apply()
        {
            var name = Table?.FullName ?? Injecting.Dialog.NameWithSchemaWindow("Name of the new table", null);
            if (name == null) return false;
            var commands = GetSqlCommands(name);
            if (commands.Count == 0) return true;
            if (!Injecting.Dialog.ConfirmSql(string.Join(";\n", commands), _connection)) return false;
            using (var conn = _connection.Connect())
            {
                foreach (var sql in commands)
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            Unmodify();
            _connection.RequestAnalysis(false);
            return true;
        }
    }
}
