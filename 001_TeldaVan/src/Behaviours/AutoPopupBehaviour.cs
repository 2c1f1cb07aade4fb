/*
 * Attaches a self-filling context menu to WPF elements through the AutoPopupMenu attached
 * property. Setting it to true hooks two events and gives the element an empty ContextMenu. A
 * right button press empties that menu. When the menu is about to open, the element's current
 * selection is fed to a MenuBuilder, which fills the menu again. Opening and closing are reported
 * to ContextMenuActionDispatcher so that it can bracket each menu's lifetime.
 */
namespace TeldaVan.Behaviours
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	using TeldaVan.Core.Utility;
	using TeldaVan.Core;
	
	public class AutoPopupBehaviour
	{
		/// <summary>
		/// The default is false, and the callback runs only when the value really changes, so
		/// setting false on an element that never had true does nothing.
		/// </summary>
		public static DependencyProperty AutoPopupMenuProperty =
			DependencyProperty.RegisterAttached("AutoPopupMenu", typeof(bool), typeof(AutoPopupBehaviour),
			                                    new FrameworkPropertyMetadata(false, OnAutoPopupMenuChanged));
		public static bool GetAutoPopupMenu(DependencyObject target)
		{
			return (bool)target.GetValue(AutoPopupMenuProperty);
		}
		
		public static void SetAutoPopupMenu(DependencyObject target, bool value)
		{
			target.SetValue(AutoPopupMenuProperty, value);
		}
		
		private static void OnAutoPopupMenuChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
			var element = target as FrameworkElement;
			
			// On true, any ContextMenu the element already had is replaced by a new empty one
			// whose Closed event reports to the dispatcher.
			if ((bool)e.NewValue) {
				element.ContextMenuOpening += obj_ContextMenuOpening;
				element.PreviewMouseRightButtonDown += obj_MouseRightButtonDown;
				var cm = new ContextMenu();
				cm.Closed += menu_Closed;
				element.ContextMenu = cm;
				
			} else {
				element.ContextMenuOpening -= obj_ContextMenuOpening;
				element.PreviewMouseRightButtonDown -= obj_MouseRightButtonDown;
				
				// On false, the handlers are unhooked and the Closed handler is taken off whatever
				// menu the element now holds; the menu itself stays assigned.
				var cm = element.ContextMenu;
				cm.Closed -= menu_Closed;
				
			}
		}
		
		static void obj_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			var element = (FrameworkElement)sender;
			var cm = element.ContextMenu;
			// Clearing on the right button press keeps items from an earlier selection from
			// showing before the opening handler rebuilds the menu.
			cm.Items.Clear();
		}
		
		static void obj_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			ContextMenuActionDispatcher.ContextMenuOpening();

			var element = (FrameworkElement)sender;
			var cm = element.ContextMenu;
			var builder = new MenuBuilder();
			
			// Both ListView and DataGrid selections are checked; a sender that is neither gives
			// the builder no objects, so the menu opens with only what the builder adds on its
			// own.
			ListView lv = sender as ListView;
			if (lv != null) {
				foreach (object o in lv.SelectedItems) {
					builder.AddObject(o, false);
				}
			}
			
			DataGrid grid = sender as DataGrid;
			if (grid != null) {
				if (grid.SelectionUnit == DataGridSelectionUnit.FullRow) {
					foreach (object o in grid.SelectedItems) {
						builder.AddObject(o, false);
					}
				} else {
					// In cell selection several cells can share one row item, and the set lets
					// each row item reach the builder once; for example, three selected cells
					// across two rows add two objects.
					var ar = new System.Collections.Generic.HashSet<object>();
					foreach (DataGridCellInfo cell in grid.SelectedCells) {
						if (ar.Add(cell.Item))
							builder.AddObject(cell.Item, false);
					}
				}
			}
			
			cm.Items.Clear();
			builder.GetMenuItems(cm.Items);
		}
		
		static void menu_Closed(object sender, RoutedEventArgs e)
		{
			ContextMenuActionDispatcher.ContextMenuClosing();
		}
	}
}
