/*
 * Opens a context menu below the filter button. The menu is picked by the expression type of the
 * column filter model in DataContext, from menus that the constructor adds to this control's
 * Resources.
 */
using TeldaVan.Core.Filtering;
using TeldaVan.Core.Utility;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DbShell.Driver.Common.FilterParser;

namespace TeldaVan.Controls
{
	public partial class FilterButtonsControl : UserControl
	{
		public FilterButtonsControl()
		{
			// Fills Resources with the menus that btnFilterClick later looks up by key.
			WpfTools.CreateLocalFilterMenu(this.Resources);
			InitializeComponent();
		}

		private void btnFilterClick(object sender, RoutedEventArgs e)
		{
			Button btn = (Button)sender;
			ColumnFilterModel model = (ColumnFilterModel)this.DataContext;
			ContextMenu cm = null;
			// Expression types with no case here leave cm null.
			switch (model.FilterExpressionType)
			{
				case FilterParser.ExpressionType.Number:
					cm = (ContextMenu)Resources["localNumber"];
					break;
				case FilterParser.ExpressionType.FunctionDate:
					cm = (ContextMenu)Resources["localDate"];
					break;

				case FilterParser.ExpressionType.Text:
					cm = (ContextMenu)Resources["localText"];
					break;
				case FilterParser.ExpressionType.Logical:
					cm = (ContextMenu)Resources["localLogical"];
					break;
			}

			// With no matching menu the click does nothing.
			if (cm == null) { return; }

			// Anchors the menu under the button that was clicked.
			cm.PlacementTarget = btn;
			cm.Placement = PlacementMode.Bottom;
			cm.IsOpen = true;
		}
	}
}
