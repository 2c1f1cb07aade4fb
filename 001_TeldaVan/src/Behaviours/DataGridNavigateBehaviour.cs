/*
 * Provides a routed command that, run from inside a grid cell, opens the shared openLinkMenu
 * context menu below that cell. RegisterForGrid binds the command on a grid. The handler walks up
 * from the event source to the cell and the row, and shows the menu only when both have their
 * wrappers.
 */
namespace TeldaVan.Behaviours
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using TeldaVan.Core;
	using TeldaVan.Core.GridView;
	using TeldaVan.Core.Utility;


	public static class DataGridNavigateBehaviour
	{
		public static RoutedCommand NavigateReferenceCommand = new RoutedCommand();
	
		private static void OnNavigateReference(object sender, ExecutedRoutedEventArgs e)
		{
			var cellvisual = e.OriginalSource as UIElement;
			if (cellvisual == null)
				return;
			
			var cell = WpfTools.GetVisualParent<DataGridCell>(cellvisual);
			if (cell == null)
				return;
				
			CdlCellWrapper cellwr = cell.DataContext as CdlCellWrapper;
			if (cellwr == null)
				return;
			
			var row = WpfTools.GetVisualParent<DataGridRow>(cellvisual);
			if (row == null)
				return;
			var rowwr = row.Item as CdlRowWrapper;

			if (cellwr == null || rowwr == null)
				return;

			// The menu is a single application resource, so its DataContext and placement target
			// are reset to the current cell each time it opens.
			var menuItem = (ContextMenu)Application.Current.Resources["openLinkMenu"];

			menuItem.DataContext = cellwr;
			menuItem.PlacementTarget = cellvisual;
			menuItem.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
			menuItem.IsOpen = true;
		}
		
		public static void RegisterForGrid(DataGrid grid)
		{
			grid.CommandBindings.Add(new CommandBinding(NavigateReferenceCommand, OnNavigateReference));
		}

	}
}
