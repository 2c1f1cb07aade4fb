/*
 * Opens a test project and switches the connection to a new SQLite database holding a table, a
 * unique column, an index and a view. It then checks that the Views and IndexesOrKeys tools,
 * looked up by name in the main window, list those objects.
 */
using System.Linq;
using System.Threading.Tasks;
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.ListModels;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Project;
using Xunit;

namespace TeldaVan.Tests
{
    [Collection("Core")]
    public class ObjectListsTests
    {
        [Fact]
        public async Task ViewsAndIndexesToolsListTheObjectsOfTheLoadedStructure()
        {
            using (new TestProject())
            {
                var views = (ViewsViewModel)MainWindowModel.Instance.ToolsByName["Views"];
                var keys = (IndexesOrKeysViewModel)MainWindowModel.Instance.ToolsByName["IndexesOrKeys"];
                await DatabaseConnection.Switch(TestProject.AddSqlite("objects", "CREATE TABLE Items (Id INTEGER PRIMARY KEY, Code TEXT UNIQUE, Name TEXT);"
                    + "CREATE INDEX IX_Items_Name ON Items (Name, Id); CREATE VIEW ItemNames AS SELECT Name FROM Items;"));

                var view = Assert.Single(views.ViewCollection);
                Assert.Equal("ItemNames", view.DisplayName);
                Assert.Contains("SELECT Name FROM Items", view.Structure.CreateSql);
                // The view's object key turns back into an equal app object.
                Assert.Equal(view, AppObject.DeserializeFromObjectKey(view.GetCoveringObjectKey()));
                // The header carries the count of listed entries, which is three for this schema,
                // and the index lists its columns in declared order.
                Assert.Equal("Indexes and keys (3)", keys.HeaderText);
                var index = keys.ViewCollection.Single(i => i.DisplayName == "Items.IX_Items_Name");
                Assert.Equal(new[] { "Name, Id", "INDEX" }, new[] { index.Columns, index.Kind });
                Assert.Contains(keys.ViewCollection, i => i.Kind == "UNIQUE" && i.Columns == "Code");
            }
        }
    }
}
