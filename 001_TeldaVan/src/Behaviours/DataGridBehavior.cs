/*
 * Provides attached properties that make a WPF DataGrid of application objects act as an object
 * list. IsAppObjectGrid adds a Copy binding that puts the display names of the selected objects on
 * the clipboard. It also publishes each non-empty selection to the tool view model and to the
 * global selection, and runs the selected object's default action on double click. SearchControl
 * links a search box, so that text typed into the grid moves into that box.
 */
namespace TeldaVan.Behaviours
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Collections.Generic;

	using TeldaVan.Core.AppObjects;
	using TeldaVan.Core.Utility;
	using TeldaVan.Core.ContentModels;
	using System.Text;
	using System.Linq;
	using TeldaVan.Controls;


	public class DataGridBehavior {
		public static DependencyProperty IsAppObjectGridProperty =
			DependencyProperty.RegisterAttached("IsAppObjectGrid", typeof(bool), typeof(DataGridBehavior),
			                                    new UIPropertyMetadata(false,IsAppObjectGridChanged));
		
		public static bool GetIsAppObjectGrid(DataGrid lv) {
			return (bool)lv.GetValue(IsAppObjectGridProperty);
		}
		
		public static void SetIsAppObjectGrid(DataGrid lv, bool value) {
			lv.SetValue(IsAppObjectGridProperty, value);
		}
		
		public static void IsAppObjectGridChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			DataGrid lv = sender as DataGrid;
			if (lv == null)
				return;
			
			if ((bool)e.NewValue) {
				// CanExecute is always true, so Copy stays available even with nothing selected,
				// and it then copies empty text.
				lv.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, OnExecutedCopyEx, OnCanExecuteCopyEx));
				
				lv.SelectionChanged += lv_SelectionChanged;
				lv.MouseDoubleClick += lv_MouseDoubleClick;
				
			} else {

				// Only the Copy binding added above is removed; the grid's other bindings stay.
				foreach (var binding in lv.CommandBindings.OfType<CommandBinding>().Where(b => b.Command == ApplicationCommands.Copy).ToList())
					lv.CommandBindings.Remove(binding);

				lv.SelectionChanged -= lv_SelectionChanged;
				lv.MouseDoubleClick -= lv_MouseDoubleClick;
				
			}
		}
		
		static void OnCanExecuteCopyEx(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}
		
		static void OnExecutedCopyEx(object sender, ExecutedRoutedEventArgs e)
		{
			var datagrid = sender as DataGrid;
			if (datagrid == null)
				return;

			// The flag becomes true after the first name is written, so \r\n goes only between
			// names; for example, three objects give two line breaks. Items that are not AppObject
			// are skipped.
			bool first = false;
			var str = new StringBuilder();
			
			foreach (var selitem in datagrid.SelectedItems) {
				var instance = selitem as AppObject;
				if (instance == null)
					continue;
				if (first)
					str.Append("\r\n");
				str.Append(instance.DisplayName);
				first = true;
			}

			GuiTool.CopyToClipboard(str.ToString());
		}
		
		static void lv_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var grid = (DataGrid)sender;
			// An empty selection is ignored, so the last published selection stays in place when
			// the grid's selection is cleared.
			if (grid.SelectedItems.Count == 0)
				return;
			
			var items = new List<AppObject>();
			foreach (var item in grid.SelectedItems) {
				// The direct cast requires every selected item to be an AppObject.
				items.Add((AppObject)item);
			}

			// When the grid's DataContext is the tool view model, it gets the same list that goes
			// to the global selection.
			if (grid.DataContext is ToolViewModel)
				((ToolViewModel)grid.DataContext).ToolSelection = items;
			
			GlobalAppObjectSelection.SetItems(items);
		}
		
		static void lv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var grid = (DataGrid)sender;
			// The grid's current SelectedValue, cast to AppObject, is the object acted on; with no
			// selection nothing happens.
			var instance = (AppObject)grid.SelectedValue;
			if (instance == null)
				return;
			instance.DefaultAction();
		}
		
		public static SearchControl GetSearchControl(DataGrid grid) {
			return (SearchControl)grid.GetValue(SearchControlProperty);
		}
		
		public static void SetSearchControl(DataGrid grid, SearchControl value) {
			grid.SetValue(SearchControlProperty, value);
		}
		
		public static DependencyProperty SearchControlProperty =
			DependencyProperty.RegisterAttached("SearchControl", typeof(SearchControl), typeof(DataGridBehavior),
			                                    new UIPropertyMetadata(null, SearchControlChanged));
		
		public static void SearchControlChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var grid = sender as DataGrid;
			if (grid == null)
				return;
			
			SearchControl cntl = e.NewValue as SearchControl;
			if (cntl != null) {
				grid.PreviewTextInput += grid_TextInput;
				// The search control is told which grid owns it; setting the property back to null
				// unhooks the text input handler.
				cntl.OwnerControl = grid;
			} else {
				grid.PreviewTextInput -= grid_TextInput;
			}
		}
		
		static void grid_TextInput(object sender, TextCompositionEventArgs e)
		{
			var cntl = GetSearchControl((DataGrid)sender);
			if (cntl == null)
				return;
			// Input that is only whitespace is left to the grid.
			if (string.IsNullOrWhiteSpace(e.Text))
				return;
			
			cntl.TextBox.Focus();
			// The typed text replaces the box's contents and the caret goes after it; marking the
			// event handled keeps the grid from also acting on the character.
			cntl.TextBox.Text = e.Text;
			cntl.TextBox.SelectionStart = e.Text.Length;
			e.Handled = true;
		}
	}
}
