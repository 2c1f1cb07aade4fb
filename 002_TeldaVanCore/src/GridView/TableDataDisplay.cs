using System;
using System.Collections.Generic;
using System.Globalization;
using DbShell.Driver.Common.CommonTypeSystem;
using DbShell.Driver.Common.DmlFramework;

namespace TeldaVan.Core.GridView
{
    // One column as the grid shows it; ResultIndex is its position in the loaded rows.
    public class DisplayColumn
    {
        string _uniquePath;

        public string Name { get; set; }
        public string Expr { get; set; }
        public int? ResultIndex { get; set; }
        public DbTypeBase CommonType { get; set; }
        // The column's name among the rows read; the name unless that repeats.
        public string UniquePath { get { return _uniquePath ?? Name; } set { _uniquePath = value; } }
        public bool IsReadOnly { get; set; }
        // A DATE column keeping its dates as 'yyyy-MM-dd' text (SQLite): a date at midnight goes to it in that form.
        public bool IsDateText { get; set; }
        public object StoredForm(object value) => IsDateText && value is DateTime d && d.TimeOfDay == TimeSpan.Zero ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : value;
    }

    public class DisplaySelect
    {
        public List<DisplayColumn> Columns { get; } = new List<DisplayColumn>();
    }

    public class SortItem
    {
        public string Expr { get; set; }
        public DmlfSortOrderType OrderType { get; set; }
    }

    // Shown columns of a grid; Select stays null for a plain data browse.
    public class TableDataDisplay
    {
        public TableDataDisplay(TableDataViewModelBase model)
        {
            Model = model;
        }

        public TableDataViewModelBase Model { get; }
        public List<DisplayColumn> Columns { get; } = new List<DisplayColumn>();
        public DisplaySelect Select { get; set; }

        public ChooseColumnsViewModel CreateColumnChooseModel(bool sorted)
        {
            var res = new ChooseColumnsViewModel(this);
            if (sorted) res.SortColumns();
            return res;
        }
    }
}
