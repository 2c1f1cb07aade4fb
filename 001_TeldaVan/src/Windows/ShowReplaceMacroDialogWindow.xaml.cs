/*
 * Code-behind for a dialog whose single OK handler sets DialogResult to true and closes the
 * window.
 */
using System.Windows;

namespace TeldaVan.Windows
{
    /// <summary>
    /// Interaction logic for ShowReplaceMacroDialogWindow.xaml
    /// </summary>
    public partial class ShowReplaceMacroDialogWindow : MetroWindow
    {
        public ShowReplaceMacroDialogWindow()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
