/*
 * Holds grid helpers. Selected cells are collected from a WPF DataGrid as row wrapper and column
 * index pairs, clipboard text is parsed into rows of tab-separated fields, and a column test
 * checks whether a value contains given text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DbShell.Driver.Common.DmlFramework;

namespace TeldaVan.Core.GridView
{
    // The selected cells of a grid as (row, display column index) pairs.
    public class CdlSelectedCollection
    {
        public CdlSelectedCollection()
        {
        }

        public CdlSelectedCollection(DataGrid grid, Func<int, int> mapDisplayIndex)
        {
            foreach (var cell in grid.SelectedCells)
            {
                var row = cell.Item as CdlRowWrapper;
                // Selected items that are not CdlRowWrapper, and cells without a column, are
                // skipped.
                if (row != null && cell.Column != null)
                    Cells.Add(Tuple.Create(row, mapDisplayIndex(cell.Column.DisplayIndex)));
            }
        }

        public List<Tuple<CdlRowWrapper, int>> Cells { get; } = new List<Tuple<CdlRowWrapper, int>>();
        public bool Empty => Cells.Count == 0;
        /// <summary>
        /// Each row is listed once, in the order of its first selected cell.
        /// </summary>
        public IEnumerable<CdlRowWrapper> CdlRows => Cells.Select(x => x.Item1).Distinct();
        public IEnumerable<int> Rows => CdlRows.Select(x => x.RowIndex);
    }

    // Tab separated clipboard text split into rows of cells.
    public class DataGridClipboardData
    {
        public List<string[]> Rows { get; } = new List<string[]>();

        public static DataGridClipboardData GetFromClipboard()
        {
            // Null when the clipboard holds no text.
            if (!Clipboard.ContainsText()) return null;
            return Parse(Clipboard.GetText());
        }

        public static DataGridClipboardData Parse(string text)
        {
            var res = new DataGridClipboardData();
            // A trailing line break does not make an extra row. Example: "a\tb\r\nc\r\n" gives
            // [a,b] and [c]. A lone \r does not split lines, and empty text gives one row with one
            // empty cell.
            var lines = text.Replace("\r\n", "\n").Split('\n').ToList();
            if (lines.Count > 1 && lines.Last() == "") lines.RemoveAt(lines.Count - 1);
            res.Rows.AddRange(lines.Select(l => l.Split('\t')));
            return res;
        }
    }

    // Search test of one column: the value's text contains Text, ignoring case.
    public class ColumnValueCondition : DmlfConditionBase
    {
        public int ColumnIndex { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// A null cell value fails the test; a null Text matches every non-null value, because
        /// every string contains "".
        /// </summary>
        public bool Test(object[] row) => row[ColumnIndex]?.ToString().IndexOf(Text ?? "", StringComparison.CurrentCultureIgnoreCase) >= 0;
    }
}
