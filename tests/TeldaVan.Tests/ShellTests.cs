/*
 * Builds one shared test environment and drives the program's main window model against it. The
 * environment is a temporary folder holding an SQLite database and a project with one connection
 * to that database made current. A FakeDialog is registered as the dialog service, and a
 * background thread acts as the UI thread. Every test class here calls TestEnv.Init, so the static
 * setup runs once before the first test. Tests steer dialogs by setting FakeDialog's answer fields
 * before acting, and most of them close the documents they add or restore the settings they
 * change, because the project and the main window model persist between tests.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DbShell.Common;
using DbShell.Core.Runtime;
using DbShell.Driver.Common.Structure;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Data.Sqlite;
using TeldaVan.Core.Diagrams;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.Filtering;
using TeldaVan.Core.GridView;
using TeldaVan.Core.Interfaces;
using TeldaVan.Core.ListModels;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Messages;
using TeldaVan.Core.Project;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.Settings;
using TeldaVan.Core.Utility;
using Unity;
using Xunit;

namespace TeldaVan.Tests
{
    /// <summary>
    /// xUnit runs test classes that share a collection one after another rather than in parallel,
    /// and all of them share TestEnv's static project, connection and window model.
    /// </summary>
    [CollectionDefinition("Core")]
    public class CoreCollection
    {
    }

    // A project with one SQLite connection (Customers 1..3, Orders referencing Customers) made current.
    static class TestEnv
    {
        /// <summary>
        /// A new GUID-named subfolder of the temp directory each time the type is initialised; it
        /// holds the project file, the database and the redirected config folder.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "TeldaVanTests", Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The single FakeDialog instance handed to the container, so tests and program code see
        /// the same answer fields.
        /// </summary>
        public static readonly FakeDialog Dialog = new FakeDialog();
        public static string ProjectFile => Path.Combine(Folder, "Test.dbm");
        public static string DbFile => Path.Combine(Folder, "test.db");

        /// <summary>
        /// Static field initialisers, including UiWork declared below, run before this body. Order
        /// matters here: the folder must exist before Exec creates test.db and before the project
        /// opens, and the connection must be current before the main window model is built.
        /// </summary>
        static TestEnv()
        {
            Directory.CreateDirectory(Folder);
            // Redirects settings storage into the test folder; Job38 expects GeneralSettings.xml
            // under config/TeldaVan there.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
            Injecting.Container.RegisterInstance<IDialogService>(Dialog);
            // Microsoft.Data.Sqlite runs every statement in the command text, so one call creates
            // both tables and inserts Customers 1..3 plus two orders, for customers 1 and 3.
            Exec("CREATE TABLE Customers (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL);"
                + "CREATE TABLE Orders (Id INTEGER PRIMARY KEY, CustomerId INTEGER REFERENCES Customers(Id), Total REAL);"
                + "INSERT INTO Customers VALUES (1, 'Ann'), (2, 'Bob'), (3, 'Cyril');"
                + "INSERT INTO Orders VALUES (1, 1, 10.5), (2, 3, 7);");
            DatabaseProject.Open(ProjectFile);
            DatabaseProject.Instance.AddProjectItem(new DatabaseProjectItem(DatabaseProject.Instance) { Name = "test.con", ConnectionString = "Data Source=" + DbFile });
            // The switch runs on a thread-pool thread and the constructor blocks until it
            // completes.
            Task.Run(() => DatabaseConnection.Switch(DatabaseProject.Instance.GetItems<DatabaseProjectItem>().Single())).Wait();
            var queue = UiWork; // the thread must not wait for this type's initialisation
            // Runs each queued action in order on this one thread; the loop never ends because
            // nothing calls CompleteAdding, so IsBackground lets the test process exit anyway.
            new Thread(() => { foreach (var work in queue.GetConsumingEnumerable()) work(); }) { IsBackground = true }.Start();
            // Reading Instance on the UI thread makes the model be created there; GetType only
            // forces that read, and OnUi waits for it.
            OnUi(() => MainWindowModel.Instance.GetType());
        }

        // The program's UI thread: it makes the main window model, and scripts run there (CoreLoader, menus).
        static readonly BlockingCollection<Action> UiWork = new BlockingCollection<Action>();

        /// <summary>
        /// Wraps the action in an unstarted Task, queues its RunSynchronously on the UI thread and
        /// blocks until it has run. GetResult rethrows the action's own exception, so a failed
        /// assertion inside surfaces in the calling test. It must not be called from within a UI
        /// work item, since that item would wait for one queued behind it.
        /// </summary>
        public static void OnUi(Action action)
        {
            var task = new Task(action);
            UiWork.Add(task.RunSynchronously);
            task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Empty on purpose: the first call to any static member triggers the static constructor,
        /// so calling this from a test constructor guarantees setup first.
        /// </summary>
        public static void Init()
        {
        }

        /// <summary>
        /// Uses a separate connection each time and returns the first column of the first row, or
        /// null for statements with no result set.
        /// </summary>
        public static object Exec(string sql)
        {
            using (var conn = new SqliteConnection("Data Source=" + DbFile))
            using (var cmd = conn.CreateCommand())
            {
                conn.Open();
                cmd.CommandText = sql;
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Looks the table up with no schema in the structure of whichever connection is current,
        /// which Job01 replaces with a freshly opened one.
        /// </summary>
        public static TableInfo Table(string name) => DatabaseConnection.CurrentStructure.FindTable(new NameWithSchema(null, name));

        /// <summary>
        /// Loads the runnable into a ShellRunner based on the project folder, prepares its context
        /// for TeldaVan's script elements, runs it to completion on the calling thread and disposes
        /// the runner.
        /// </summary>
        public static void RunScript(IRunnable runnable)
        {
            using (var runner = new ShellRunner())
            {
                runner.LoadObject(runnable, DatabaseProject.Instance.ProjectFolder);
                TeldaVanScripting.InitializeContext(runner.Context);
                runner.Run();
            }
        }
    }

    /// <summary>
    /// Answers every dialog without showing anything: messages go into LastError, LastInfo and
    /// LastSql; confirmations and name prompts return the preset fields; most other dialogs decline
    /// or do nothing. The exceptions are the replacement macro dialog, which sets Value to "2" and
    /// accepts, the merge window, which accepts, and the filter box, which returns its default.
    /// </summary>
    public class FakeDialog : IDialogService
    {
        public string LastError, LastInfo, LastSql;
        /// <summary>
        /// Only ConfirmSqlAnswer has an initialiser; ConfirmAnswer starts false and
        /// ConfirmWithCancelAnswer starts null.
        /// </summary>
        public bool ConfirmAnswer, ConfirmSqlAnswer = true;
        public bool? ConfirmWithCancelAnswer;
        public NameWithSchema NewName;

        public void ShowError(Exception err) => LastError = err.Message;
        public void Info(string message) => LastInfo = message;
        public void Error(string message) => LastError = message;
        public bool Confirm(string message) => ConfirmAnswer;
        public bool? ConfirmWithCancel(string message) => ConfirmWithCancelAnswer;
        /// <summary>
        /// Records the SQL before answering, so tests can inspect it even when they decline.
        /// </summary>
        public bool ConfirmSql(string sql, DatabaseConnection connection) { LastSql = sql; return ConfirmSqlAnswer; }
        public void InfoFindReplace(string message) => LastInfo = message;
        public string EditFilterBox(string defValue = null) => defValue;
        public bool CustomAutoFilterDialog(CustomAutoFilterModelBase model) => false;
        public bool ShowTimeIntervalDialog(TimeIntervalEditorModel model) => false;
        public bool ShowReplacementMacroDialog(ShowReplaceMacroDialogModel model) { model.Value = "2"; return true; }
        public bool ShowMergeModelWindow(MergeModelDialogModel model) => true;
        public NameWithSchema NameWithSchemaWindow(string msg, NameWithSchema defname) => NewName;
        public void ShowProcessWindow(ProcessViewModel process) { }
        public void ShowChooseDiagramWindows(DiagramViewModel model) { }
        public bool ShowLicensingDialog(LicenseWindowModel model) => false;
        public bool NewDialog(NewDialogModel model) => false;
        public bool ShowOptionsDialog(OptionsModel model) => false;
        public void ShowAboutWindow(AboutWindowViewModel model) { }
        public bool ShowConnectionDialog(StoredConnection model) => false;
        public bool ChooseDatabase(ChooseDatabaseDialogModel model) => false;
        public bool EditMultiDatabase(MultiDatabaseDialogModel model) => false;
        public bool SwitchConnection(SwitchConnectionDialogModel model) => false;
        public void ShowChooseColumnsWindow(TableDataViewModelBase table) { }
        public void ShowSearchDataWindow(SearchDataDialogModel searchDataModel) { }
        public bool ShowChooseReferenceWindow(TeldaVan.Core.Relations.ChooseReferenceViewModel model) => false;
        public bool ShowLineNumberDialog(LineNumberDialogModel model) => false;
        public bool ShowInMap(TeldaVan.Core.Maps.ShowInMapDialogModel model) => false;
        public bool ShowMapProviderDialog(TeldaVan.Core.Maps.MapProviderDialogModel model) => false;
        public bool FavoriteDialog(FavoriteDialogViewModel model) => false;
        public bool SaveWorkspace(WorkspaceDialogModel model) => false;
        public void LayoutWizard(LayoutWizardModel model) { }
    }

    [Collection("Core")]
    public class ShellTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test; only the first
        /// call does any work.
        /// </summary>
        public ShellTests() => TestEnv.Init();

        [Fact]
        public void Job01_StartupOpensTheProjectAndConnectsTheNamedConnection()
        {
            var model = MainWindowModel.Instance;
            var opened = DatabaseProject.Instance;
            DatabaseProjectItem connected = null;
            var token = new object();
            // The token lets Unregister remove only this test's handler.
            Messenger.Default.Register<ConnectionStateChanged>(token, m => connected = m.ProjectItem);
            model.OpenProjectOnStartup = TestEnv.ProjectFile;
            // "test" selects the item named "test.con".
            model.OpenConnectionOnStartup = "test";
            model.BackstageVisible = true;

            model.OnWindowStartup();
            Messenger.Default.Unregister(token);

            // TestEnv had opened the project and the connection already: start-up must open them anew.
            Assert.NotSame(opened, DatabaseProject.Instance);
            Assert.Equal(TestEnv.Folder, DatabaseProject.Instance.ProjectFolder);
            Assert.Same(DatabaseProject.Instance, connected.Project);
            Assert.Equal("test.con", connected.Name);
            Assert.False(model.BackstageVisible);
        }

        [Fact]
        public void Job38_OptionsSaveSettingsAndAnnounceTheChange()
        {
            bool announced = false;
            var token = new object();
            // The handler is registered against a private token so Unregister removes it alone.
            Messenger.Default.Register<SettingsChanged>(token, m => announced = true);
            var options = new OptionsModel { FontSize = 17 };
            options.Completion.OpenWhenTyping = true;

            options.Save();
            Messenger.Default.Unregister(token);

            Assert.True(announced);
            // A new OptionsModel reads back the saved 17, which shows Save persisted it.
            Assert.Equal(17, new OptionsModel().FontSize);
            Assert.True(CompletionSettings.Default.OpenWhenTyping);
            Assert.True(File.Exists(Path.Combine(TestEnv.Folder, "config", "TeldaVan", "GeneralSettings.xml")));
            // Saves 12 and false afterwards so later tests do not see 17 or completion opening on
            // typing.
            var defaults = new OptionsModel { FontSize = 12 };
            defaults.Completion.OpenWhenTyping = false;
            defaults.Save();
        }

        /// <summary>
        /// The dialog answer null makes AllowCloseDocuments refuse; false lets it allow the close.
        /// </summary>
        [Theory]
        [InlineData(null, false)]
        [InlineData(false, true)]
        public void Job41_ModifiedDocumentClosesOnlyAfterConfirmation(bool? answer, bool allowed)
        {
            var model = MainWindowModel.Instance;
            var doc = new SqlViewModel();
            model.AllDocuments.Add(doc);
            doc.Document.Text = "select 2";
            TestEnv.Dialog.ConfirmWithCancelAnswer = answer;

            Assert.Equal(allowed, model.AllowCloseDocuments());
            // The dock panel calls this after every answer; the next close or the exit asks again.
            doc.AllowDiscardChanges();
            // Discarding leaves the text and the modified flag in place; ClosedDocument then
            // removes the document from the window.
            Assert.True(doc.IsModified);
            model.ClosedDocument(doc);
        }

        [Fact]
        public void Job41_UnsavedTableEditsNeedConfirmationToCloseTheConnection()
        {
            var model = MainWindowModel.Instance;
            var grid = new TableViewModel(TestEnv.Table("Customers"), DatabaseConnection.Current);
            // Open and WantData load the rows; without them grid[0] would have nothing to edit.
            grid.Open();
            grid.WantData();
            model.AllDocuments.Add(grid);
            // Changes Name in the first row (cell 1, after Id), leaving an unsaved edit.
            grid[0].Cells[1].Value = "Changed";
            TestEnv.Dialog.ConfirmAnswer = false;

            Assert.False(model.AllowCloseConnection());
            // The predicate limits which documents are checked, and leaving out the grid leaves
            // none with unsaved edits.
            Assert.True(model.AllowCloseConnection(d => d != grid));
            model.ClosedDocument(grid);
        }

        [Fact]
        public void Job44_ScriptOpensSqlAndJobWindows()
        {
            var model = MainWindowModel.Instance;
            // The script's @(1 + 1) is evaluated when it runs, so the window opens with "Id = 2".
            var script = (IRunnable)ShellLoader.LoadString(@"<Module xmlns='clr-namespace:TeldaVan.Core.DbShellApi;assembly=TeldaVan.Core'>
  <OpenSqlWindow>SELECT * FROM Orders WHERE Id = @(1 + 1)</OpenSqlWindow>
  <OpenJobWindow />
</Module>");

            // Scripts run on the UI thread, so this goes through OnUi.
            TestEnv.OnUi(() => TestEnv.RunScript(script));

            // The newest SqlViewModel is the script's window; the job window opened after it is
            // the active one.
            var sql = model.AllDocuments.OfType<SqlViewModel>().Last();
            Assert.Equal("SELECT * FROM Orders WHERE Id = 2", sql.Document.Text);
            Assert.IsType<TeldaVan.Core.Jobs.JobViewModel>(model.ActiveDocument);
            model.ClosedDocument(sql);
            model.ClosedDocument(model.ActiveDocument);
        }

        [Fact]
        public void Job04_ProjectFilesOpenFromTheFilesToolAndByDropOnce()
        {
            var model = MainWindowModel.Instance;
            var file = Path.Combine(TestEnv.Folder, "drop.sql");
            File.WriteAllText(file, "SELECT 4");
            try
            {
                // Activating the window re-reads the project's files; double-click in the Files tool runs DefaultAction.
                model.DispatchAppActivate();
                // The Files tool shows the file by its name without extension.
                model.FilesViewModel.ViewCollection.Single(x => x.DisplayName == "drop").DefaultAction();
                var doc = Assert.IsType<SqlViewModel>(model.ActiveDocument);
                Assert.Equal("SELECT 4", doc.Document.Text);
                Assert.False(doc.IsModified);

                // The window accepts a drop by the lower-cased extension and opens each file; an open file is activated again.
                Assert.True(model.AllowedExtension(".sql"));
                Assert.False(model.AllowedExtension(".txt"));
                // Clearing the active document shows that OpenFile re-activates the existing
                // window instead of adding a second one.
                model.ActiveDocument = null;
                model.OpenFile(file);
                Assert.Same(doc, model.ActiveDocument);
                Assert.Single(model.AllDocuments.OfType<SqlViewModel>(), x => x.FileName == file);
            }
            finally
            {
                // ToList copies the matches first, because ClosedDocument changes AllDocuments
                // during the loop.
                foreach (var doc in model.AllDocuments.OfType<SqlViewModel>().Where(x => x.FileName == file).ToList())
                    model.ClosedDocument(doc);
                File.Delete(file);
                // Re-reads the project files so drop.sql leaves the Files tool for later tests.
                model.DispatchAppActivate();
            }
        }

        [Fact]
        public void Job30_ScriptWindowRunsItsScriptAsAProcessOnTheCurrentConnection()
        {
            var file = Path.Combine(TestEnv.Folder, "customers30.csv");
            var script = new DbshViewModel();
            // The CSV target uses a relative name, yet the file appears in TestEnv.Folder, the
            // project folder.
            script.Document.Text = "<CopyTable xmlns='urn:dbshell-script'><CopyTable.Source><Table Name='Customers' /></CopyTable.Source>"
                + "<CopyTable.Target><CsvFile Name='customers30.csv' /></CopyTable.Target></CopyTable>";
            try
            {
                // The ribbon's "Run script" runs the active document's RunCommand on the UI thread.
                TestEnv.OnUi(() => script.RunCommand.Execute(null));

                // The run adds a process to the Processes tool, named after the script window's
                // header.
                var process = ((ProcessesViewModel)MainWindowModel.Instance.ToolsByName["Processes"]).Processes.Last();
                Assert.Equal(script.HeaderText, process.Name);
                // Waits until the process leaves "Executing" before checking its end state and
                // output.
                TestProject.WaitFor(() => process.StatusText != "Executing");
                Assert.Equal("Finished", process.StatusText);
                // A header row plus the three customers in Id order.
                Assert.Equal(new[] { "Id,Name", "1,Ann", "2,Bob", "3,Cyril" }, File.ReadAllLines(file));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
