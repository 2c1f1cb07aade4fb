/*
 * Code-behind of the ribbon and backstage. Each click handler builds a dialog model or reads
 * shared state from MainWindowModel.Instance, DatabaseProject.Instance and DatabaseConnection,
 * then acts on it. Actions that open a document go through Run, which hides the backstage first.
 * Connection handlers are async and await DatabaseConnection.Switch, so any document that needs
 * the new structure is created only after the switch. Table commands find their target through
 * ActiveTable, which looks inside master-detail and SQL documents.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.GridView;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Messages;
using TeldaVan.Core.ModelSync;
using TeldaVan.Core.Project;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.TableEditor;
using TeldaVan.Core.Utility;

namespace TeldaVan.MainWin
{
    /// <summary>
    /// Ribbon tabs and backstage of the main window; DataContext is MainWindowModel.Instance. The
    /// Document tab shows while a document is active.
    /// </summary>
    public partial class RibbonMenu : UserControl
    {
        public RibbonMenu()
        {
            InitializeComponent();
        }

        public Fluent.Backstage Backstage { get { return backstage; } }

        /// <summary>
        /// Selects the document tab only when a document is active; otherwise the current tab
        /// stays.
        /// </summary>
        public void SwitchToContextualTab()
        {
            if (MainWindowModel.Instance.ActiveDocument != null)
                tabs.SelectedItem = documentTab;
        }

        /// <summary>
        /// If no tab is selected or the selected one is not visible, selection falls back to the
        /// home tab.
        /// </summary>
        public void FixTab()
        {
            var tab = tabs.SelectedItem as TabItem;
            if (tab == null || tab.Visibility != Visibility.Visible)
                tabs.SelectedItem = homeTab;
        }

        private void file_Click(object sender, RoutedEventArgs e)
        {
            // Toggles through the model's BackstageVisible instead of the control, so the model
            // stays the single source of the backstage state.
            MainWindowModel.Instance.BackstageVisible = !backstage.IsOpen;
        }

        /// <summary>
        /// Closes the backstage and then runs the action; the document-creating commands below go
        /// through here.
        /// </summary>
        void Run(System.Action action)
        {
            MainWindowModel.Instance.BackstageVisible = false;
            action();
        }

        private void newSql_Click(object sender, RoutedEventArgs e) => Run(() => MainWindowModel.Instance.NewSqlWindow(null));

        private void newDiagram_Click(object sender, RoutedEventArgs e) => Run(() => MainWindowModel.Instance.NewDiagramWindow(null));

        private void newJob_Click(object sender, RoutedEventArgs e) => Run(() => MainWindowModel.Instance.NewJobWindow(null));

        private void newDbShell_Click(object sender, RoutedEventArgs e) => Run(() => MainWindowModel.Instance.NewDbShellWindow(null));

        private void newWidget_Click(object sender, RoutedEventArgs e) => Run(() => MainWindowModel.Instance.AddDocument(new Core.ObjectView.WidgetDesignerModel()));

        private void newDialog_Click(object sender, RoutedEventArgs e)
        {
            var model = new NewDialogModel();
            // Run is reached only when the dialog returns true, so a cancelled dialog leaves the
            // backstage open.
            if (Injecting.Dialog.NewDialog(model))
                Run(model.Create);
        }

        private void open_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog();
            // The extension is lower-cased before the check; a file without one gives an empty
            // string, and a file whose extension is not allowed is not opened.
            if (dlg.ShowDialog() == true && MainWindowModel.Instance.AllowedExtension((System.IO.Path.GetExtension(dlg.FileName) ?? "").ToLower()))
                Run(() => MainWindowModel.Instance.OpenFile(dlg.FileName));
        }

        private void saveWorkspace_Click(object sender, RoutedEventArgs e)
        {
            var model = new WorkspaceDialogModel();
            if (Injecting.Dialog.SaveWorkspace(model))
                model.Save();
        }

        private void layoutWizard_Click(object sender, RoutedEventArgs e) => Injecting.Dialog.LayoutWizard(new LayoutWizardModel());

        private void options_Click(object sender, RoutedEventArgs e)
        {
            var model = new OptionsModel();
            if (Injecting.Dialog.ShowOptionsDialog(model))
                model.Save();
        }

        private void about_Click(object sender, RoutedEventArgs e)
        {
            Injecting.Dialog.ShowAboutWindow(new AboutWindowViewModel());
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            var doc = MainWindowModel.Instance.ActiveDocument;
            if (doc != null)
                doc.SaveToFile();
        }

        private async void connect_Click(object sender, RoutedEventArgs e)
        {
            // A new StoredConnection is filled by the dialog; cancelling returns before anything
            // is added to the project.
            var stored = new StoredConnection();
            if (!Injecting.Dialog.ShowConnectionDialog(stored))
                return;
            // The file name is server and database joined by a space and trimmed, with each
            // invalid file-name character replaced by an underscore, plus ".con"; e.g. server
            // "srv\inst" and database "Sales" give "srv_inst Sales.con".
            var item = new DatabaseProjectItem(DatabaseProject.Instance)
            {
                Name = string.Join("_", (stored.Server + " " + stored.Database).Trim().Split(System.IO.Path.GetInvalidFileNameChars())) + ".con",
                ConnectionString = stored.ConnectionString,
            };
            // After the item is added, the Connections tool tree is rebuilt so it lists the new
            // item, and then the backstage closes.
            DatabaseProject.Instance.AddProjectItem(item);
            ((TreeViewModel)MainWindowModel.Instance.ToolsByName["Connections"]).InitRoot();
            MainWindowModel.Instance.BackstageVisible = false;
            // The switch is awaited last, so the connection is already in the project and the tree
            // when it becomes current.
            await DatabaseConnection.Switch(item);
        }

        private async void chooseDatabase_Click(object sender, RoutedEventArgs e)
        {
            var model = new ChooseDatabaseDialogModel();
            // Nothing happens if the dialog is cancelled or no database was chosen.
            if (Injecting.Dialog.ChooseDatabase(model) && model.Database != null)
                await DatabaseConnection.Switch(model.Database);
        }

        private void switchConnection_Click(object sender, RoutedEventArgs e)
        {
            // Without a current connection item the dialog is not shown; the active document is
            // passed as it is.
            if (DatabaseConnection.CurrentItem != null)
                Injecting.Dialog.SwitchConnection(new SwitchConnectionDialogModel(MainWindowModel.Instance.ActiveDocument, DatabaseConnection.CurrentItem));
        }

        private void newTable_Click(object sender, RoutedEventArgs e)
        {
            // The table editor is built on the loaded structure, so until it exists the user gets
            // an info message instead.
            if (DatabaseConnection.CurrentStructure == null)
                Injecting.Dialog.Info("Connect to a database and wait until its structure is loaded");
            else
                Run(() => MainWindowModel.Instance.AddDocument(new TableEditorViewModel(null, DatabaseConnection.Current)));
        }

        private async void modelSync_Click(object sender, RoutedEventArgs e)
        {
            // The current structure is captured before the switch; it becomes the sync source, and
            // the database chosen next becomes the target.
            var source = DatabaseConnection.CurrentStructure;
            var model = new ChooseDatabaseDialogModel();
            if (source == null || !Injecting.Dialog.ChooseDatabase(model) || model.Database == null)
                return;
            await DatabaseConnection.Switch(model.Database);
            // If the new connection has no loaded structure yet, no sync document opens, but the
            // switch is not undone.
            if (DatabaseConnection.CurrentStructure != null)
                Run(() => MainWindowModel.Instance.AddDocument(new ModelSyncViewModel(source, DatabaseConnection.CurrentStructure, DatabaseConnection.CurrentFactory)));
        }

        /// <summary>
        /// For a master-detail document this is whichever half is active; for a SQL document it is
        /// its Result; otherwise it is the active document when that is table data, else null.
        /// </summary>
        static TableDataViewModelBase ActiveTable
        {
            get
            {
                var detail = MainWindowModel.Instance.ActiveDocument as MasterDetailViewModel;
                if (detail != null)
                    return detail.IsDetailActive ? detail.Detail : detail.Master;
                return (MainWindowModel.Instance.ActiveDocument as Core.ListModels.SqlViewModel)?.Result ?? MainWindowModel.Instance.ActiveDocument as TableDataViewModelBase;
            }
        }

        private void searchData_Click(object sender, RoutedEventArgs e)
        {
            // Each table command does nothing when ActiveTable is null.
            if (ActiveTable != null)
                Injecting.Dialog.ShowSearchDataWindow(new SearchDataDialogModel(ActiveTable));
        }

        private void chooseColumns_Click(object sender, RoutedEventArgs e)
        {
            // Columns can only be chosen once the active table has a Display.
            if (ActiveTable?.Display != null)
                Injecting.Dialog.ShowChooseColumnsWindow(ActiveTable);
        }

        private void sqlFilter_Click(object sender, RoutedEventArgs e)
        {
            // The ribbon only names the table in the message; focusing the filter box is left to a
            // listener of the message.
            if (ActiveTable != null)
                Messenger.Default.Send(new FocusSqlFilterMessage { Model = ActiveTable });
        }

        private void quickSearch_Click(object sender, RoutedEventArgs e) => Messenger.Default.Send(new Core.Databases.FocusQuickSearchMessage());

        private void exit_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window that hosts the ribbon, not just the backstage.
            Window.GetWindow(this).Close();
        }
    }
}
