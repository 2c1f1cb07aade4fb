using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Controls
{
	/// <summary>
	/// Interaction logic for DatabaseTitleControl.xaml
	/// </summary>
	public partial class DatabaseTitleControl : UserControl
	{
		/// <summary>
		/// Shows the database title; content is defined in the XAML.
		/// </summary>
		public DatabaseTitleControl()
		{
			InitializeComponent();
		}
	}
}
