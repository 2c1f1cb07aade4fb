/*
 * Turns a table's structure into editable rows and works out the statements that give the database
 * the edited shape. Load copies columns, foreign keys and indexes into row objects whose Original
 * points back at what was read; a row with a null Original is new. Rows report value changes to
 * their Owner, which the collection handlers set as rows arrive. GetSqlCommands compares each row
 * with its Original and asks TableSqlWriter for the statements in a fixed order. Apply confirms
 * them, runs them on one connection, then reloads the table from the analysed structure so the
 * rows match the database again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using DbShell.Driver.Common.Structure;
using GalaSoft.MvvmLight.Messaging;
using ICSharpCode.AvalonEdit.Document;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.Project;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.TableEditor
{
    // A row of the editor's grids: once it is in the editor, a changed value marks the document modified.
    public class TableEditorRow : ViewModelBase
    {
        public TableEditorViewModel Owner { get; set; }

        /// <summary>
        /// Modify is called only when Equals says the value differs. Owner is still null while an
        /// object initializer runs, before the row is added to a collection, so values set on
        /// creation or during Load mark nothing modified.
        /// </summary>
        protected void Set<T>(ref T field, T value)
        {
            if (!Equals(field, value)) Owner?.Modify();
            field = value;
        }
    }

    public class ColumnInfoEditor : TableEditorRow
    {
        public ColumnInfo Original { get; set; }
        string _name;
        public string Name { get { return _name; } set { Set(ref _name, value); } }
        string _dataType;
        public string DataType { get { return _dataType; } set { Set(ref _dataType, value); } }
        string _length;
        public string Length { get { return _length; } set { Set(ref _length, value); } }
        string _scale;
        public string Scale { get { return _scale; } set { Set(ref _scale, value); } }
        bool _notNull;
        public bool NotNull { get { return _notNull; } set { Set(ref _notNull, value); } }
        public bool IsComputed { get; set; }
        /// <summary>
        /// Matching is case-insensitive through ToLower, so char, varchar, nvarchar and varbinary
        /// take a length, and decimal and numeric do too, by way of IsScaleEnabled.
        /// </summary>
        public bool IsLengthEnabled => DataType != null && (DataType.ToLower().Contains("char") || DataType.ToLower().Contains("binary") || IsScaleEnabled);
        public bool IsScaleEnabled => DataType != null && (DataType.ToLower() == "decimal" || DataType.ToLower() == "numeric");

        /// <summary>
        /// DataType "decimal" with Length "10" and Scale "2" gives "decimal(10,2)"; "varchar" with
        /// an empty Length gives "varchar"; "int" with Length "5" gives "int", because length is
        /// not enabled for int.
        /// </summary>
        public string TypeSql => DataType + (IsLengthEnabled && !string.IsNullOrEmpty(Length) ? "(" + Length + (IsScaleEnabled && !string.IsNullOrEmpty(Scale) ? "," + Scale : "") + ")" : "");
    }

    public class ForeignKeyEditor : TableEditorRow
    {
        public ForeignKeyInfo Original { get; set; }
        string _name;
        public string Name { get { return _name; } set { Set(ref _name, value); } }
        string _columnName;
        public string ColumnName { get { return _columnName; } set { Set(ref _columnName, value); } }
        string _refTableName;
        public string RefTableName { get { return _refTableName; } set { Set(ref _refTableName, value); } }
        string _refColumnName;
        public string RefColumnName { get { return _refColumnName; } set { Set(ref _refColumnName, value); } }
        ForeignKeyAction _onDeleteAction;
        public ForeignKeyAction OnDeleteAction { get { return _onDeleteAction; } set { Set(ref _onDeleteAction, value); } }
        ForeignKeyAction _onUpdateAction;
        public ForeignKeyAction OnUpdateAction { get { return _onUpdateAction; } set { Set(ref _onUpdateAction, value); } }
    }

    public class CheckEditor : TableEditorRow
    {
        string _name;
        public string Name { get { return _name; } set { Set(ref _name, value); } }
        string _definition;
        public string Definition { get { return _definition; } set { Set(ref _definition, value); } }
    }

    public class IndexOrKeyColumnEditor
    {
        public string Name { get; set; }
        public override string ToString() => Name;
    }

    public class IndexOrKeyEditor : TableEditorRow
    {
        /// <summary>
        /// The editor is passed in because AvailableColumns and the commands need it while the row
        /// is built, before the collection handler sets Owner.
        /// </summary>
        readonly TableEditorViewModel _owner;

        public IndexOrKeyEditor(TableEditorViewModel owner)
        {
            _owner = owner;
            // When nothing is selected, SelectedColumns is null and no column is added, but Modify
            // still runs. AvailableColumns is computed on each read, so it is announced by hand
            // after every change.
            AddColumnCommand = new RelayCommand(x =>
            {
                foreach (var name in SelectedColumns ?? new List<string>()) Columns.Add(new IndexOrKeyColumnEditor { Name = name });
                NotifyChanged("AvailableColumns");
                _owner.Modify();
            });
            RemoveColumnCommand = new RelayCommand(x =>
            {
                foreach (var column in SelectedKeyColumns ?? new List<IndexOrKeyColumnEditor>()) Columns.Remove(column);
                NotifyChanged("AvailableColumns");
                _owner.Modify();
            });
        }

        public IndexInfo Original { get; set; }
        string _name;
        public string Name { get { return _name; } set { Set(ref _name, value); } }
        string _objectType = "PRIMARY KEY";
        public string ObjectType { get { return _objectType; } set { Set(ref _objectType, value); } }
        public ObservableCollection<IndexOrKeyColumnEditor> Columns { get; } = new ObservableCollection<IndexOrKeyColumnEditor>();
        /// <summary>
        /// Lists the editor's column names that are not already in this key. For example, with
        /// columns id, name and age and a key on id, the list is name and age.
        /// </summary>
        public IEnumerable<string> AvailableColumns => _owner.Columns.Select(c => c.Name).Where(n => Columns.All(k => k.Name != n)).ToList();
        public List<string> SelectedColumns { get; set; }
        public List<IndexOrKeyColumnEditor> SelectedKeyColumns { get; set; }
        public ICommand AddColumnCommand { get; }
        public ICommand RemoveColumnCommand { get; }
    }

    public class GoToAddedRowMessage
    {
        /// <summary>
        /// Add sends this with the collection that received the new row, so a listener can tell
        /// which grid grew.
        /// </summary>
        public object ItemsSource;
    }

    // Edits the columns, foreign keys, keys and checks of a table (a new one when Table is null);
    // Apply runs the SQL of the changes on the connection.
    public class TableEditorViewModel : DocumentViewModel
    {
        readonly DatabaseConnection _connection;
        IndexOrKeyEditor _selectedKey;

        public TableEditorViewModel(TableInfo table, DatabaseConnection connection)
        {
            _connection = connection;
            RelatedConnection = connection?.Item;
            // A row deleted in a grid is a change, as an added one is (Add); an added row reports its edits.
            foreach (var list in new INotifyCollectionChanged[] { Columns, ForeignKeys, Keys, Checks })
                list.CollectionChanged += (s, e) =>
                {
                    if (e.Action == NotifyCollectionChangedAction.Remove) Modify();
                    // NewItems is null for a Reset, which is what Clear in Load raises, so the
                    // empty array keeps the loop from failing. A Reset is not a Remove, so
                    // reloading does not mark the editor modified.
                    foreach (TableEditorRow row in e.NewItems ?? new TableEditorRow[0]) row.Owner = this;
                };
            // The handlers are attached first, so the rows Load adds also get their Owner.
            Load(table);
            // The default name counts the rows already in the list: with two columns, the new one
            // is "column3".
            AddColumnCommand = new RelayCommand(x => Add(Columns, new ColumnInfoEditor { Name = "column" + (Columns.Count + 1), DataType = "int" }));
            AddForeignKeyCommand = new RelayCommand(x => Add(ForeignKeys, new ForeignKeyEditor { Name = "FK_" + (ForeignKeys.Count + 1) }));
            AddKeyCommand = new RelayCommand(x => Add(Keys, new IndexOrKeyEditor(this) { Name = "KEY_" + (Keys.Count + 1) }));
            AddCheckCommand = new RelayCommand(x => Add(Checks, new CheckEditor { Name = "CHK_" + (Checks.Count + 1) }));
            ApplyCommand = new RelayCommand(x => Apply());
        }

        public TableInfo Table { get; private set; }
        /// <summary>
        /// IsModified adds " *" after the table name, or after "New table" when there is no table
        /// yet.
        /// </summary>
        public override string HeaderText => (Table?.FullName.ToString() ?? "New table") + (IsModified ? " *" : "");
        public override DocumentConnectionMode ConnectionMode => DocumentConnectionMode.SingleConnection;
        public ObservableCollection<ColumnInfoEditor> Columns { get; } = new ObservableCollection<ColumnInfoEditor>();
        public ObservableCollection<ForeignKeyEditor> ForeignKeys { get; } = new ObservableCollection<ForeignKeyEditor>();
        public ObservableCollection<IndexOrKeyEditor> Keys { get; } = new ObservableCollection<IndexOrKeyEditor>();
        public ObservableCollection<CheckEditor> Checks { get; } = new ObservableCollection<CheckEditor>();
        public TextDocument Sql { get; } = new TextDocument();

        public IndexOrKeyEditor SelectedKey
        {
            get { return _selectedKey; }
            set
            {
                _selectedKey = value;
                NotifyChanged("SelectedKey");
            }
        }

        public ICommand AddColumnCommand { get; }
        public ICommand AddForeignKeyCommand { get; }
        public ICommand AddKeyCommand { get; }
        public ICommand AddCheckCommand { get; }
        public ICommand ApplyCommand { get; }

        /// <summary>
        /// These strings are the ones KeyOf tests and TableSqlWriter.KeyType returns, so the
        /// choices round-trip.
        /// </summary>
        public static IEnumerable GetObjectTypes() => new[] { "PRIMARY KEY", "UNIQUE", "INDEX" };

        // The table as it is: the editor's starting point, again after each Apply. Checks are not
        // read from databases, so the applied ones leave the list.
        void Load(TableInfo table)
        {
            Table = table;
            Columns.Clear();
            ForeignKeys.Clear();
            Keys.Clear();
            Checks.Clear();
            foreach (var column in table?.Columns ?? new List<ColumnInfo>())
            {
                // "decimal(10,2)" splits into decimal, 10, 2 and an empty string, so Length is
                // "10" and Scale is "2". "int" splits into one part, so Length and Scale are null.
                var type = column.DataType.Split('(', ',', ')');
                Columns.Add(new ColumnInfoEditor { Original = column, Name = column.Name, DataType = type[0], Length = type.ElementAtOrDefault(1), Scale = type.ElementAtOrDefault(2), NotNull = column.NotNull });
            }
            // Only the first column of each foreign key appears in the row. ForeignKeyOf restores
            // the other columns from Original while the column and the referenced table stay the
            // same.
            foreach (var fk in table?.ForeignKeys ?? new List<ForeignKeyInfo>())
                ForeignKeys.Add(new ForeignKeyEditor { Original = fk, Name = fk.Name, ColumnName = fk.Columns.FirstOrDefault(), RefTableName = fk.RefTableName?.ToString(), RefColumnName = fk.RefColumns.FirstOrDefault(), OnDeleteAction = fk.OnDeleteAction, OnUpdateAction = fk.OnUpdateAction });
            foreach (var index in table?.Indexes ?? new List<IndexInfo>())
            {
                // Columns are added to the key directly rather than through Set, and Owner is not
                // yet set, so nothing here marks the editor modified.
                var key = new IndexOrKeyEditor(this) { Original = index, Name = index.Name, ObjectType = TableSqlWriter.KeyType(index) };
                foreach (var column in index.Columns) key.Columns.Add(new IndexOrKeyColumnEditor { Name = column });
                Keys.Add(key);
            }
        }

        void Add<T>(ObservableCollection<T> list, T item)
        {
            // Modify is called explicitly because the collection handler reacts only to Remove,
            // and the new row's initializer ran before it had an Owner.
            list.Add(item);
            Modify();
            Messenger.Default.Send(new GoToAddedRowMessage { ItemsSource = list });
        }

        /// <summary>
        /// The type is stored as TypeSql, so GetSqlCommands can compare it as text with the
        /// DataType that Load read.
        /// </summary>
        static ColumnInfo ColumnOf(ColumnInfoEditor c) => new ColumnInfo { Name = c.Name, DataType = c.TypeSql, NotNull = c.NotNull };

        ForeignKeyInfo ForeignKeyOf(ForeignKeyEditor f)
        {
            var fk = new ForeignKeyInfo { Name = f.Name, RefTableName = NameWithSchema.Parse(f.RefTableName), OnDeleteAction = f.OnDeleteAction, OnUpdateAction = f.OnUpdateAction };
            // A loaded key whose column and referenced table stay keeps all its columns; a left-out referenced
            // column (SQLite's "REFERENCES Bins") is the referenced table's key.
            var sameTable = f.RefTableName == f.Original?.RefTableName?.ToString();
            // For example, a loaded key on (A, B) that references T(X, Y) shows as A and X. While
            // A and T stay, it keeps A, B and X, Y. If the column becomes C, it has the single
            // column C and the single referenced column typed in the row. If the referenced table
            // changes, refColumn is false, so any typed referenced column is ignored and RefKey
            // supplies the primary key instead.
            var kept = sameTable && f.Original != null && f.ColumnName == f.Original.Columns.FirstOrDefault();
            var refColumn = sameTable && !string.IsNullOrEmpty(f.RefColumnName);
            fk.Columns.AddRange(kept ? f.Original.Columns : new List<string> { f.ColumnName });
            fk.RefColumns.AddRange(kept && refColumn ? f.Original.RefColumns : refColumn ? new List<string> { f.RefColumnName } : RefKey(f, fk.Columns.Count));
            return fk;
        }

        static IndexInfo KeyOf(IndexOrKeyEditor k)
        {
            var key = new IndexInfo { Name = k.Name, IsPrimaryKey = k.ObjectType == "PRIMARY KEY", IsUnique = k.ObjectType != "INDEX" };
            key.Columns.AddRange(k.Columns.Select(c => c.Name));
            return key;
        }

        /// <summary>
        /// Takes up to count primary-key columns of the referenced table from the connection's
        /// analysed structure. When there is no analysis or the table is not found, it returns an
        /// array holding one null entry.
        /// </summary>
        IEnumerable<string> RefKey(ForeignKeyEditor fk, int count) => _connection.Analysed?.FindTable(NameWithSchema.Parse(fk.RefTableName))?.Columns.Where(c => c.PrimaryKey).Select(c => c.Name).Take(count) ?? new string[1];

        // One statement per change. A foreign key on a new column goes into its ADD COLUMN, which
        // also SQLite accepts; a changed key is dropped and added again.
        public List<string> GetSqlCommands(NameWithSchema name)
        {
            var sql = new TableSqlWriter(_connection.Factory);
            var checks = Checks.Select(c => sql.Format("^constraint %i ^check (%s)", c.Name, c.Definition)).ToList();
            // A loaded foreign key counts as changed when any field shown in its row differs from
            // what was read.
            var changedFks = ForeignKeys.Where(f => f.Original != null && (f.Name != f.Original.Name || f.ColumnName != f.Original.Columns.FirstOrDefault() || f.RefTableName != f.Original.RefTableName?.ToString()
                || f.RefColumnName != f.Original.RefColumns.FirstOrDefault() || f.OnDeleteAction != f.Original.OnDeleteAction || f.OnUpdateAction != f.Original.OnUpdateAction)).ToList();
            // A row with no referenced table yields no statement, whether it is new or changed.
            var newFks = ForeignKeys.Where(f => (f.Original == null || changedFks.Contains(f)) && f.RefTableName != null).ToList();
            // For a new table, every column, foreign key, key and check goes into the output of
            // one CreateTable call.
            if (Table == null)
            {
                var table = new TableInfo { FullName = name };
                table.Columns.AddRange(Columns.Select(ColumnOf));
                table.ForeignKeys.AddRange(newFks.Select(ForeignKeyOf));
                table.Indexes.AddRange(Keys.Select(KeyOf));
                return sql.CreateTable(table, checks.ToArray());
            }
            var res = new List<string>();
            // These are new foreign keys on columns that are being added in this batch, so
            // AddColumn writes them inline.
            var inlineFks = newFks.Where(f => Columns.Any(c => c.Original == null && c.Name == f.ColumnName)).ToList();
            // Lists the names of loaded columns that no row points back at any more, meaning their
            // rows were deleted.
            var dropped = Table.Columns.Where(o => Columns.All(c => c.Original != o)).Select(o => o.Name).ToList();
            // A key that uses a dropped column is left out of keys, so the index loop below drops
            // it and it is not added again.
            var keys = Keys.Where(k => k.Columns.All(c => !dropped.Contains(c.Name))).ToList();
            // Keys are compared through Definition, which leaves out the name, and the names are
            // compared separately. A key whose type or columns changed is dropped and then added.
            var changedKeys = keys.Where(k => k.Original == null || k.Name != k.Original.Name || sql.Definition(KeyOf(k)) != sql.Definition(k.Original)).ToList();
            // All drops come before the column changes, so a column is free of foreign keys and
            // keys before its DROP COLUMN runs.
            foreach (var fk in Table.ForeignKeys.Where(o => ForeignKeys.All(f => f.Original != o) || changedFks.Any(f => f.Original == o) || o.Columns.Any(dropped.Contains)))
                res.Add(sql.DropConstraint(name, fk.Name));
            // Every loaded index is dropped unless it matches a surviving key that has not
            // changed.
            foreach (var key in Table.Indexes.Where(o => keys.Except(changedKeys).All(k => k.Original != o)))
                res.Add(sql.DropKey(name, key));
            foreach (var column in Table.Columns.Where(o => Columns.All(c => c.Original != o)))
                res.Add(sql.DropColumn(name, column.Name));
            // Renames run before ALTER COLUMN, because ColumnOf names the column by its new name.
            foreach (var c in Columns.Where(c => c.Original != null && c.Name != c.Original.Name))
                res.Add(sql.RenameColumn(name, c.Original.Name, c.Name));
            foreach (var c in Columns.Where(c => c.Original == null))
                res.Add(sql.AddColumn(name, ColumnOf(c), inlineFks.Where(f => f.ColumnName == c.Name).Select(ForeignKeyOf).FirstOrDefault()));
            foreach (var c in Columns.Where(c => c.Original != null && (c.TypeSql != c.Original.DataType || c.NotNull != c.Original.NotNull)))
                res.Add(sql.AlterColumn(name, ColumnOf(c)));
            // Foreign keys written inline by AddColumn are skipped here so that they are not added
            // twice.
            foreach (var fk in newFks.Except(inlineFks))
                res.Add(sql.AddForeignKey(name, ForeignKeyOf(fk)));
            foreach (var key in changedKeys)
                res.Add(sql.AddKey(name, KeyOf(key)));
            // Every row in Checks is written each time, because Load does not read checks back.
            foreach (var check in checks)
                res.Add(sql.Format("^alter ^table %f ^add %s", name, check));
            return res;
        }

        // Fills the SQL tab with what Save would run.
        public void ShowSql() => Sql.Text = string.Join(";\n", GetSqlCommands(Table?.FullName ?? new NameWithSchema(null, "New table")));

        /// <summary>
        /// Saving this document runs the table changes against the database instead of writing a
        /// file.
        /// </summary>
        public override bool SaveToFile() => Apply();

        public bool Apply()
        {
            // A new table gets its name from a dialog; cancelling it returns false and runs
            // nothing.
            var name = Table?.FullName ?? Injecting.Dialog.NameWithSchemaWindow("Name of the new table", null);
            if (name == null) return false;
            var commands = GetSqlCommands(name);
            // With no statements to run, the edits already match the table, so only the modified
            // mark is cleared.
            if (commands.Count == 0)
            {
                Unmodify();
                return true;
            }
            if (!Injecting.Dialog.ConfirmSql(string.Join(";\n", commands), _connection)) return false;
            // Each statement runs as its own command on one connection. An exception stops the
            // loop after the earlier statements have run, and the reload below does not happen.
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
            _connection.RequestAnalysis(true);
            // Reading the table back makes every Original match the database. For a new table,
            // this is how Table becomes set. If FindTable finds nothing, Load starts an empty new
            // table.
            Load(_connection.Analysed?.FindTable(name));
            Unmodify();
            return true;
        }
    }
}
