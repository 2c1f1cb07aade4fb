/*
 * Test scaffolding and tests for choosing, browsing and switching database connections.
 * DialogRecorder stands in for IDialogService through a remoting proxy registered in the Unity
 * container. It logs each call's method name and answers from a per-name table, or with the return
 * type's default. TestProject opens a new project file in its own temp folder and installs a fresh
 * recorder. Dispose puts back TestEnv's dialog and project and reconnects to that project's
 * database item. AddSqlite and Connect add items to whichever project is open, so inside a
 * TestProject they never touch the shared project.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;
using DbShell.Driver.Sqlite;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.Diagrams;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.GridView;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Interfaces;
using TeldaVan.Core.ListModels;
using TeldaVan.Core.Project;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.TableEditor;
using TeldaVan.Core.TreeModel;
using TeldaVan.Core.Utility;
using Unity;
using Xunit;

namespace TeldaVan.Tests
{
    // Answers the dialogs the program would show; unanswered calls return the default value.
    public class DialogRecorder : RealProxy
    {
        /// <summary>
        /// Method names in call order, answered calls included; tests count entries to check how
        /// often a dialog was asked.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        /// <summary>
        /// Keyed by method name only, so every overload of one method shares an answer. The
        /// function gets the call's arguments and returns the value handed back to the caller.
        /// </summary>
        public readonly Dictionary<string, Func<object[], object>> Answers = new Dictionary<string, Func<object[], object>>();

        /// <summary>
        /// Registering the proxy replaces the IDialogService the container held, so code that
        /// resolves the service after this point reaches the recorder.
        /// </summary>
        public DialogRecorder() : base(typeof(IDialogService))
        {
            Injecting.Container.RegisterInstance((IDialogService)GetTransparentProxy());
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            Calls.Add(call.MethodName);
            // The return type picks the fallback: a bool method gets false and an int gets 0. Void
            // and reference types get null, and so does a nullable type, because
            // Activator.CreateInstance of an empty Nullable boxes to null.
            var type = ((MethodInfo)call.MethodBase).ReturnType;
            var result = Answers.TryGetValue(call.MethodName, out var answer) ? answer(call.Args)
                : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }

    // A fresh project in a temp folder with a recording dialog; disposing gives the shared
    // test project (ShellTests' TestEnv) and its dialog back.
    public sealed class TestProject : IDisposable
    {
        /// <summary>
        /// Tests put entries in Answers before the code under test shows a dialog.
        /// </summary>
        public readonly DialogRecorder Dialog;

        public TestProject()
        {
            // Init runs before the project and dialog are replaced, so the shared environment
            // exists for Dispose to restore.
            TestEnv.Init();
            // A GUID-named folder under the temp path gives each test its own project folder, so
            // SQLite files never collide between tests or runs.
            DatabaseProject.Open(Path.Combine(Path.GetTempPath(), "teldavan-tests", Guid.NewGuid().ToString("N"), "test.dbm"));
            Dialog = new DialogRecorder();
        }

        public void Dispose()
        {
            // The shared dialog goes back first, then the shared project is reopened. Single()
            // requires that project to hold exactly one database item.
            Injecting.Container.RegisterInstance<IDialogService>(TestEnv.Dialog);
            DatabaseProject.Open(TestEnv.ProjectFile);
            // Wait blocks until the switch is done, so the next test starts on the shared
            // connection.
            DatabaseConnection.Switch(DatabaseProject.Instance.GetItems<DatabaseProjectItem>().Single()).Wait();
        }

        /// <summary>
        /// The default script makes two customers and three orders: 10 (Bob, Id 2, total 5.5), 11
        /// (Ann, Id 1, total 7) and 12 (Bob, total 9). The file goes into the open project's folder
        /// as name.db and is registered as name.con.
        /// </summary>
        public static DatabaseProjectItem AddSqlite(string name, string sql = "CREATE TABLE Customers (Id INTEGER PRIMARY KEY, Name TEXT);" +
            "CREATE TABLE Orders (Id INTEGER PRIMARY KEY, CustomerId INTEGER REFERENCES Customers(Id), Total REAL);" +
            "INSERT INTO Customers VALUES (1, 'Ann'), (2, 'Bob'); INSERT INTO Orders VALUES (10, 2, 5.5), (11, 1, 7), (12, 2, 9);")
        {
            var file = Path.Combine(DatabaseProject.Instance.ProjectFolder, name + ".db");
            // The using block closes the connection before the item is added. The script creates
            // tables, so each name can be used once per project.
            using (var conn = SqliteDatabaseFactory.Instance.CreateConnection("Data Source=" + file))
            {
                conn.Open();
                var cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
            var item = new DatabaseProjectItem(DatabaseProject.Instance) { Name = name + ".con", ConnectionString = "Data Source=" + file };
            DatabaseProject.Instance.AddProjectItem(item);
            return item;
        }

        public static async Task<DatabaseProjectItem> Connect(string name = "shop")
        {
            var item = AddSqlite(name);
            await DatabaseConnection.Switch(item);
            return item;
        }

        /// <summary>
        /// Polls up to 200 times with 25 ms pauses, about five seconds. It then asserts once more,
        /// so a condition that never turns true fails the test.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                System.Threading.Thread.Sleep(25);
            Assert.True(condition());
        }
    }

    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these tests and DataGridTests
    /// never change the shared project, container and connection at the same time.
    /// </summary>
    [Collection("Core")]
    public class ConnectionTests
    {
        [Fact]
        public void ChoosingDatabasesListsProjectConnectionsFiltersAndCollectsTheChecked()
        {
            using (new TestProject())
            {
                TestProject.AddSqlite("alpha");
                var beta = TestProject.AddSqlite("beta");
                var model = new MultiDatabaseDialogModel();

                var servers = model.Root.Children;
                // Each SQLite file is listed as its own server node, alpha first and beta second.
                Assert.Equal(2, servers.Count);
                var betaNode = (DatabaseTreeNode)servers[1].Children.Single();
                betaNode.IsChecked = true;
                // Even after beta is picked, the asserts show that the dialog leaves the current
                // connection unchanged.
                betaNode.NotifySelected();
                Assert.Equal(new[] { beta }, model.SelectedDatabases);
                Assert.NotEqual(beta.FullConnectionString, DatabaseConnection.Current.FullConnectionString);

                // Searching for beta's file name hides the alpha server and keeps beta and the
                // root visible.
                model.SearchCommand.Execute("beta.db");
                Assert.Equal(new[] { false, true }, servers.Select(x => x.IsVisible).ToArray());
                Assert.True(model.Root.IsVisible);
            }
        }

        [Fact]
        public async Task ConnectionsToolShowsTheTablesOfTheCurrentDatabaseAndFilters()
        {
            using (new TestProject())
            {
                await TestProject.Connect();
                // The tool builds nothing until InitRoot, so Root starts null.
                var tool = new TreeViewModel();
                Assert.Null(tool.Root);

                tool.InitRoot();
                // Root holds one server with one database whose children are the tables. Only the
                // part after the last dot of each text is compared, so any qualifier in front is
                // ignored.
                var tables = tool.Root.Children.Single().Children.Single().Children;
                Assert.Equal(new[] { "Customers", "Orders" }, tables.Select(t => t.Text.Split('.').Last()).ToArray());

                // The lower-case 'ord' matches Orders and hides Customers.
                tool.SearchCommand.Execute("ord");
                Assert.Equal(new[] { false, true }, tables.Select(t => t.IsVisible).ToArray());
                tool.ClearRoot();
                Assert.Null(tool.Root);
            }
        }

        [Fact]
        public async Task Job7_SwitchConnectionDialogOffersOnlyMultiConnectionDocuments()
        {
            using (new TestProject())
            {
                var shop = await TestProject.Connect();
                var other = TestProject.AddSqlite("other");
                // These documents go into the shared main window's list; the finally block below
                // takes them out again even when an assert fails.
                var documents = MainWindowModel.Instance.AllDocuments;
                var sql = new SqlViewModel();
                var diagram = new DiagramViewModel();
                var table = new TableViewModel(DatabaseConnection.CurrentStructure.Tables[0], DatabaseConnection.Current);
                var editor = new TableEditorViewModel(DatabaseConnection.CurrentStructure.Tables[1], DatabaseConnection.Current);
                var added = new DocumentViewModel[] { sql, table, diagram, editor };
                foreach (var document in added)
                    documents.Add(document);
                try
                {
                    // For moving the SQL document to 'other', only the diagram is offered among
                    // the other documents: the table view and the table editor are left out.
                    var model = new SwitchConnectionDialogModel(sql, other);
                    Assert.Same(sql, model.Document);
                    Assert.Same(other, model.Database.Connection);
                    Assert.Equal(new DocumentViewModel[] { diagram }, model.OtherDocuments.Select(x => x.Document));
                    // ConnectionText names the diagram's current connection, shop, not the target.
                    Assert.Equal(shop.UserFriendlyName, model.OtherDocuments[0].ConnectionText);
                    // A table view is not taken as the document to switch, so Document stays null.
                    Assert.Null(new SwitchConnectionDialogModel(table, other).Document);
                }
                finally
                {
                    foreach (var document in added)
                        documents.Remove(document);
                }
            }
        }
    }
}
