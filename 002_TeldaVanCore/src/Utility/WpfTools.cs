/*
 * Collects WPF helpers for filter context menus, deferred focus, searches up and down the visual
 * and logical trees, and refreshing data grid columns, menu items and row cells. Each filter menu
 * is built from 'Label=filter' strings, and a click finds the column filter model through the
 * element the menu was opened for. The upward searches share GetParent, which prefers the visual
 * parent.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.Filtering;
using TeldaVan.Core.GridView;

namespace TeldaVan.Core.Utility
{
    public static class WpfTools
    {
        /// <summary>
        /// These items are added after the type-specific items of every menu. 'Clear filter=' has
        /// an empty filter, which is sent to the command as null.
        /// </summary>
        static readonly string[] CommonFilters = { "Clear filter=", "Is NULL=NULL", "Is not NULL=NOT NULL" };

        /// <summary>
        /// Adds the menus localNumber, localDate, localText and localLogical. An item applies its filter
        /// text (a date item its interval) to the column filter shown by the element the menu was opened for.
        /// </summary>
        public static void CreateLocalFilterMenu(ResourceDictionary resources)
        {
            resources["localNumber"] = CreateFilterMenu("Positive=>0", "Negative=<0", "Zero=0");
            resources["localDate"] = CreateFilterMenu("Today=Today", "Yesterday=Yesterday", "Tomorrow=Tomorrow", "This week=ThisWeek", "Last week=LastWeek",
                "Next week=NextWeek", "This month=ThisMonth", "Last month=LastMonth", "Next month=NextMonth", "This year=ThisYear", "Last year=LastYear", "Next year=NextYear");
            resources["localText"] = CreateFilterMenu("Empty=NULL,=''", "Not empty=<>''");
            resources["localLogical"] = CreateFilterMenu("True=TRUE", "False=FALSE");
        }

        static ContextMenu CreateFilterMenu(params string[] items)
        {
            var menu = new ContextMenu();
            foreach (var definition in items.Concat(CommonFilters))
            {
                // Each definition must contain '=' and is split at the first one, so
                // 'Empty=NULL,=''' gives the header Empty and the filter NULL,=''.
                int eq = definition.IndexOf('=');
                string filter = definition.Substring(eq + 1);
                var item = new MenuItem { Header = definition.Substring(0, eq) };
                item.Click += (sender, e) =>
                {
                    // The target is read at click time because one menu object sits in the
                    // resources and may open for many elements.
                    var context = (menu.PlacementTarget as FrameworkElement)?.DataContext;
                    var model = context as ColumnFilterModel ?? (context as DisplayColumnModel)?.Filter;
                    // IsDefined with a string checks member names only. So 'ThisWeek' selects an
                    // interval by its numeric value, while '0' or '>0' goes to SetFilterCommand.
                    if (model != null && Enum.IsDefined(typeof(PredefinedTimeInterval), filter))
                    {
                        // The column's drop-down model, so the drop-down shows the interval picked here.
                        var interval = model.TimeInterval ?? new TimeIntervalEditorModel(model);
                        interval.SelectedIntervalTypeIndex = (int)Enum.Parse(typeof(PredefinedTimeInterval), filter);
                        interval.Closed();
                    }
                    else if (model != null)
                        model.SetFilterCommand.Execute(filter == "" ? null : filter);
                };
                menu.Items.Add(item);
            }
            return menu;
        }

        /// <summary>
        /// Input priority is lower than layout and render priority, so focus is set only after
        /// pending work of those kinds has run.
        /// </summary>
        public static void DispatchFocus(UIElement element)
        {
            element.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => element.Focus()));
        }

        /// <summary>
        /// The search is depth-first: a child is tested before its descendants, and each earlier
        /// sibling's subtree before the next sibling. The parent itself is never tested, and no
        /// match gives null.
        /// </summary>
        public static T GetVisualChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var found = child as T ?? GetVisualChild<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// The search starts with child itself, so an element that is already a T is returned. It
        /// gives null when no ancestor matches.
        /// </summary>
        public static T GetVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null && !(child is T))
                child = GetParent(child);
            return (T)child;
        }

        /// <summary>
        /// VisualTreeHelper.GetParent throws for anything but Visual and Visual3D, so content
        /// elements such as a Run go straight to their logical parent.
        /// </summary>
        static DependencyObject GetParent(DependencyObject obj)
        {
            var parent = obj is Visual || obj is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(obj) : null;
            return parent ?? LogicalTreeHelper.GetParent(obj);
        }

        /// <summary>
        /// The result is also true when obj is parent itself; objects are compared by reference
        /// along the chain GetParent walks.
        /// </summary>
        public static bool HasParent(this DependencyObject obj, DependencyObject parent)
        {
            while (obj != null && obj != parent)
                obj = GetParent(obj);
            return obj != null;
        }

        /// <summary>
        /// Resetting the width before Auto makes the columns measure their current content again.
        /// </summary>
        public static void AdjustColumnSizes(this DataGrid grid)
        {
            foreach (var column in grid.Columns)
            {
                column.Width = 0;
                column.Width = DataGridLength.Auto;
            }
        }

        /// <summary>
        /// Keeps the first Separator and removes everything after it: [A, B, Separator, C, D]
        /// becomes [A, B, Separator].
        /// </summary>
        public static void DeleteMenuItemsAfterSeparator(this ItemCollection items)
        {
            int separator = items.IndexOf(items.OfType<Separator>().FirstOrDefault());
            if (separator < 0)
                return;
            while (items.Count > separator + 1)
                items.RemoveAt(separator + 1);
        }

        /// <summary>
        /// Gives every loaded cell of the row the row's cell at its original column index again, so
        /// changed cell values show.
        /// </summary>
        public static void InvalidateRowData(DataGridRow row, Func<int, int> getOriginalDisplayIndex)
        {
            var rowWrap = row.Item as CdlRowWrapper;
            var grid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            if (rowWrap == null || grid == null)
                return;
            // DisplayIndex changes when columns are reordered, so the callback maps it back to the
            // index into Cells.
            foreach (var column in grid.Columns)
            {
                // Cells that were never generated, for example virtualized ones, have no content
                // and are skipped.
                var cell = column.GetCellContent(row)?.Parent as DataGridCell;
                if (cell != null)
                    cell.DataContext = rowWrap.Cells[getOriginalDisplayIndex(column.DisplayIndex)];
            }
        }
    }
}
