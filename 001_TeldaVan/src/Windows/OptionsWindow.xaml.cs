/*
 * Code-behind for an options dialog. OK confirms by setting DialogResult to true and closing;
 * Cancel closes without a result, so ShowDialog returns false.
 */
using System.Windows;


namespace TeldaVan.Windows
{
    /// <summary>
    /// Interaction logic for OptionsWindow.xaml
    /// </summary>
    public partial class OptionsWindow : MetroWindow
    {
        public OptionsWindow()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
