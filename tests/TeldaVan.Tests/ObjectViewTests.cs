/*
 * Exercises the table grid, the object browser and data widgets against the test environment's
 * Customers table, which holds Ann, Bob and Cyril, with Bob at Id 2. Each grid is opened and asked
 * for data before its rows are read. Edits go through a confirm-SQL dialog whose answer the test
 * sets. Widget tests add project items and files, and the reload test removes them again in
 * finally.
 */
using System.IO;
using System.Linq;
using DbShell.Driver.Common.Structure;
using GalaSoft.MvvmLight.Messaging;
using TeldaVan.Core.GridView;
using TeldaVan.Core.Messages;
using TeldaVan.Core.ObjectView;
using TeldaVan.Core.Project;
using Xunit;

namespace TeldaVan.Tests
{
    [Collection("Core")]
    public class ObjectViewTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the environment is set up before each one.
        /// </summary>
        public ObjectViewTests() => TestEnv.Init();

        /// <summary>
        /// A grid that is passed in, such as a row selector, is opened the same way. Open comes
        /// before WantData, and rows are read only after both calls.
        /// </summary>
        static TableViewModel OpenGrid(TableViewModel grid = null)
        {
            grid = grid ?? new TableViewModel(TestEnv.Table("Customers"), DatabaseConnection.Current);
            grid.Open();
            grid.WantData();
            return grid;
        }

        [Fact]
        public void Job09_GridShowsTheTableRowsAndSortsByAColumn()
        {
            var grid = OpenGrid();

            Assert.Equal(new[] { "Id", "Name" }, grid.Display.Columns.Select(c => c.Name).ToArray());
            Assert.Equal(3, grid.RowCount);
            Assert.Equal("Ann", grid[0].Cells[1].Value);

            // Passing true sorts by Name descending, which gives Cyril, Bob, Ann.
            grid.SetSort(grid.Display.Columns[1], true);

            Assert.Equal(new object[] { "Cyril", "Bob", "Ann" }, Enumerable.Range(0, 3).Select(i => grid[i].Cells[1].Value).ToArray());
        }

        [Fact]
        public void Job10_ColumnFilterAndSqlFilterLimitTheRows()
        {
            var grid = OpenGrid();

            // ">1" on Id keeps two of the three rows.
            grid.GetFilter(grid.Display.Columns[0]).SetFilterCommand.Execute(">1");
            Assert.Equal(2, grid.RowCount);

            // The SQL filter applies on top of the column filter, dropping Bob and leaving only
            // Cyril.
            grid.SqlFilter = "\"Name\" <> 'Bob'";
            Assert.Equal(1, grid.RowCount);
            Assert.Equal("Cyril", grid[0].Cells[1].Value);
        }

        [Fact]
        public void Job12_EditedCellsAreWrittenOnlyAfterTheSqlIsConfirmed()
        {
            var grid = OpenGrid();
            grid[1].Cells[1].Value = "Bobby";
            Assert.True(grid.IsModified);

            TestEnv.Dialog.ConfirmSqlAnswer = false;
            // Declining the SQL makes SaveToFile return false and leaves the database row as it
            // was.
            Assert.False(grid.SaveToFile());
            Assert.Equal("Bob", TestEnv.Exec("SELECT Name FROM Customers WHERE Id = 2"));

            TestEnv.Dialog.ConfirmSqlAnswer = true;
            Assert.True(grid.SaveToFile());
            // The write is a parameterised UPDATE that carries the new value as @p0.
            Assert.StartsWith("UPDATE \"Customers\" SET \"Name\" = @p0 WHERE", TestEnv.Dialog.LastSql);
            Assert.Equal("Bobby", TestEnv.Exec("SELECT Name FROM Customers WHERE Id = 2"));
            Assert.False(grid.IsModified);
            // Puts Bob back, because the other tests read the same table.
            TestEnv.Exec("UPDATE Customers SET Name = 'Bob' WHERE Id = 2");
        }

        [Fact]
        public void Job12_ReadOnlyGridRefusesEditsAndUnchangedValuesAreNoEdit()
        {
            // A row selector grid ignores the edit, so the cell still reads Ann.
            var picker = OpenGrid(new TableRowSelectorViewModel(TestEnv.Table("Customers"), DatabaseConnection.Current));
            picker[0].Cells[1].Value = "X";
            Assert.Equal("Ann", picker[0].Cells[1].Value);

            var grid = OpenGrid();
            grid[0].Cells[1].Value = "X";
            // Setting the value back to its original leaves no recorded change for the row.
            grid[0].Cells[1].Value = "Ann";
            Assert.Empty(grid[0].Changes);
        }

