/*
 * Modal dialog whose code-behind only closes it with a true DialogResult when OK is clicked.
 */
using Fluent;
using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Windows
{
    /// <summary>
    /// Interaction logic for CustomAutoFilterWindow.xaml
    /// </summary>
    public partial class CustomAutoFilterWindow : MetroWindow
    {
        public CustomAutoFilterWindow()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }
    }
}
