/*
 * Dialog window whose OK button only sets DialogResult to true; nothing else is done here.
 */
using System.Windows;
using TeldaVan.Windows;

namespace TeldaVan.DatabaseControls
{
    public partial class ChooseDatabaseWindow : MetroWindow
    {
        public ChooseDatabaseWindow()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
