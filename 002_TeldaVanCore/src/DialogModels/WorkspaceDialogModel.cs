/*
 * Backs a dialog that creates or updates a saved workspace. The constructor builds a flat list of
 * rows: one header row per distinct connection text, each followed by the documents on that
 * connection. It then sets WorkspaceName from the current workspace, which loads that workspace's
 * options and checked documents through LoadFromItem. The checkbox properties hold the user's
 * choices until Save copies them onto a new or existing workspace item, writes or deletes its
 * layout and documents files, and persists it. Workspaces are matched by display name throughout.
 */
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Messages;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.Utility;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml;
using TeldaVan.Core.Project;

namespace TeldaVan.Core.DialogModels
{
    public class WorkspaceDialogModel: ViewModelBase
    {
        public List<DocumentItem> Documents { get; set; }
        public ICommand AddToFavoriteCommand { get; private set; }
        public ICommand RemoveWorkspaceCommand { get; private set; }
        public ICommand CheckAllDocumentsCommand { get; private set; }            
        
        public WorkspaceDialogModel ()
        {
            Documents = new List<DocumentItem>();

            // Connection texts are deduplicated and sorted, so each connection gets exactly one
            // header row, in alphabetical order; documents under a header keep their order in
            // AllDocuments.
            var servers = MainWindowModel.Instance.AllDocuments.Select(x => x.ConnectionText).Distinct().ToList();
            servers.Sort();
            foreach (var conn in servers)
            {
                // Header rows have no Document, so IsDocument is false for them and the check-all
                // command leaves them alone.
                Documents.Add(new DocumentItem
                                  {
                                      Name = conn
                                  });
                foreach (var doc in MainWindowModel.Instance.AllDocuments.Where(x => x.ConnectionText == conn))
                {
                    Documents.Add(new DocumentItem
                                      {
                                          Document = doc,
                                          Name = doc.HeaderText
                                      });
                }
            }

            AddToFavoriteCommand = new RelayCommand(p => AddToFavorite(), p => SelectedWorkspace != null);
            RemoveWorkspaceCommand = new RelayCommand (p => RemoveWorkspace (), p => SelectedNotPredefinedWorkspace != null);
            // The parameter is compared as text: "1" checks every document row and any other value
            // unchecks them all. The command is enabled only while at least one document row
            // differs from that target, so with "1" it becomes disabled once every document is
            // checked.
            CheckAllDocumentsCommand = new RelayCommand(p => Documents.Where (x => x.IsDocument).ToList().ForEach (x => x.DocumentChecked = p.ToString() == "1"), p => Documents.Any(x => x.IsDocument && x.DocumentChecked != (p.ToString() == "1")));

            // Assigning through the property rather than the field runs LoadFromItem when the name
            // matches an existing workspace, so the dialog opens pre-filled with that workspace's
            // settings.
            WorkspaceName = MainWindowModel.Instance.CurrentWorkspaceName;
        }

        private void RemoveWorkspace()
        {
            // The command's CanExecute ensures a matching user workspace exists here.
            // AvailableWorkspaces is re-announced afterwards so the name list is read again.
            var obj = new WorkspaceAppObject (SelectedNotPredefinedWorkspace);
            obj.RemoveWorkspace();
            NotifyChanged("AvailableWorkspaces");
        }

        private void AddToFavorite ()
        {
            var obj = new WorkspaceAppObject(SelectedWorkspace);
            obj.AddToFavorites();
        }

        /// <summary>
        /// Re-queries all workspaces on every read and returns the first whose display name equals
        /// the entered name, predefined or not; null when nothing matches.
        /// </summary>
        private WorkspaceProjectItem SelectedWorkspace
        {
            get { return WorkspaceProjectItem.GetWorkspaces().FirstOrDefault(x=>x.DisplayName == _workspaceName); }
        }

