/*
 * Code-behind for a dialog. OK sets DialogResult to true before closing, while Cancel just closes,
 * so ShowDialog returns true only for OK.
 */
using System.Windows;

namespace TeldaVan.Windows
{
    /// <summary>
    /// Interaction logic for NewDialogWindow.xaml
    /// </summary>
    public partial class NewDialogWindow : MetroWindow
    {
        public NewDialogWindow()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
