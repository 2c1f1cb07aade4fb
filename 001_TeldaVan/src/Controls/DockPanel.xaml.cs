/*
 * Code-behind for a docking panel that passes the close events of its AvalonDock manager to the
 * view model held in DataContext. Before a document closes, it may ask whether to save changes and
 * whether to go on despite a connection warning, and it cancels the close on a refusal. After the
 * close, it reports the closed content to the model.
 */
using TeldaVan.Core.Interfaces;
using static TeldaVan.Core.Utility.Injecting;
using System.Windows.Controls;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;

namespace TeldaVan.Controls
{
    /// <summary>
    /// Interaction logic for DockPanel.xaml
    /// </summary>
    public partial class DockPanel
    {
        public DockPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Casts DataContext directly, so any DataContext that is not an IDockViewModel throws
        /// InvalidCastException.
        /// </summary>
        public IDockViewModel Model
        {
            get { return (IDockViewModel)DataContext; }
        }

        public DockingManager DockManager
        {
            get { return dockManager; }
        }

        private void dockManager_DocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            Model.ClosedDocument(((LayoutContent)e.Document).Content as object);
        }

        private void dockManager_DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            // Content that is not a DocumentViewModel closes with no save or connection checks.
            var document = ((LayoutContent)e.Document).Content as TeldaVan.Core.ContentModels.DocumentViewModel;
            if (document == null)
                return;
            if (document.IsModified)
            {
                bool? result = Dialog.ConfirmWithCancel("Save changes of file " + document.HeaderText + "?");
                // Yes saves, and a failed save keeps the window open; No closes without saving.
                if (result == true && !document.SaveToFile())
                    e.Cancel = true;
                if (result == null)
                    e.Cancel = true;
                // Runs for every answer, including a cancelled close; the document stays modified
                // until it is saved, so the next close asks again.
                document.AllowDiscardChanges();
            }
            // Once the close is cancelled, the connection warning is not shown.
            if (e.Cancel)
                return;

            var message = document.GetCloseConnectionWarning();
            if (message != null && !Dialog.Confirm("There is following problem when closing this window. Continue?\n"+message))
                e.Cancel = true;
        }
    }
}