        /// <summary>
        /// Same lookup limited to non-predefined workspaces. Save uses it, so a name that matches
        /// only a predefined workspace creates a new item instead of overwriting the predefined
        /// one.
        /// </summary>
        private WorkspaceProjectItem SelectedNotPredefinedWorkspace
        {
            get { return WorkspaceProjectItem.GetWorkspaces().FirstOrDefault(x => x.DisplayName == _workspaceName && !x.IsPredefinedWorkspace); }
        }

        private bool _saveCurrentConnection;        
        public bool SaveCurrentConnection
        {
            get { return _saveCurrentConnection; }
            set
            {
                _saveCurrentConnection = value;
                NotifyChanged("SaveCurrentConnection");
            }
        }

        private bool _saveToolLayout;        
        public bool SaveToolLayout
        {
            get { return _saveToolLayout; }
            set
            {
                _saveToolLayout = value;
                NotifyChanged("SaveToolLayout");
            }
        }

        private bool _closeAllDocuments;        
        public bool CloseAllDocuments
        {
            get { return _closeAllDocuments; }
            set
            {
                _closeAllDocuments = value;
                NotifyChanged("CloseAllDocuments");
            }
        }

        private bool _hideAllDocuments;        
        public bool HideAllDocuments
        {
            get { return _hideAllDocuments; }
            set
            {
                _hideAllDocuments = value;
                NotifyChanged("HideAllDocuments");
            }
        }

        private bool _temporaryWorkspace;
        public bool TemporaryWorkspace
        {
            get { return _temporaryWorkspace; }
            set
            {
                _temporaryWorkspace = value;
                NotifyChanged("TemporaryWorkspace");
                // IsNotTemporaryWorkspace is derived from this flag, so its change is announced
                // too.
                NotifyChanged("IsNotTemporaryWorkspace");
            }
        }
        public bool IsNotTemporaryWorkspace
        {
            get { return !_temporaryWorkspace; }
        }

        private bool _switchOnDocumentOpen;
        public bool SwitchOnDocumentOpen
        {
            get { return _switchOnDocumentOpen; }
            set
            {
                _switchOnDocumentOpen = value;
                NotifyChanged("SwitchOnDocumentOpen");
            }
        }

        private bool _switchOnConnectionChange;        
        public bool SwitchOnConnectionChange
        {
            get { return _switchOnConnectionChange; }
            set
            {
                _switchOnConnectionChange = value;
                NotifyChanged("SwitchOnConnectionChange");
            }
        }
        public void Save()
        {
            // A new item is named from WorkspaceName plus ".wspace", for example "Reports" becomes
            // "Reports.wspace". It is added to the project before its options are set.
            var workspace = SelectedNotPredefinedWorkspace;
            if (workspace == null)
            {
                workspace = new WorkspaceProjectItem(DatabaseProject.Instance);
                workspace.Name = WorkspaceName + ".wspace";
                DatabaseProject.Instance.AddProjectItem(workspace);
            }

            workspace.SaveCurrentConnection = SaveCurrentConnection;
            workspace.SaveToolLayout = SaveToolLayout;
            // A temporary workspace never stores CloseAllDocuments as true, whatever the checkbox
            // says.
            workspace.CloseAllDocuments = CloseAllDocuments && !TemporaryWorkspace;
            workspace.HideAllDocuments = HideAllDocuments;
            workspace.TemporaryWorkspace = TemporaryWorkspace;
            workspace.SwitchOnDocumentOpen = SwitchOnDocumentOpen;
            workspace.SwitchOnConnectionChange = SwitchOnConnectionChange;
            // The layout is written by whichever recipient handles SaveWorkspaceLayout, into the
            // workspace's layout file. When layout saving is off, any existing layout file is
            // deleted.
            if (workspace.SaveToolLayout)
            {
                Messenger.Default.Send(new SaveWorkspaceLayout
                                           {
                                               LayoutFile = workspace.LayoutFileName
                                           });
            }
            if (!workspace.SaveToolLayout && File.Exists(workspace.LayoutFileName))
                File.Delete(workspace.LayoutFileName);

            // Checked document rows are written to the documents file; when none are checked, any
            // existing documents file is deleted instead.
            if (Documents.Any(x=>x.DocumentChecked))
            {                
                MainWindowModel.Instance.SaveDocuments(workspace.DocumentsFileName, Documents.Where(x=>x.DocumentChecked).Select(x=>x.Document));
            }
            if (!Documents.Any(x => x.DocumentChecked) && File.Exists(workspace.DocumentsFileName))
                File.Delete(workspace.DocumentsFileName);

            // Connection and database names are stored only when requested and a connection is
            // current; otherwise both are set to null, dropping any previously stored connection.
            if (workspace.SaveCurrentConnection && DatabaseConnection.CurrentItem != null)
            {
                workspace.ConnectionName = DatabaseConnection.CurrentItem.ServerItemName;
                workspace.DatabaseName = DatabaseConnection.CurrentItem.DatabaseName;                
            }
            else
            {
                workspace.ConnectionName = null;
                workspace.DatabaseName = null;
            }

            // The item is persisted after all its properties are set. A temporary workspace is
            // saved but does not become the main window's current workspace.
            DatabaseProject.Instance.SaveProjectItem(workspace);
            if (!TemporaryWorkspace)
            {
                MainWindowModel.Instance.CurrentWorkspaceName = WorkspaceName;
            }
        }

