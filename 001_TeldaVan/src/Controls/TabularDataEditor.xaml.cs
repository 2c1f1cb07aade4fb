using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Controls
{
	/// <summary>
	/// Interaction logic for TabularDataEditorControl.xaml
	/// </summary>
	public partial class TabularDataEditorControl : UserControl
	{
		/// <summary>
		/// Tabular data editor; layout and bindings live in the XAML.
		/// </summary>
		public TabularDataEditorControl()
		{
			InitializeComponent();
		}
	}
}
