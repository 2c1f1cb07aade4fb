/*
 * Shows favorite properties and closes with DialogResult true from its only button handler, so
 * ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Windows
{
	/// <summary>
	/// Interaction logic for FavoritePropertiesWindow.xaml
	/// </summary>
	public partial class FavoritePropertiesWindow : MetroWindow
	{
		public FavoritePropertiesWindow()
		{
			InitializeComponent();
		}

		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}
	}
}
