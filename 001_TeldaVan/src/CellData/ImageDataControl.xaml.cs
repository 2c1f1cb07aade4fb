using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.CellData
{
	/// <summary>
	/// Interaction logic for ImageDataControl.xaml
	/// </summary>
	public partial class ImageDataControl : UserControl
	{
		/// <summary>
		/// Shows cell data as an image; bindings live in the XAML.
		/// </summary>
		public ImageDataControl()
		{
			InitializeComponent();
		}
	}
}
