/*
 * Code-behind for a dialog whose text box starts with its text selected. The only handler is OK,
 * which sets DialogResult to true and closes the window.
 */
using System.Windows;

namespace TeldaVan.Windows
{
    /// <summary>
    /// Interaction logic for NameWithSchemaWindow.xaml
    /// </summary>
    public partial class NameWithSchemaWindow : MetroWindow
    {
        public NameWithSchemaWindow()
        {
            InitializeComponent();
            // Queued at ApplicationIdle so the selection runs after pending layout and render
            // work, once the text box already shows its text.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new System.Action(() => this.tbxValue.SelectAll()));
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }
    }
}
