/*
 * Confirms or cancels the map provider choice: the first button sets DialogResult true before
 * closing, so ShowDialog returns true, while the second only closes, so it returns false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TeldaVan.Windows
{
    /// <summary>
    /// Interaction logic for ChooseMapProviderWindow.xaml
    /// </summary>
    public partial class ChooseMapProviderWindow : MetroWindow
    {


        public ChooseMapProviderWindow()
        {
            InitializeComponent();




        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
