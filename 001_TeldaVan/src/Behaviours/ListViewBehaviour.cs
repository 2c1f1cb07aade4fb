/*
 * Attached property that makes a ListView act on application objects. Any change first strips an
 * existing Copy binding and the three event handlers, so setting the property again never stacks
 * them. Setting it to true then adds a Copy binding that writes display names and publishes each
 * non-empty selection. It also runs the default action on double-click and starts a drag of the
 * selected objects while the left button is held.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.Utility;

namespace TeldaVan.Behaviours
{
    /// <summary>
    /// ListView counterpart of DataGridBehavior.IsAppObjectGrid: copy of display names, selection
    /// published as the global object selection, double-click runs the default action.
    /// </summary>
    public static class ListViewBehaviour
    {
        public static readonly DependencyProperty IsAppObjectListProperty =
            DependencyProperty.RegisterAttached("IsAppObjectList", typeof(bool), typeof(ListViewBehaviour), new UIPropertyMetadata(false, IsAppObjectListChanged));

        public static bool GetIsAppObjectList(ListView lv)
        {
            return (bool)lv.GetValue(IsAppObjectListProperty);
        }

        public static void SetIsAppObjectList(ListView lv, bool value)
        {
            lv.SetValue(IsAppObjectListProperty, value);
        }

        static void IsAppObjectListChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var lv = sender as ListView;
            if (lv == null)
                return;
            // ToList takes a snapshot so the bindings can be removed without changing the
            // collection being enumerated.
            foreach (var binding in lv.CommandBindings.OfType<CommandBinding>().Where(b => b.Command == ApplicationCommands.Copy).ToList())
                lv.CommandBindings.Remove(binding);
            // Unsubscribing before subscribing keeps each handler attached at most once, whatever
            // the previous value was.
            lv.SelectionChanged -= lv_SelectionChanged;
            lv.MouseDoubleClick -= lv_MouseDoubleClick;
            lv.MouseMove -= lv_MouseMove;
            if ((bool)e.NewValue)
            {
                lv.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, OnExecutedCopy));
                lv.SelectionChanged += lv_SelectionChanged;
                lv.MouseDoubleClick += lv_MouseDoubleClick;
                lv.MouseMove += lv_MouseMove;
            }
        }

        // Dragging selected objects gives the "ArrayOfAppObjects" that diagrams and favorite groups accept.
        static void lv_MouseMove(object sender, MouseEventArgs e)
        {
            var lv = (ListView)sender;
            var items = lv.SelectedItems.OfType<AppObject>().ToArray();
            // A drag needs the left button, at least one AppObject selected and a start outside
            // the scrollbar, so dragging the scroll thumb keeps scrolling.
            if (e.LeftButton == MouseButtonState.Pressed && items.Length > 0 && !(e.OriginalSource is System.Windows.Controls.Primitives.ScrollBar))
                DragDrop.DoDragDrop(lv, new DataObject("ArrayOfAppObjects", items), DragDropEffects.Copy);
        }

        static void OnExecutedCopy(object sender, ExecutedRoutedEventArgs e)
        {
            var lv = (ListView)sender;
            // Items that are not AppObjects are skipped; each display name goes on its own line.
            GuiTool.CopyToClipboard(string.Join("\r\n", lv.SelectedItems.OfType<AppObject>().Select(x => x.DisplayName)));
        }

        static void lv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lv = (ListView)sender;
            // An empty selection is not published, so clearing the list leaves the previous global
            // selection in place.
            if (lv.SelectedItems.Count == 0)
                return;
            var items = lv.SelectedItems.OfType<AppObject>().ToList();
            // When the list belongs to a tool view model, the tool gets the same list as its
            // ToolSelection before the global selection is set.
            if (lv.DataContext is ToolViewModel)
                ((ToolViewModel)lv.DataContext).ToolSelection = items;
            GlobalAppObjectSelection.SetItems(items);
        }

        static void lv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only the single SelectedItem is acted on, even when several items are selected.
            var instance = ((ListView)sender).SelectedItem as AppObject;
            if (instance != null)
                instance.DefaultAction();
        }
    }
}
