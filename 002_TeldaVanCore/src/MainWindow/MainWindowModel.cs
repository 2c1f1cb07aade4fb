/*
 * Holds the single main-window model that owns every tool pane by name and every open document.
 * Start-up opens the project first, then a connection if one was requested, then the documents
 * listed in the global workspace file. Last, it posts a message asking the window to restore the
 * dock layout. Messenger messages about the current connection re-filter the visible documents,
 * reload favorites and may switch the workspace. Structure reloads are passed to the documents of
 * the current connection. File opening picks a document type from the file extension. Closing and
 * workspace saving go through the same AllDocuments collection, written to an XML list of content
 * IDs and file names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using System.Xml;
using DbShell.Common;
using GalaSoft.MvvmLight.Messaging;
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.Diagrams;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.GridView;
using TeldaVan.Core.Interfaces;
using TeldaVan.Core.Jobs;
using TeldaVan.Core.ListModels;
using TeldaVan.Core.LocalDb;
using TeldaVan.Core.Messages;
using TeldaVan.Core.ObjectView;
using TeldaVan.Core.Project;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.Settings;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.MainWindow
{
    /// <summary>
    /// The main window's model: the open documents, the tool panes by name, and the start-up,
    /// workspace and closing work of the application.
    /// </summary>
    public class MainWindowModel : ViewModelBase, IDockViewModel
    {
        /// <summary>
        /// Factories for the document types that can be opened from a file. Each is also called
        /// once, to read its Extension, when the extension table is built.
        /// </summary>
        static readonly Func<TextFileViewModel>[] FileDocumentTypes =
        {
            () => new DiagramViewModel(),
            () => new SqlViewModel(),
            () => new DbshViewModel(),
            () => new JobViewModel(),
            () => new WidgetDesignerModel(),
            () => new ObjectBrowserModel(null, null),
        };
        static Dictionary<string, Func<TextFileViewModel>> _documentsByExtension;

        static string GlobalWorkspaceFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TeldaVan", "global");

        public static MainWindowModel Instance { get; } = new MainWindowModel();

        readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        MainWindowModel()
        {
            // The keys double as the dock content IDs that DeserializeContent looks up when a
            // saved layout is restored.
            ToolsByName = new Dictionary<string, ToolViewModel>
            {
                { "Connections", new TreeViewModel() },
                { "Tables", new TablesViewModel() },
                { "Views", new ViewsViewModel() },
                { "Functions", new FunctionsViewModel() },
                { "Columns", new ColumnsViewModel() },
                { "IndexesOrKeys", new IndexesOrKeysViewModel() },
                { "QuickSearch", new QuickSearchViewModel() },
                { "Files", new FilesViewModel() },
                { "SqlScripts", new SqlScriptsViewModel() },
                { "SqlPreview", new SqlPreviewViewModel() },
                { "CellData", new CellDataViewModel() },
                { "Favorites", new FavoritesViewModel() },
                { "LocalStorage", new LocalStorageViewModel() },
                { "LocalDb", new LocalDbViewModel() },
                { "Processes", new ProcessesViewModel() },
                { "Documents", new DocumentListViewModel() },
                { "Widgets", new WidgetsViewModel() },
                { "ObjectLookup", new ObjectLookupModel() },
                { "DetachedObjectLookup", new DetachedObjectLookupModel() },
            };
            Messenger.Default.Register<CurrentConnectionStateChanged>(this, m =>
            {
                HandleDocumentsSwitch();
                ReloadFavorites();
                var item = DatabaseConnection.CurrentItem;
                // A workspace is switched to only if it asks for it and names the server item and
                // database of the new current connection. When no connection is current, item is
                // null and nothing matches.
                SwitchWorkspace(x => x.SwitchOnConnectionChange && item != null && x.ConnectionName == item.ServerItemName && x.DatabaseName == item.DatabaseName);
            });
            // The reloaded structure of the current connection reaches the documents that work on it.
            Messenger.Default.Register<CurrentStructureLoaded>(this, m =>
            {
                // Documents tied to no connection are treated as belonging to every connection and
                // are notified too.
                foreach (var document in AllDocuments.Where(x => x.RelatedConnection == null || x.RelatedConnection.IsCurrentConnection))
                    document.HandleStructureChanged();
            });
        }

        public string OpenProjectOnStartup { get; set; }
        public string OpenConnectionOnStartup { get; set; }
        public string OpenDatabaseOnStartup { get; set; }
        public string OpenLinkedServerOnStartup { get; set; }

        string _currentWorkspaceName;
        // Favorites filtered by workspace follow it.
        public string CurrentWorkspaceName
        {
            get { return _currentWorkspaceName; }
            // The setter raises no change notification; it only makes the favorites list reload
            // for the new workspace.
            set
            {
                _currentWorkspaceName = value;
                ReloadFavorites();
            }
        }

        public Dictionary<string, ToolViewModel> ToolsByName { get; }
        public IEnumerable<ToolViewModel> Tools => ToolsByName.Values;
        public FilesViewModel FilesViewModel => (FilesViewModel)ToolsByName["Files"];
        public FavoritesViewModel FavoritesViewModel => (FavoritesViewModel)ToolsByName["Favorites"];
        public LocalStorageViewModel LocalStorageViewModel => (LocalStorageViewModel)ToolsByName["LocalStorage"];
        public DocumentListViewModel DocumentListViewViewModel => (DocumentListViewModel)ToolsByName["Documents"];

        /// <summary>
        /// Every open document; Documents holds those shown in the dock, which leaves out the
        /// documents of other connections while GeneralSettings.HideDocuments is set.
        /// </summary>
        public ObservableCollection<DocumentViewModel> AllDocuments { get; } = new ObservableCollection<DocumentViewModel>();
        public ObservableCollection<DocumentViewModel> Documents { get; } = new ObservableCollection<DocumentViewModel>();

        private bool _backstageVisible = true;
        public bool BackstageVisible
        {
            get { return _backstageVisible; }
            set
            {
                _backstageVisible = value;
                NotifyChanged("BackstageVisible");
            }
        }

        private DocumentViewModel _activeDocument;
        public DocumentViewModel ActiveDocument
        {
            get { return _activeDocument; }
            set
            {
                // Setting the same document again does nothing. Otherwise the previous document's
                // IsActive is cleared before the new one's is set, so at most one document here is
                // marked active.
                if (_activeDocument == value)
                    return;
                if (_activeDocument != null)
                    _activeDocument.IsActive = false;
                _activeDocument = value;
                if (_activeDocument != null)
                    _activeDocument.IsActive = true;
                NotifyChanged("ActiveDocument");
            }
        }

        /// <summary>
        /// Built on first use, with keys like ".sql": a dot plus the lower-cased extension. Two
        /// factories giving the same extension would make ToDictionary throw.
        /// </summary>
        static Dictionary<string, Func<TextFileViewModel>> DocumentsByExtension =>
            _documentsByExtension ?? (_documentsByExtension = FileDocumentTypes.ToDictionary(f => "." + f().Extension.ToLower()));

        /// <summary>
        /// The project must be open before OpenConnection, which looks the connection up among the
        /// project's items. With no start-up project given, the default project file is used.
        /// </summary>
        public void OnWindowStartup()
        {
            OpenProject(OpenProjectOnStartup ?? DatabaseProject.DefaultProjectFile);
            if (OpenConnectionOnStartup != null)
                OpenConnection(OpenConnectionOnStartup, OpenDatabaseOnStartup);
            LoadDocuments(GlobalWorkspaceFile + ".documents");
            // Sent once the window has registered for the message, after its constructor.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                Messenger.Default.Send(new LoadWorkspaceLayout { LayoutFile = GlobalWorkspaceFile + ".layout", PredefinedLayoutName = "TeldaVan.Data.Classic.layout" })));
        }

        /// <summary>
        /// After the project changes, the connection tree, widgets, file lists, favorites and local
        /// storage are all rebuilt from it.
        /// </summary>
        void OpenProject(string projectFile)
        {
            DatabaseProject.Open(projectFile);
            ((TreeViewModel)ToolsByName["Connections"]).InitRoot();
            ((WidgetsViewModel)ToolsByName["Widgets"]).Reload();
            ReloadFiles();
            ReloadFavorites();
            LocalStorageViewModel.Reload();
        }

        void ReloadFiles()
        {
            foreach (var files in Tools.OfType<FilesViewModel>())
                files.Reload();
        }

        /// <summary>
        /// Connects to the project connection named by its item name or title; a database name
        /// picks another database on that server.
        /// </summary>
        public async void OpenConnection(string connection, string database)
        {
            // A connection matches on its server item name or its file name without extension,
            // both compared case-insensitively, or on its user-friendly name, which must match
            // exactly. The first match wins.
            var item = DatabaseProject.Instance.GetItems<DatabaseProjectItem>()
                .FirstOrDefault(x => string.Equals(x.ServerItemName, connection, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(x.Name), connection, StringComparison.OrdinalIgnoreCase)
                    || x.UserFriendlyName == connection);
            if (item == null)
            {
                Injecting.Dialog.Error("Connection " + connection + " not found in the project");
                return;
            }
            if (database != null)
            {
                // To reach another database, a new item is built with the same name and the stored
                // connection string, with Database changed. The project's own item is not assigned
                // to.
                var stored = item.Stored;
                stored.Database = database;
                item = new DatabaseProjectItem(item.Project) { Name = item.Name, ConnectionString = stored.ConnectionString };
            }
            await DatabaseConnection.Switch(item);
            BackstageVisible = false;
        }

        /// <summary>
        /// ext must include the dot and be lower case, because the table's keys are built that way;
        /// OpenFile lower-cases before looking up.
        /// </summary>
        public bool AllowedExtension(string ext) => ext == ".dbm" || DocumentsByExtension.ContainsKey(ext);

        public void OpenFile(string path)
        {
            // A .dbm file is a project: it replaces the open project instead of becoming a
            // document.
            string ext = (Path.GetExtension(path) ?? "").ToLower();
            if (ext == ".dbm")
            {
                OpenProject(path);
                BackstageVisible = false;
                return;
            }
            // The workspace switch comes before the duplicate check, so opening a file listed in a
            // workspace that switches on document open can move to that workspace first.
            SwitchWorkspace(x => x.SwitchOnDocumentOpen && DocumentFiles(x.DocumentsFileName).Contains(path, StringComparer.OrdinalIgnoreCase));
            // A file already open, compared by path ignoring case, is only brought to the front. A
            // file whose extension has no factory is silently ignored.
            var open = AllDocuments.OfType<TextFileViewModel>().FirstOrDefault(x => string.Equals(x.FileName, path, StringComparison.OrdinalIgnoreCase));
            if (open != null)
            {
                ActiveDocument = open;
                return;
            }
            Func<TextFileViewModel> create;
            if (DocumentsByExtension.TryGetValue(ext, out create))
                OpenContentFile(create(), path);
        }

        public void OpenContentFile(TextFileViewModel model, string path)
        {
            // Object browser documents open only when the licence check for that feature passes;
            // otherwise nothing happens.
            if (model is ObjectBrowserModel && !Licensing.CheckFeature("object_browser"))
                return;
            model.LoadFile(path);
            AddDocument(model);
        }

        public void AddDocument(DocumentViewModel document)
        {
            // A new document is always added to the visible list too, even if HideDocuments would
            // hide it. It stays there until the next HandleDocumentsSwitch.
            AllDocuments.Add(document);
            Documents.Add(document);
            ActiveDocument = document;
            BackstageVisible = false;
        }

        void NewTextDocument(TextFileViewModel document, string text)
        {
            if (text != null)
                document.SetEditorText(text);
            AddDocument(document);
        }

        // Scripts run by a process and panes loading in the background call this from their thread.
        internal void OnUi(Action action)
        {
            if (_dispatcher.CheckAccess())
                action();
            else
                _dispatcher.Invoke((Delegate)action);
        }

        public void NewSqlWindow(string sql) => OnUi(() => NewTextDocument(new SqlViewModel(), sql));
        public void NewDiagramWindow(string content) => OnUi(() => NewTextDocument(new DiagramViewModel(), content));
        public void NewJobWindow(string content) => OnUi(() => NewTextDocument(new JobViewModel(), content));
        public void NewDbShellWindow(string xaml) => OnUi(() => NewTextDocument(new DbshViewModel(), xaml));
        public void NewBrowserWindow(ObjectViewTarget target, string[] pkValues) => AddDocument(new ObjectBrowserModel(target, pkValues));

        public void SetColumnLayout(ColumnLayout layout) => layout.Apply();

        /// <summary>
        /// The process is listed in the Processes pane before it is started.
        /// </summary>
        public void RunProcess(IRunnable batch, string title)
        {
            var process = new ProcessViewModel(batch, title);
            ((ProcessesViewModel)ToolsByName["Processes"]).Processes.Add(process);
            process.Start();
        }

        public void ReloadFavorites() => Messenger.Default.Send(new Messages.ReloadFavorites());

        /// <summary>
        /// Files may have changed outside while another application was active.
        /// </summary>
        public void DispatchAppActivate()
        {
            DatabaseProject.Instance?.UpdateProject();
            ReloadFiles();
        }

        /// <summary>
        /// The dock passes any closed content; tool panes are not DocumentViewModel and are
        /// ignored.
        /// </summary>
        public void ClosedDocument(object content)
        {
            var document = content as DocumentViewModel;
            if (document == null)
                return;
            AllDocuments.Remove(document);
            Documents.Remove(document);
            if (ActiveDocument == document)
                ActiveDocument = null;
        }

        /// <summary>
        /// Hidden documents stay in AllDocuments and are only taken out of Documents. A document
        /// shown again is appended at the end, so its position in the dock list can change.
        /// </summary>
        public void HandleDocumentsSwitch()
        {
            foreach (var document in AllDocuments)
            {
                bool shown = !GeneralSettings.Default.HideDocuments || document.RelatedConnection == null || document.RelatedConnection.IsCurrentConnection;
                if (shown && !Documents.Contains(document))
                    Documents.Add(document);
                if (!shown)
                    Documents.Remove(document);
            }
        }

        void SwitchWorkspace(Func<WorkspaceProjectItem, bool> match)
        {
            // The current workspace is excluded, so a match never re-applies the workspace already
            // in use. Only the first matching workspace is applied, through its default action.
            var workspace = WorkspaceProjectItem.GetWorkspaces().FirstOrDefault(x => x.DisplayName != CurrentWorkspaceName && match(x));
            if (workspace != null)
                new WorkspaceAppObject(workspace).DefaultAction();
        }

        public bool AllowCloseDocuments()
        {
            // Asks about each modified document in turn on a snapshot of the list. The first one
            // whose save prompt is declined stops the close, and the remaining documents are not
            // asked.
            foreach (var document in AllDocuments.Where(x => x.IsModified).ToList())
            {
                if (!document.ConfirmSaveChanges())
                    return false;
            }
            return true;
        }

        /// <summary>
        /// With no filter, every open document is checked. Each warning needs the user's
        /// confirmation, and the first refusal cancels.
        /// </summary>
        public bool AllowCloseConnection(Func<DocumentViewModel, bool> filter = null)
        {
            foreach (var document in AllDocuments.Where(filter ?? (x => true)))
            {
                var message = document.GetCloseConnectionWarning();
                if (message != null && !Injecting.Dialog.Confirm("There is following problem when closing connection. Continue?\n" + message))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Layout restore leaves the documents it had no place for; the new unsaved, unchanged
        /// ones are dropped.
        /// </summary>
        public void RemoveDummyFiles()
        {
            // ToList is needed because ClosedDocument removes items from AllDocuments, which
            // cannot change while it is being enumerated.
            foreach (var document in AllDocuments.OfType<TextFileViewModel>().Where(x => x.FileName == null && !x.IsModified).ToList())
                ClosedDocument(document);
        }

        /// <summary>
        /// Tool names are tried first; a document is looked up only among the visible Documents. An
        /// unknown ID gives null.
        /// </summary>
        public object DeserializeContent(string contentId)
        {
            ToolViewModel tool;
            if (contentId == null)
                return null;
            if (ToolsByName.TryGetValue(contentId, out tool))
                return tool;
            return Documents.FirstOrDefault(x => x.ContentId == contentId);
        }

        /// <summary>
        /// The folder is created first so that both the layout and the documents file can be
        /// written into it.
        /// </summary>
        public void SaveGlobalWorkspace()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(GlobalWorkspaceFile));
            Messenger.Default.Send(new SaveWorkspaceLayout { LayoutFile = GlobalWorkspaceFile + ".layout" });
            SaveDocuments(GlobalWorkspaceFile + ".documents", AllDocuments);
        }

        /// <summary>
        /// Writes
        /// &lt;Documents&gt;&lt;Document&gt;&lt;ContentId/&gt;&lt;FileName/&gt;&lt;/Document&gt;&lt;/Documents&gt;.
        /// FileName is present only for text documents that have been saved to a file.
        /// </summary>
        public void SaveDocuments(string fileName, IEnumerable<DocumentViewModel> docs)
        {
            var doc = new XmlDocument();
            var root = doc.AppendChild(doc.CreateElement("Documents"));
            foreach (var document in docs)
            {
                var element = root.AppendChild(doc.CreateElement("Document"));
                element.AppendChild(doc.CreateElement("ContentId")).InnerText = document.ContentId;
                var file = document as TextFileViewModel;
                if (file?.FileName != null)
                    element.AppendChild(doc.CreateElement("FileName")).InnerText = file.FileName;
            }
            doc.Save(fileName);
        }

        /// <summary>
        /// A missing file yields an empty XmlDocument, so the query returns an empty list instead
        /// of failing. The resolver is cleared so that loading does not fetch external resources
        /// named in the file.
        /// </summary>
        static List<string> DocumentFiles(string fileName)
        {
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            if (File.Exists(fileName))
                doc.Load(fileName);
            return doc.SelectNodes("/Documents/Document/FileName").Cast<XmlElement>().Select(x => x.InnerText).ToList();
        }

        /// <summary>
        /// Listed files that no longer exist are skipped. Each remaining file goes through
        /// OpenFile, with its workspace switching and duplicate check.
        /// </summary>
        public void LoadDocuments(string fileName)
        {
            foreach (var file in DocumentFiles(fileName))
            {
                if (File.Exists(file))
                    OpenFile(file);
            }
        }
    }
}