        /// <summary>
        /// Only user-created workspaces are listed; predefined ones are filtered out.
        /// </summary>
        public List<string> AvailableWorkspaces
        {
            get
            {                
                return WorkspaceProjectItem.GetWorkspaces().Where(x => !x.IsPredefinedWorkspace).Select(x=>x.DisplayName).ToList();
            }
        }

        private string _workspaceName;
        public string WorkspaceName
        {
            get { return _workspaceName; }
            set
            {
                // Setting the same name again is ignored, so edited checkboxes are not overwritten
                // with stored values.
                if (_workspaceName == value)
                    return;
                _workspaceName = value;
                NotifyChanged("WorkspaceName");
                // A name matching an existing workspace, predefined ones included, replaces every
                // option and document check with that workspace's stored values. A new name leaves
                // the current choices untouched.
                if (SelectedWorkspace != null)
                {
                    LoadFromItem(SelectedWorkspace);
                }
            }
        }

        private void LoadFromItem (WorkspaceProjectItem item)
        {
            SaveCurrentConnection = item.SaveCurrentConnection;
            SaveToolLayout = item.SaveToolLayout;
            CloseAllDocuments = item.CloseAllDocuments;
            HideAllDocuments = item.HideAllDocuments;
            TemporaryWorkspace = item.TemporaryWorkspace;
            SwitchOnDocumentOpen = item.SwitchOnDocumentOpen;
            SwitchOnConnectionChange = item.SwitchOnConnectionChange;

            // The documents file is XML in which /Documents/Document/ContentId elements name the
            // saved documents. Each document row is checked exactly when its ContentId appears
            // there, and header rows end up unchecked. With XmlResolver null, external resources
            // referenced by the file are not resolved. If the file is missing, the existing checks
            // stay as they were.
            if (File.Exists(item.DocumentsFileName))
            {
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(item.DocumentsFileName);
                var list = doc.SelectNodes("/Documents/Document/ContentId").Cast<XmlElement>().Select(node => node.InnerText).ToList();
                foreach (var documentItem in Documents)
                {
                    documentItem.DocumentChecked = documentItem.Document != null && list.Contains(documentItem.Document.ContentId) ;
                }
            }
        }

        /// <summary>
        /// One row of the dialog's list: a connection header, where Document is null and Name is
        /// the connection text, or a document, where Name is the document's header text.
        /// </summary>
        public class DocumentItem : ViewModelBase
        {
            public string Name { get; set; }
            public DocumentViewModel Document;
            public bool IsDocument { get { return Document != null; } }
            public string Image { get { return Document == null ? null : Document.Image; } }
            private bool _documentChecked;
            public bool DocumentChecked
            {
                get { return _documentChecked; }
                set
                {
                    _documentChecked = value;
                    NotifyChanged("DocumentChecked");
                }
            }
        }
    }
}
