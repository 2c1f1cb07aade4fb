using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.CellData
{
	/// <summary>
	/// Interaction logic for HexaDataControl.xaml
	/// </summary>
	public partial class HexaDataControl : UserControl
	{
		/// <summary>
		/// Shows cell data as hex; bindings live in the XAML.
		/// </summary>
		public HexaDataControl()
		{
			InitializeComponent();
		}
	}
}
