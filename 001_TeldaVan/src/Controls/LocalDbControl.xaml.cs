using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Controls
{
	/// <summary>
	/// Interaction logic for LocalDbControl.xaml
	/// </summary>
	public partial class LocalDbControl : UserControl
	{
		/// <summary>
		/// Local database panel; layout and bindings live in the XAML.
		/// </summary>
		public LocalDbControl()
		{
			InitializeComponent();
		}
	}
}