        [Fact]
        public void Job35_BrowserLayoutIsSavedAndRestoredWithItsDataFile()
        {
            var file = Path.Combine(TestEnv.Folder, "customer.dabr");
            var definition = new ObjectBrowserDefinition { LayoutData = "<Layout />", ContentWidget = "(Rows)" };
            definition.Target.TableName = new NameWithSchema(null, "Customers");
            definition.Save(file);

            var loaded = new ObjectBrowserDefinition();
            loaded.Load(file);

            Assert.Equal("<Layout />", loaded.LayoutData);
            Assert.Equal("(Rows)", loaded.ContentWidget);
            // The content id is built from the table name, and with no schema it reads
            // table:Customers.
            Assert.Equal("table:Customers", loaded.Target.ContentId);
        }

        [Fact]
        public void Job35_BrowserKeepsItsPanesWhenItsViewIsMadeAgain()
        {
            var browser = new ObjectBrowserModel(new ObjectViewTarget { TableName = new NameWithSchema(null, "Customers") }, new[] { "1" });
            browser.DispatchLoadLayout();
            var panes = browser.Tools.ToList();
            Assert.Contains("(Rows)", panes.Select(x => x.Name));

            // Loading the layout a second time keeps the same pane objects in both Tools and
            // Panes.
            browser.DispatchLoadLayout();
            Assert.Equal(panes, browser.Tools);
            Assert.Equal(panes, browser.Panes);
            browser.Close();
        }

        [Fact]
        public void Job36_SavedWidgetIsReloadedByOpenBrowsersWhileAModelWithoutTargetIsRegistered()
        {
            var widget = new DataWidgetProjectItem(DatabaseProject.Instance) { Name = "saved36.dawi" };
            widget.Definition.Target = new ObjectViewTarget { TableName = new NameWithSchema(null, "Customers") };
            widget.Content = "SELECT * FROM Orders";
            // A browser model with no target stays registered while the widget is reloaded, and it
            // is closed in finally.
            var extensionReader = new ObjectBrowserModel(null, null);
            ObjectBrowserModel browser = null;
            try
            {
                DatabaseProject.Instance.AddProjectItem(widget);
                DatabaseProject.Instance.UpdateProject();
                browser = new ObjectBrowserModel(new ObjectViewTarget { TableName = new NameWithSchema(null, "Customers") }, new[] { "1" });
                browser.DispatchLoadLayout();
                var holder = browser.Panes.Single(x => x.Name == "saved36.dawi");
                var pane = holder.Pane;

                // WidgetDesignerModel.SaveToFile sends this once the files are written (its base shows a WPF save dialog, which Mono can't load).
                TestEnv.OnUi(() => Messenger.Default.Send(new WidgetDefinitionChanged { ItemNameLower = "saved36.dawi" }));

                // After the change message, the holder of the saved widget has been given a new
                // pane object.
                Assert.NotSame(pane, holder.Pane);
            }
            finally
            {
                browser?.Close();
                extensionReader.Close();
                // Both files of the widget, its own path and the .sql file next to it, are
                // deleted, and the project is refreshed so later tests don't see it.
                File.Delete(widget.FullPath);
                File.Delete(widget.FullPath + ".sql");
                DatabaseProject.Instance.UpdateProject();
            }
        }

        [Fact]
        public void Job36_TablesOfferBuiltInWidgetsAndSavedWidgetsWithTheirSql()
        {
            var widget = new DataWidgetProjectItem(DatabaseProject.Instance) { Name = "orders.dawi" };
            widget.Definition.Target = new ObjectViewTarget { TableName = new NameWithSchema(null, "Customers") };
            widget.Content = "SELECT * FROM Orders WHERE CustomerId = @value";
            DatabaseProject.Instance.AddProjectItem(widget);
            DatabaseProject.Instance.UpdateProject();

            var widgets = DataWidgetProjectItem.GetWidgetsFor(new ObjectViewTarget { TableName = new NameWithSchema(null, "Customers") }, WidgetUsage.ToolPane);

            // Built-in panes come first, then the saved widget under its name without the .dawi
            // extension. Its SQL is kept in a .dawi.sql file beside it, and a database-level
            // target gets no widgets.
            Assert.Equal(new[] { "(Columns)", "(Rows)", "orders" }, widgets.Select(w => w.DisplayName).ToArray());
            Assert.Equal("SELECT * FROM Orders WHERE CustomerId = @value", widgets[2].Content);
            Assert.True(File.Exists(Path.Combine(TestEnv.Folder, "orders.dawi.sql")));
            Assert.Empty(DataWidgetProjectItem.GetWidgetsFor(ObjectViewTarget.FromDatabase(), WidgetUsage.ToolPane));
        }
    }
}
