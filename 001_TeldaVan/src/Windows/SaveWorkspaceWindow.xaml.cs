/*
 * Code-behind for a save prompt whose two buttons differ only in the result the ShowDialog caller
 * receives.
 */
using System.Windows;

namespace TeldaVan.Windows
{
    /// <summary>
    /// Interaction logic for SaveWorkspaceWindow.xaml
    /// </summary>
    public partial class SaveWorkspaceWindow : MetroWindow
    {
        public SaveWorkspaceWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes without a DialogResult, so ShowDialog returns false.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Confirming button: ShowDialog returns true.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }
    }
}
