/*
 * Registers one class-level preview handler on DataGrid that takes over the Copy command. The
 * selected cells are grouped by row item and ordered by display column. Each row becomes one
 * tab-joined line, rows are joined with CRLF, and the text goes to the clipboard. Grids do not
 * react until Initialize has run.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TeldaVan.Core.Utility;

namespace TeldaVan.Behaviours
{
    /// <summary>
    /// Copy on any DataGrid without its own Copy binding puts the selected cells on the clipboard
    /// as tab-separated rows.
    /// </summary>
    public static class DataGridCopyBehaviour
    {
        public static void Initialize()
        {
            EventManager.RegisterClassHandler(typeof(DataGrid), CommandManager.PreviewExecutedEvent, new ExecutedRoutedEventHandler(OnPreviewExecuted));
        }

        static void OnPreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var grid = (DataGrid)sender;
            // Text boxes inside cells keep their own copy, and a grid with an explicit Copy
            // binding copies by itself, so only plain grid copies are taken over here.
            if (e.Command != ApplicationCommands.Copy || e.OriginalSource is TextBoxBase || grid.CommandBindings.OfType<CommandBinding>().Any(b => b.Command == ApplicationCommands.Copy))
                return;

            var str = new StringBuilder();
            // Cells are grouped by their row item, so two selected cells of one row end up on one
            // line; rows keep the order in which their first cell appears in SelectedCells.
            foreach (var row in grid.SelectedCells.GroupBy(c => c.Item))
            {
                if (str.Length > 0)
                    str.Append("\r\n");
                str.Append(string.Join("\t", row.OrderBy(c => c.Column.DisplayIndex).Select(c => CellText(c))));
            }
            GuiTool.CopyToClipboard(str.ToString());
            // Marking the preview as handled keeps the grid's built-in copy from running
            // afterwards.
            e.Handled = true;
        }

        static string CellText(DataGridCellInfo cell)
        {
            var content = cell.Column.OnCopyingCellClipboardContent(cell.Item);
            // A null clipboard value from the column becomes an empty field, so the tabs still
            // line up.
            return content == null ? "" : content.ToString();
        }
    }
}
