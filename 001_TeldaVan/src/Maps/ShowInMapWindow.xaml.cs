/*
 * A dialog window whose first button confirms by setting DialogResult to true.
 */
using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Maps
{
    /// <summary>
    /// Interaction logic for ShowInMapWindow.xaml
    /// </summary>
    public partial class ShowInMapWindow : Window
    {
        public ShowInMapWindow()
        {
            InitializeComponent();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            Close();
        }
    }
}
