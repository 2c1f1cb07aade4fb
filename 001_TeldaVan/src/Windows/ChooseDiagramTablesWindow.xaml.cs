/*
 * Lets the user move tables between an available list and a used list of the DiagramViewModel held
 * in DataContext. Each button or double-click passes the selected NameWithSchema items to the
 * model, which does the actual adding or removing. The window closes from its own button, or when
 * a CloseDiagramWindowMessage names the same diagram.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TeldaVan.Core.Diagrams;
using GalaSoft.MvvmLight.Messaging;

namespace TeldaVan.Windows
{
	/// <summary>
	/// Interaction logic for ChooseDiagramTablesWindow.xaml
	/// </summary>
	public partial class ChooseDiagramTablesWindow : MetroWindow
	{
		/// <summary>
		/// Casts DataContext on every access, so it is null before a context is set and throws if
		/// the context has another type.
		/// </summary>
		public DiagramViewModel Model
		{
			get
			{
				return (DiagramViewModel)DataContext;
			}

		}

		public ChooseDiagramTablesWindow()
		{
			InitializeComponent();
			Messenger.Default.Register<CloseDiagramWindowMessage>(this, CloseWindow);
		}

		void CloseWindow(CloseDiagramWindowMessage obj)
		{
			// Every open diagram window receives this broadcast; the reference comparison means
			// only the window showing that diagram closes.
			if (obj.Diagram == Model)
				Close();
		}

		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Button_Click_2(object sender, RoutedEventArgs e)
		{
			// Cast throws if any selected item is not a NameWithSchema, so both list boxes must be
			// bound to such items.
			Model.AddTables(lbxAvailable.SelectedItems.Cast<DbShell.Driver.Common.Structure.NameWithSchema>());
		}

		private void Button_Click_3(object sender, RoutedEventArgs e)
		{
			Model.RemoveTables(lbxUsed.SelectedItems.Cast<DbShell.Driver.Common.Structure.NameWithSchema>());
		}

		private void Button_Click_4(object sender, RoutedEventArgs e)
		{
			Model.AddAllTables();
		}

		private void Button_Click_5(object sender, RoutedEventArgs e)
		{
			Model.RemoveAllTables();
		}

		/// <summary>
		/// Double-clicking repeats the add button's action for the current selection.
		/// </summary>
		private void lbxAvailableDblClick(object sender, MouseButtonEventArgs e)
		{
			Model.AddTables(lbxAvailable.SelectedItems.Cast<DbShell.Driver.Common.Structure.NameWithSchema>());
		}

		private void lbxUserDblClick(object sender, MouseButtonEventArgs e)
		{
			Model.RemoveTables(lbxUsed.SelectedItems.Cast<DbShell.Driver.Common.Structure.NameWithSchema>());

		}
	}
}
