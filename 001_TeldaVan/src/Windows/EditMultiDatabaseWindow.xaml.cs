/*
 * Dialog window whose OK button sets DialogResult to true, which closes it and makes ShowDialog
 * return true.
 */
using System.Windows;

namespace TeldaVan.Windows
{
    public partial class EditMultiDatabaseWindow : MetroWindow
    {
        public EditMultiDatabaseWindow()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
