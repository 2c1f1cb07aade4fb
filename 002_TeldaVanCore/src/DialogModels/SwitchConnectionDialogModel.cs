/*
 * Drives the dialog that moves documents onto another connection. The constructor keeps the
 * current document only if it uses multiple connections, and lists every other such open document
 * as a checkable item. PerformSwitch asks the main window whether the affected connections may
 * close, then rebinds the chosen documents and switches the project connection. Finally each
 * document and the main window react to the switch. SwitchConnectionDialogModelItem wraps one
 * listed document together with its check state.
 */
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.TreeModel;
using TeldaVan.Core.Utility;
using System.Collections.Generic;
using System.Linq;

namespace TeldaVan.Core.DialogModels
{
    public class SwitchConnectionDialogModel : ViewModelBase
    {
        public SwitchConnectionDialogModel(DocumentViewModel document, DatabaseProjectItem connection = null)
        {
            this.Database = new DatabaseChooserModel();
            this.Database.IsChooseDatabase = true;

            if (connection != null)
                this.Database.SetConnection(connection);

            this.Document = document;

            // A document in any other connection mode is dropped here, so IsDocumentDefined
            // becomes false and the dialog acts as if none was given.
            if (this.Document != null && this.Document.ConnectionMode != DocumentConnectionMode.MultipleConnection)
                this.Document = null;

            this.OtherDocuments = new List<SwitchConnectionDialogModelItem>();

            foreach (var x in MainWindowModel.Instance.AllDocuments)
            {
                // Reference comparison keeps the passed document out of the list, even when it was
                // dropped above.
                if ((object)x != (object)document && x.ConnectionMode == DocumentConnectionMode.MultipleConnection)
                    this.OtherDocuments.Add(new SwitchConnectionDialogModelItem { Document = x });
            }
        }

        public DocumentViewModel Document { get; private set; }

        public DatabaseChooserModel Database { get; private set; }

        public List<SwitchConnectionDialogModelItem> OtherDocuments { get; private set; }

        public bool IsDocumentDefined { get { return this.Document != null; } }

        public bool UnbindConnectionEnabled => TeldaVan.Core.Project.DatabaseProject.Instance.GeneralSettings.HideDocuments;

        public bool UnbindConnection { get; set; } = false;

        public async void PerformSwitch()
        {
            var changeDocuments = new List<DocumentViewModel>();

            if (this.Document != null)
                changeDocuments.Add(this.Document);

            // The target set is the current document, if any, plus each checked item.
            changeDocuments.AddRange(this.OtherDocuments.Where(x => x.IsChecked).Select(x => x.Document));

            // Nothing changes if the main window refuses to close connections for these documents.
            if (!MainWindowModel.Instance.AllowCloseConnection(x => changeDocuments.Contains(x)))
                return;

            foreach (var document in changeDocuments)
            {
                // With UnbindConnection set, each document is detached from any connection instead
                // of bound to the chosen one. This assignment happens before the switch is
                // awaited, and the per-document handlers run only after the switch completes.
                document.RelatedConnection = this.UnbindConnection ? null : this.Database.Connection;
            }

            await Project.DatabaseConnection.Switch(this.Database.Connection);

            foreach (var document in changeDocuments)
            {
                document.MarkConnectionSwitched();
                document.HandleConnectionSwitch();
            }
            MainWindowModel.Instance.HandleDocumentsSwitch();
            // ActiveDocument is set to the current document, which is null when none was given or
            // it did not qualify.
            MainWindowModel.Instance.ActiveDocument = this.Document;
            MainWindowModel.Instance.DocumentListViewViewModel.Documents.Refresh();
        }
    }

    public class SwitchConnectionDialogModelItem : ViewModelBase
    {
        private bool _isChecked;

        public DocumentViewModel Document { get; set; }

        public bool IsChecked { get { return _isChecked; } set { _isChecked = value; NotifyChanged("IsChecked"); } }

        /// <summary>
        /// HeaderText and ConnectionText read straight from Document, so Document must be set
        /// before either is read.
        /// </summary>
        public string HeaderText { get { return Document.HeaderText; } }

        public string ConnectionText { get { return Document.ConnectionText; } }
    }
}
