/*
 * Code-behind for a dialog. OK sets DialogResult to true and closes, so a ShowDialog caller gets
 * true. Cancel closes without setting it, so the caller gets false.
 */
using System.Windows;

namespace TeldaVan.Windows
{
    /// <summary>
    /// Interaction logic for MergeModelWindow.xaml
    /// </summary>
    public partial class MergeModelWindow : MetroWindow
    {
        public MergeModelWindow()
        {
            InitializeComponent();
        }

        private void btnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void btnCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
