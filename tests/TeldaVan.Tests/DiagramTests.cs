/*
 * Tests of the database diagram and the query designer, run against the shared test database that
 * TestEnv.Init prepares. The diagram tests write a diagram's editor text and load it into a second
 * model. They also add and remove tables and watch References, AvailableTableNames and the graph
 * follow. One test checks that a diagram listed among the main window's documents picks up columns
 * and foreign keys saved through the table editor. It also checks that a table created by plain
 * SQL appears once analysis runs again. The last test checks the SQL the query designer builds
 * from foreign keys.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DbShell.Driver.Common.Structure;
using TeldaVan.Core.Diagrams;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Project;
using TeldaVan.Core.QueryDesign;
using TeldaVan.Core.TableEditor;
using Xunit;

namespace TeldaVan.Tests
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another, which these tests need because
    /// they share the static current connection and the main window model.
    /// </summary>
    [Collection("Core")]
    public class DiagramTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so TestEnv.Init runs before every test.
        /// </summary>
        public DiagramTests() => TestEnv.Init();

        /// <summary>
        /// The name has no schema; the asserts compare it by equality with the entries of
        /// AvailableTableNames.
        /// </summary>
        static NameWithSchema Name(string table) => new NameWithSchema(null, table);

        [Fact]
        public void Job23_DiagramTablesSaveAndReloadWithPositionsAndReferences()
        {
            var diagram = new DiagramViewModel();
            // Only Orders gets an explicit point, so the reload below can check that 40 and 70
            // come back as Left and Top.
            diagram.AddTables(new[] { Name("Orders") }, new Point(40, 70));
            diagram.AddTables(new[] { Name("Customers") });
            diagram.SelectedLayoutAlgorithm = "Tree";
            // The one reference comes from Orders.CustomerId to Customers.Id in the test database,
            // the same link the query design test joins on.
            Assert.Single(diagram.References);
            Assert.True(diagram.IsModified);

            var loaded = new DiagramViewModel();
            // The editor text is the saved form of a diagram, so loading it into a fresh model is
            // a full save-and-reload round trip.
            loaded.SetEditorText(diagram.GetEditorText());

            Assert.Equal(new[] { "Orders", "Customers" }, loaded.Tables.Select(t => t.TableName).ToArray());
            Assert.Equal(40, loaded.Tables[0].Left);
            Assert.Equal(70, loaded.Tables[0].Top);
            // Orders has three columns in the test database: Id, CustomerId and Total, as the
            // completion test lists them.
            Assert.Equal(3, loaded.Tables[0].Columns.Count);
            var reference = loaded.References.Single();
            Assert.Equal("Orders", reference.FromTable.TableName);
            Assert.Equal("Customers", reference.ToTable.TableName);
            Assert.Equal("Tree", loaded.SelectedLayoutAlgorithm);
            // Loading text is not a user change, so the loaded model starts unmodified even though
            // the source model was modified.
            Assert.False(loaded.IsModified);
            // The graph holds one vertex per table on the diagram.
            Assert.Equal(2, loaded.Graph.VertexCount);
        }

        [Fact]
        public void Job23_RemovingATableDropsItsReferencesAndOffersItAgain()
        {
            var diagram = new DiagramViewModel();
            diagram.AddTables(new[] { Name("Customers"), Name("Orders") });
            // A table already on the diagram is not offered again for adding.
            Assert.DoesNotContain(Name("Customers"), diagram.AvailableTableNames);

            diagram.RemoveTables(new[] { Name("Customers") });

            Assert.Empty(diagram.References);
            // Orders stays on the diagram but loses its outgoing reference, because the table it
            // pointed to is gone.
            Assert.Empty(diagram.Tables.Single().RefsAsFrom);
            Assert.Contains(Name("Customers"), diagram.AvailableTableNames);
            Assert.DoesNotContain(Name("Orders"), diagram.AvailableTableNames);
        }

        [Fact]
        public void Job23_RemovingAllTablesEmptiesTheGraphAndCountsAsAChange()
        {
            var diagram = new DiagramViewModel();
            // The text comes from a separate model, so this diagram starts unmodified and the
            // change below is the only one.
            diagram.SetEditorText(CreateDiagramText("Customers", "Orders"));
            Assert.Equal(2, diagram.Graph.VertexCount);
            Assert.False(diagram.IsModified);

            diagram.RemoveAllTables();
            Assert.True(diagram.IsModified);
            Assert.Equal(0, diagram.Graph.VertexCount);
        }

        /// <summary>
        /// Builds diagram text for the given tables in a throwaway model, with default positions.
        /// </summary>
        static string CreateDiagramText(params string[] tables)
        {
            var diagram = new DiagramViewModel();
            diagram.AddTables(tables.Select(Name));
            return diagram.GetEditorText();
        }

        [Fact]
        public async Task Job23_OpenDiagramShowsTheColumnAndReferenceTheTableEditorAdds()
        {
            using (var project = new TestProject())
            {
                // This is a separate SQLite database in which Products refers to itself and Orders
                // has no foreign key; Switch makes it the current connection.
                await DatabaseConnection.Switch(TestProject.AddSqlite("diagram", "CREATE TABLE Products (Id INTEGER PRIMARY KEY, ParentId INTEGER REFERENCES Products); CREATE TABLE Orders (Id INTEGER PRIMARY KEY, Total REAL);"));
                var diagram = new DiagramViewModel();
                diagram.AddTables(new[] { Name("Orders"), Name("Products") });
                // At first the only reference is the self-reference on Products.
                Assert.Equal("Products", diagram.References.Single().FromTable.TableName);
                // Both tables of this database are on the diagram, so nothing is left to offer.
                Assert.Empty(diagram.AvailableTableNames);
                var documents = MainWindowModel.Instance.AllDocuments;
                // The test expects a diagram in this list to follow structure changes, so it is
                // listed for the length of the test and removed in finally, where later tests will
                // not find it.
                documents.Add(diagram);
                try
                {
                    var editor = new TableEditorViewModel(DatabaseConnection.CurrentStructure.FindTable(Name("Orders")), DatabaseConnection.Current);
                    editor.AddColumnCommand.Execute(null);
                    // The new column is appended after Id and Total, at index 2.
                    editor.Columns[2].Name = "ProductId";
                    editor.AddForeignKeyCommand.Execute(null);
                    editor.ForeignKeys[0].ColumnName = "ProductId";
                    editor.ForeignKeys[0].RefTableName = "Products";
                    // The test dialog says yes when asked to confirm the generated SQL.
                    project.Dialog.Answers["ConfirmSql"] = args => true;
                    Assert.True(editor.Apply());

                    // The diagram refreshes in the background after Apply, so the test waits until
                    // the new reference arrives before checking columns.
                    TestProject.WaitFor(() => diagram.References.Count == 2);
                    Assert.Equal(new[] { "Id", "Total", "ProductId" }, diagram.Tables[0].Columns.Select(c => c.ColumnName).ToArray());
                    // The new reference from Orders to Products is listed first.
                    Assert.Equal("Products", diagram.References[0].ToTable.TableName);

                    using (var conn = DatabaseConnection.Current.Connect())
                    using (var cmd = conn.CreateCommand())
                    {
                        // This table is created with plain SQL, outside the editor, so the diagram
                        // only learns of it after the forced analysis below.
                        cmd.CommandText = "CREATE TABLE Extra (Id INTEGER)";
                        cmd.ExecuteNonQuery();
                    }
                    DatabaseConnection.Current.RequestAnalysis(true);
                    // Extra is now the only table not on the diagram.
                    Assert.Equal(new[] { Name("Extra") }, diagram.AvailableTableNames);
                }
                finally
                {
                    documents.Remove(diagram);
                }
            }
        }

        [Fact]
        public void Job25_QueryDesignJoinsTablesThroughForeignKeysAndAddsConditions()
        {
            var query = new QueryDesignSubqueryModel();
            query.AddTable(TestEnv.Table("Customers"));
            query.AddTable(TestEnv.Table("Orders"));
            // Customers is added a second time, so it gets the alias Customers2 and is joined
            // through the same Orders.CustomerId key.
            query.AddTable(TestEnv.Table("Customers"));
            query.AddCondition();
            query.Conditions[0].LeftExpr = "\"Orders\".\"Total\"";
            query.Conditions[0].Operator = ">";
            query.Conditions[0].RightExpr1 = "5";

            Assert.Equal("SELECT *\nFROM \"Customers\" \"Customers\"\n"
                + "INNER JOIN \"Orders\" \"Orders\" ON \"Orders\".\"CustomerId\" = \"Customers\".\"Id\"\n"
                + "INNER JOIN \"Customers\" \"Customers2\" ON \"Orders\".\"CustomerId\" = \"Customers2\".\"Id\"\n"
                + "WHERE \"Orders\".\"Total\" > 5", query.Sql);
            // Running the built SQL as a subquery proves that it is valid SQL and that 2 rows of
            // the test data match the condition.
            Assert.Equal(2L, TestEnv.Exec("SELECT COUNT(*) FROM (" + query.Sql + ")"));
        }
    }
}
