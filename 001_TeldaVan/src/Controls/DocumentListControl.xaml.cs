/*
 * Code-behind for the open-document list: a double-click makes the selected DocumentViewModel the
 * main window model's active document; no selection or another item type does nothing.
 */
using System.Windows.Controls;
using System.Windows.Input;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.MainWindow;

namespace TeldaVan.Controls
{
    /// <summary>
    /// Open documents grouped by connection; double-click activates one.
    /// </summary>
    public partial class DocumentListControl : UserControl
    {
        public DocumentListControl()
        {
            InitializeComponent();
        }

        private void lsvDocuments_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var doc = ((ListView)sender).SelectedItem as DocumentViewModel;
            if (doc != null)
                MainWindowModel.Instance.ActiveDocument = doc;
        }
    }
}
