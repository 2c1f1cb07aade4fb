/*
 * Presents rows from a source that subclasses supply through OpenConnection, TableSql and the
 * other virtual members as a paged, editable grid. Reload counts the filtered rows and creates one
 * empty wrapper per row. GetRowData fills a whole page of wrappers the first time one of its rows
 * is read, and LoadPage drops pages the view no longer shows. Every path that reads rows again
 * first passes ConfirmDropEdits, so pending edits are saved or discarded: this covers filters,
 * sort and column layout. SaveToFile turns edited rows into parameterized UPDATE statements
 * located by the values as read, then reloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DbShell.Driver.Common.AbstractDb;
using DbShell.Driver.Common.CommonTypeSystem;
using DbShell.Driver.Common.DmlFramework;
using DbShell.Driver.Common.Sql;
using GalaSoft.MvvmLight.Messaging;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.Filtering;
using TeldaVan.Core.Project;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.GridView
{
    // Paged grid data: row wrappers exist for every row, their values are read a page at a time
    // and pages no row of the view shows are dropped again. Edits are kept on the rows until saved.
    public abstract class TableDataViewModelBase : DocumentViewModel, IEnumerable, INotifyCollectionChanged
    {
        /// <summary>
        /// Rows read per page; a row's page is its index divided by this, e.g. row 250 is on page
        /// 2, read with skip 200 and take 100.
        /// </summary>
        public const int PageSize = 100;
        /// <summary>
        /// Once more than this many pages are loaded, LoadPage asks the view about each other page
        /// and unloads only those not visible, so the count can stay above ten while many pages are
        /// on screen.
        /// </summary>
        const int KeptPages = 10;

        /// <summary>
        /// One wrapper per row of the filtered result, replaced as a whole by Reload; wrappers hold
        /// values only while their page is loaded.
        /// </summary>
        List<CdlRowWrapper> _rows = new List<CdlRowWrapper>();
        /// <summary>
        /// Page numbers whose rows currently hold Data; cleared by Reload because the wrappers it
        /// covered are discarded.
        /// </summary>
        readonly List<int> _loadedPages = new List<int>();
        /// <summary>
        /// Keyed by the column's UniquePath; entries are created by GetFilter and kept for the
        /// model's lifetime.
        /// </summary>
        readonly Dictionary<string, ColumnFilterModel> _filters = new Dictionary<string, ColumnFilterModel>();
        /// <summary>
        /// UniquePath order set by SetColumnLayout; while null, Redisplay shows every column in
        /// result order.
        /// </summary>
        List<string> _columnLayout;
        /// <summary>
        /// _loadedFilter is the FilterKey the current rows were read with, and null forces the next
        /// WantData to reload; _loadedSqlFilter is the SqlFilter those rows used, put back when the
        /// user cancels a filter change.
        /// </summary>
        string _sqlFilter, _loadedFilter, _loadedSqlFilter;
        /// <summary>
        /// _stopSearch is checked by Find before each row and set by StopSearch.
        /// </summary>
        bool _isSearching, _stopSearch, _isColumnManagerVisible;
        /// <summary>
        /// Position in a row's values whose value becomes the checked key; null until
        /// SetCheckedKeyIndex or a subclass sets it.
        /// </summary>
        protected int? _checkedKeyIndex;

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event EventHandler CheckedKeysChanged;

        public TableDataDisplay Display { get; private set; }
        public List<DisplayColumn> AllColumns { get; protected set; }
        List<DisplayColumnModel> _displayColumns;
        public List<DisplayColumnModel> DisplayColumns
        {
            get { return _displayColumns; }
            set
            {
                // ToList stores a new list, so later changes to the caller's list do not alter the
                // shown columns.
                _displayColumns = value?.ToList();
                NotifyChanged("DisplayColumns");
            }
        }
        public List<string> HiddenColumnsInColumnManager { get; } = new List<string>();
        public List<string> FrozenColumns { get; } = new List<string>();
        public List<SortItem> CurrentSort { get; } = new List<SortItem>();
        public CdlSelectedCollection Selection { get; private set; } = new CdlSelectedCollection();
        public CdlRowWrapper CurrentRow { get; set; }
        public int CurrentColumn { get; set; }
        public List<string> CheckedKeys { get; } = new List<string>();
        public DmlfConditionBase HighlightCondition { get; private set; }
        public bool BatchChangingColumnVisibility { get; private set; }
        public int RowCount => _rows.Count;

        public virtual bool IsReadOnly => false;
        public virtual bool AllowMultiSelect => true;
        /// <summary>
        /// Passed to the SQL confirmation in SaveToFile; null in the base.
        /// </summary>
        protected virtual DatabaseConnection Connection => null;
        protected virtual IDatabaseFactory Factory => null;

        /// <summary>
        /// ReadRows, ReadRowCount and SaveToFile open a new connection through this for each call
        /// and build their SQL from TableSql, so a subclass that shows data overrides both.
        /// </summary>
        protected virtual IDbConnection OpenConnection() => null;
        protected virtual string TableSql => null;
        /// <summary>
        /// Empty means BuildUpdate locates a row by all its non-blob columns.
        /// </summary>
        protected virtual IEnumerable<string> KeyColumns => Enumerable.Empty<string>();
        // The type an analysed structure gives a column the reader reports as text (dates kept as text
        // in SQLite); null takes the type the reader reports.
        protected virtual DbTypeBase StructureType(string column) => null;

        /// <summary>
        /// A raw SQL condition ANDed into the WHERE clause; setting it reloads at once when Display
        /// exists and the filter key changed.
        /// </summary>
        public string SqlFilter
        {
            get { return _sqlFilter; }
            set
            {
                _sqlFilter = value;
                UpdateIfChangedFilters();
            }
        }

        public bool IsColumnManagerVisible
        {
            get { return _isColumnManagerVisible; }
            set
            {
                _isColumnManagerVisible = value;
                NotifyChanged("IsColumnManagerVisible");
            }
        }

        public bool IsSearching
        {
            get { return _isSearching; }
            private set
            {
                _isSearching = value;
                NotifyChanged("IsSearching");
            }
        }

        public IEnumerator GetEnumerator() => _rows.GetEnumerator();

        public CdlRowWrapper this[int index] => _rows[index];

        public override void Open()
        {
            // Only the first Open reads the structure; later calls keep the current display and
            // rows.
            if (Display == null) Redisplay();
        }

        public override void Close()
        {
            // ToList is needed because UnloadPage removes from _loadedPages while it is
            // enumerated.
            foreach (var page in _loadedPages.ToList()) UnloadPage(page);
        }

        // Reads the column structure again and announces the new Display; the view then builds its
        // columns and calls WantData.
        public void Redisplay()
        {
            // A schema read only sets AllColumns; subclasses may rework the columns in their
            // ReadRows.
            ReadRows(0, 0, true);
            Display = new TableDataDisplay(this);
            var layout = _columnLayout ?? AllColumns.Select(x => x.UniquePath).ToList();
            // Paths in the layout that no longer match a column are dropped by the Where instead
            // of failing.
            Display.Columns.AddRange(layout.Select(p => AllColumns.FirstOrDefault(c => c.UniquePath == p)).Where(c => c != null));
            // Forces the WantData the view calls after the new Display to read the rows again,
            // even with unchanged filters.
            _loadedFilter = null;
            NotifyChanged("Display");
        }

        public void SetColumnLayout(List<string> layout)
        {
            if (!ConfirmDropEdits()) return;
            _columnLayout = layout;
            Redisplay();
        }

        public void WantData()
        {
            // Sort changes do not show in FilterKey; SetSort reloads by itself.
            if (_loadedFilter != FilterKey) Reload();
        }

        /// <summary>
        /// E.g. SqlFilter "x &gt; 1" and two filters with keys a and b give "x &gt; 1|a|b"; any
        /// change to a filter's key therefore means new rows.
        /// </summary>
        string FilterKey => SqlFilter + "|" + string.Join("|", _filters.Values.Select(f => f.Key));

        // Unsaved edits would be lost when the rows are read again: they are first saved or dropped
        // as when the document is closed; false when the user cancels.
        bool ConfirmDropEdits()
        {
            if (IsModified && !ConfirmSaveChanges()) return false;
            // Still modified here means the user chose not to save; the modified state is cleared
            // and the edits go with the wrappers Reload replaces.
            if (IsModified) Unmodify();
            return true;
        }

        void Reload()
        {
            if (!ConfirmDropEdits()) return;
            // All pages count as unloaded because every wrapper is about to be replaced.
            _loadedPages.Clear();
            _loadedFilter = FilterKey;
            _loadedSqlFilter = SqlFilter;
            // Each filter records its current state so RestoreLoaded can return to it if a later
            // change is cancelled.
            foreach (var filter in _filters.Values) filter.MarkLoaded();
            // One COUNT query sizes the grid; the wrappers carry only their index and get values
            // later through GetRowData.
            _rows = Enumerable.Range(0, ReadRowCount()).Select(i => new CdlRowWrapper(this, i)).ToList();
            CurrentRow = null;
            // The old selection refers to discarded wrappers.
            Selection = new CdlSelectedCollection();
            // Reset makes a bound view rebuild all rows, as every wrapper is new.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            NotifyChanged("RowCount");
        }

        public ColumnFilterModel GetFilter(DisplayColumn column)
        {
            // Repeated calls for the same column return the same filter object, so its state
            // survives between uses.
            if (!_filters.ContainsKey(column.UniquePath))
                _filters[column.UniquePath] = new ColumnFilterModel(this, column);
            return _filters[column.UniquePath];
        }

        string BuildWhere(IDbCommand cmd)
        {
            // Filters may add parameters to cmd and give null when they do not restrict; e.g. one
            // filter condition C and SqlFilter "B > 2" give " WHERE C AND (B > 2)", and the
            // parentheses keep an OR inside SqlFilter from spanning the AND.
            var conds = _filters.Values.Select(f => f.GetSqlCondition(Factory, cmd)).Where(x => x != null).ToList();
            if (!string.IsNullOrWhiteSpace(SqlFilter)) conds.Add("(" + SqlFilter + ")");
            return conds.Count == 0 ? "" : " WHERE " + string.Join(" AND ", conds);
        }

        public void UpdateIfChangedFilters()
        {
            // Does nothing before the first Redisplay or when the rows already match the filters.
            if (Display == null || _loadedFilter == FilterKey) return;
            if (ConfirmDropEdits()) Reload();
            else
            {
                // Cancel keeps the rows and the filters they were read with.
                _sqlFilter = _loadedSqlFilter;
                NotifyChanged("SqlFilter");
                foreach (var filter in _filters.Values) filter.RestoreLoaded();
            }
            // Sent in both cases so the filter icons show the filters that are actually in effect.
            Messenger.Default.Send(new ResetFilterIconsMessage { Model = this });
        }

        public void SetSort(DisplayColumn column, bool descending)
        {
            if (!ConfirmDropEdits()) return;
            CurrentSort.Clear();
            // A single-column sort replaces any previous one; its Expr is what GetCurrentSortIndex
            // looks for among the shown columns.
            CurrentSort.Add(new SortItem { Expr = column.Expr, OrderType = descending ? DmlfSortOrderType.Desc : DmlfSortOrderType.Asc });
            Reload();
            NotifyChanged("CurrentSort");
        }

        /// <summary>
        /// -1 when nothing is sorted or the sort column is not shown.
        /// </summary>
        public int GetCurrentSortIndex() => CurrentSort.Count == 0 ? -1 : Display.Columns.FindIndex(x => x.Expr == CurrentSort[0].Expr);

        internal object[] GetRowData(CdlRowWrapper row)
        {
            // The first read of any row in an unloaded page reads the whole page, e.g. reading row
            // 250 loads rows 200 to 299.
            if (row.Data == null) LoadPage(row.RowIndex / PageSize);
            return row.Data;
        }

        void LoadPage(int page)
        {
            var data = ReadRows(page * PageSize, PageSize, false);
            foreach (var row in PageRows(page))
            {
                // The values as stored find the row on save; dates stored as text (SQLite) are read as DateTime.
                row.Stored = row.RowIndex - page * PageSize < data.Count ? data[row.RowIndex - page * PageSize] : new object[AllColumns.Count];
                // Only text values of datetime-typed columns are parsed, with the invariant
                // culture; text that does not parse stays a string, and Stored keeps the raw value
                // for the WHERE of a later UPDATE.
                row.Data = row.Stored.Select((v, i) => v is string s && AllColumns[i].CommonType is DbTypeDatetime
                    && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt) ? dt : v).ToArray();
            }
            _loadedPages.Add(page);
            if (_loadedPages.Count <= KeptPages) return;
            // The page just read is skipped; each other page is offered to the view, which sets
            // IsPageVisible when it shows any of those rows.
            foreach (var old in _loadedPages.Where(p => p != page).ToList())
            {
                var msg = new DeterminePageVisibilityMessage { Model = this, Rows = PageRows(old) };
                Messenger.Default.Send(msg);
                if (!msg.IsPageVisible) UnloadPage(old);
            }
        }

        /// <summary>
        /// The last page can be short, e.g. with 250 rows page 2 gives the 50 rows from 200.
        /// </summary>
        List<CdlRowWrapper> PageRows(int page) => _rows.GetRange(page * PageSize, Math.Min(PageSize, _rows.Count - page * PageSize));

        void UnloadPage(int page)
        {
            // Rows with pending changes keep Data and Stored, so their edits and the values that
            // locate them on save survive.
            foreach (var row in PageRows(page).Where(r => r.Changes.Count == 0)) row.Data = row.Stored = null;
            _loadedPages.Remove(page);
        }

        // Reads the column structure into AllColumns, or, for take > 0, the filtered and sorted
        // rows from skip on, as they are stored.
        protected virtual List<object[]> ReadRows(int skip, int take, bool schema)
        {
            var res = new List<object[]>();
            using (var conn = OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                // Descending items get DESC; ascending ones rely on the database default order.
                string order = CurrentSort.Count == 0 ? "" : " ORDER BY " + string.Join(", ", CurrentSort.Select(s => s.Expr + (s.OrderType == DmlfSortOrderType.Desc ? " DESC" : "")));
                // A schema read needs only the reader's column metadata, so it omits WHERE and
                // ORDER BY.
                cmd.CommandText = "SELECT * FROM " + TableSql + (schema ? "" : BuildWhere(cmd) + order);
                using (var reader = cmd.ExecuteReader())
                {
                    if (schema)
                    {
                        // Text columns ask StructureType first, so a SQLite DATE column read as
                        // text can still be typed as a datetime; other columns take the type of
                        // their CLR field type.
                        AllColumns = Enumerable.Range(0, reader.FieldCount).Select(i => new DisplayColumn
                        {
                            Name = reader.GetName(i),
                            Expr = QuoteName(reader.GetName(i)),
                            ResultIndex = i,
                            CommonType = (reader.GetFieldType(i) == typeof(string) ? StructureType(reader.GetName(i)) : null) ?? DbTypeBase.FromClrType(reader.GetFieldType(i)),
                            IsDateText = reader.GetFieldType(i) == typeof(string) && string.Equals(reader.GetDataTypeName(i), "DATE", StringComparison.OrdinalIgnoreCase),
                        }).ToList();
                        // Returns before reading any row.
                        return res;
                    }
                    // Paging skips rows on the client by reading and discarding them, so page n
                    // first reads n * 100 rows.
                    for (int i = 0; i < skip && reader.Read(); i++) { }
                    while (res.Count < take && reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        // DBNull becomes null; BuildUpdate writes IS NULL for such stored values.
                        res.Add(values.Select(v => v == DBNull.Value ? null : v).ToArray());
                    }
                }
            }
            return res;
        }

        protected virtual int ReadRowCount()
        {
            using (var conn = OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                // Uses the same WHERE as ReadRows, so the count matches the rows the pages return.
                cmd.CommandText = "SELECT COUNT(*) FROM " + TableSql + BuildWhere(cmd);
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Doubles embedded quotes, e.g. a"b becomes "a""b".
        /// </summary>
        protected virtual string QuoteName(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        public void SetCellValue(CdlRowWrapper row, int displayIndex, object value)
        {
            var col = Display.Columns[displayIndex];
            // Read-only models and columns, and columns not in the result, ignore the edit.
            if (IsReadOnly || col.IsReadOnly || !col.ResultIndex.HasValue) return;
            var original = GetRowData(row)[col.ResultIndex.Value];
            // Setting a cell back to its read value removes the change; text is also compared with
            // the value's string form, so typing "5" into a cell holding 5 counts as unchanged.
            if (Equals(original, value) || (value is string && original != null && (string)value == Convert.ToString(original))) row.Changes.Remove(col.ResultIndex.Value);
            else row.Changes[col.ResultIndex.Value] = value;
            row.NotifyCellsChanged();
            // Marks the document modified even when the edit was removed.
            Modify();
        }

        // Each changed row becomes one UPDATE with the new and the original values as parameters;
        // the original values of the key columns (of all columns without a key) find the row.
        public override bool SaveToFile()
        {
            var changed = _rows.Where(r => r.Changes.Count > 0).ToList();
            // With no pending changes, saving only clears the modified state and succeeds.
            if (changed.Count == 0)
            {
                Unmodify();
                return true;
            }
            var values = new List<object>();
            // All statements share one value list, so parameter numbers are unique across the
            // whole batch shown to the user.
            var commands = changed.Select(r => BuildUpdate(r, values)).ToList();
            // Declining keeps the edits pending and reports the save as failed.
            if (!Injecting.Dialog.ConfirmSql(string.Join("\n", commands.Select(c => c.Item1)), Connection)) return false;
            using (var conn = OpenConnection())
            {
                foreach (var command in commands)
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = command.Item1;
                        // Each command binds only the parameter indexes its own statement used.
                        foreach (var i in command.Item2) AddParameter(cmd, "@p" + i, values[i]);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            foreach (var row in changed) row.Changes.Clear();
            Unmodify();
            // Reads the rows again so the grid shows the saved values and their new stored forms.
            Reload();
            return true;
        }

        // The statement ends with ";" and a comment giving its parameters as literals, e.g.
        // "/* @p0 = 'a', @p1 = 2 */", which the SQL window binds when "Edit SQL" opens the text there;
        // the parameters are numbered through all statements.
        Tuple<string, List<int>> BuildUpdate(CdlRowWrapper row, List<object> values)
        {
            var used = new List<int>();
            // Appends the value to the shared list and records its index, e.g. the third value
            // overall becomes @p2.
            Func<object, string> param = v => { used.Add(values.Count); values.Add(v); return "@p" + (values.Count - 1); };
            // Change keys are result indexes; StoredForm turns a midnight DateTime for a DATE-text
            // column into 'yyyy-MM-dd' text.
            var set = row.Changes.Select(c => AllColumns[c.Key].Expr + " = " + param(AllColumns[c.Key].StoredForm(c.Value))).ToList();
            var keys = KeyColumns.ToList();
            // Blob columns are left out of the row lookup; a null stored value gives IS NULL
            // because = with a null parameter matches nothing. E.g. key Id read as 7 and Name
            // changed to 'x' give "UPDATE t SET Name = @p0 WHERE Id = @p1".
            var where = AllColumns.Where(c => !(c.CommonType is DbTypeBlob) && (keys.Count == 0 || keys.Contains(c.Name))).Select(c => row.Stored[c.ResultIndex.Value] == null
                ? c.Expr + " IS NULL" : c.Expr + " = " + param(row.Stored[c.ResultIndex.Value])).ToList();
            return Tuple.Create("UPDATE " + TableSql + " SET " + string.Join(", ", set) + " WHERE " + string.Join(" AND ", where)
                + ";\n/* " + string.Join(", ", used.Select(i => "@p" + i + " = " + SqlDumper.Format(Factory, "%v", values[i]))) + " */", used);
        }

        public static void AddParameter(IDbCommand cmd, string name, object value)
        {
            var p = cmd.CreateParameter();
            p.ParameterName = name;
            // Null is sent as DBNull.Value, as ADO.NET parameters need.
            p.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(p);
        }

        public void SetSelection(CdlSelectedCollection selection, bool suppressDocumentBehaviour)
        {
            Selection = selection;
            AfterSetSelection();
            // Broadcasts the model itself unless the caller asks to leave that out.
            if (!suppressDocumentBehaviour) Messenger.Default.Send(this);
        }

        protected virtual void AfterSetSelection()
        {
        }

        public void CopySelection(bool withHeaders)
        {
            // Columns are the distinct display indexes of selected cells; in each selected row, a
            // listed column whose cell is not selected gives an empty field.
            var cols = Selection.Cells.Select(c => c.Item2).Distinct().OrderBy(c => c).ToList();
            var lines = Selection.CdlRows.OrderBy(r => r.RowIndex).Select(r => string.Join("\t", cols.Select(c => Selection.Cells.Contains(Tuple.Create(r, c)) ? r.Cells[c].Value?.ToString() : "")));
            // The header line uses the display names, not the unique paths.
            if (withHeaders) lines = new[] { string.Join("\t", cols.Select(c => Display.Columns[c].Name)) }.Concat(lines);
            System.Windows.Clipboard.SetText(string.Join("\r\n", lines));
        }

        public void PerformPaste(DataGridClipboardData data, CdlRowWrapper row, int column)
        {
            // Pasting stops at the last row and last shown column; each cell goes through
            // SetCellValue, so read-only cells are skipped.
            for (int r = 0; r < data.Rows.Count && row.RowIndex + r < _rows.Count; r++)
                for (int c = 0; c < data.Rows[r].Length && column + c < Display.Columns.Count; c++)
                    SetCellValue(_rows[row.RowIndex + r], column + c, data.Rows[r][c]);
        }

        public void ToggleColumnManagerVisibility() => IsColumnManagerVisible = !IsColumnManagerVisible;

        public void Highlight(DmlfConditionBase condition)
        {
            HighlightCondition = condition;
            // Only rows with loaded values are told to redraw.
            foreach (var row in _rows.Where(r => r.Data != null)) row.NotifyCellsChanged();
        }

        public void FindNext(DmlfConditionBase condition) => Find(condition, 1);

        public void FindPrev(DmlfConditionBase condition) => Find(condition, -1);

        async void Find(DmlfConditionBase condition, int step)
        {
            IsSearching = true;
            _stopSearch = false;
            // With no current row the search starts at row 0 in both directions: forward -1 + 1 =
            // 0, backward 1 - 1 = 0, and a backward search from row 0 ends after it.
            for (int i = (CurrentRow?.RowIndex ?? -step) + step; i >= 0 && i < _rows.Count && !_stopSearch; i += step)
            {
                // Matches reads the row through GetRowData, so the search loads pages as it goes.
                if (Matches(condition, _rows[i], null))
                {
                    Messenger.Default.Send(new GoToRowMessage { Model = this, Row = i });
                    break;
                }
                // Yields once every 100 rows so the UI stays responsive and StopSearch can take
                // effect.
                if (i % PageSize == 0) await Task.Yield();
            }
            IsSearching = false;
        }

        public void StopSearch() => _stopSearch = true;

        public void ClosedSearch()
        {
            StopSearch();
            Highlight(null);
            Messenger.Default.Send(new ClosedSearchMessage { Model = this });
        }

        // With a column given, the condition must also hold a test on that column.
        public bool Matches(DmlfConditionBase condition, CdlRowWrapper row, int? column)
        {
            switch (condition)
            {
                case DmlfAndCondition all:
                    // Every part must hold for the row; with a column, at least one part must also
                    // hold with a test on that column.
                    return all.Conditions.All(c => Matches(c, row, null)) && (column == null || all.Conditions.Any(c => Matches(c, row, column)));
                case DmlfOrCondition any:
                    return any.Conditions.Any(c => Matches(c, row, column));
                case ColumnValueCondition test:
                    // Condition types other than these three never match.
                    return (column == null || test.ColumnIndex == column) && test.Test(GetRowData(row));
            }
            return false;
        }

        public void SetCheckedKeyIndex(int index) => _checkedKeyIndex = index;

        /// <summary>
        /// A null key is stored as a null entry.
        /// </summary>
        public void SetCheckedKey(object key) => SetCheckedKeys(new[] { key?.ToString() });

        public void SetCheckedKeys(IEnumerable<string> keys)
        {
            CheckedKeys.Clear();
            CheckedKeys.AddRange(keys);
            CheckedKeysChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
