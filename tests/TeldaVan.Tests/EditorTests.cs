using System.Collections.Generic;
using System.IO;
using System.Linq;
using DbShell.Driver.Common.DbDiff;
using DbShell.Driver.Common.Structure;
using DbShell.Driver.Sqlite;
using Microsoft.Data.Sqlite;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.Editors;
using TeldaVan.Core.ListModels;
using TeldaVan.Core.ModelSync;
using TeldaVan.Core.Project;
using TeldaVan.Core.TableEditor;
using Xunit;

namespace TeldaVan.Tests
{
    [Collection("Core")]
    public class EditorTests
    {
        /// <summary>
        /// TestEnv.Init runs before every test, because xUnit builds a new instance for each one.
        /// </summary>
        public EditorTests() => TestEnv.Init();

        /// <summary>
        /// Builds a completion provider for a caret placed at the end of the given text. The text
        /// is tokenized with the current factory's parser, and the analyser parses it and binds it
        /// to the current model before the provider reads it.
        /// </summary>
        static CodeCompletionProvider Completion(string textBeforeCaret)
        {
            var tokens = DatabaseConnection.CurrentFactory.CreateParsingService().GetAntlrTokenStream(new StringReader(textBeforeCaret));
            var analyser = new SqlEditorAnalyser(tokens, DatabaseConnection.CurrentFactory);
            analyser.ParseInput();
            analyser.BindToModel();
            return new CodeCompletionProvider(analyser, textBeforeCaret);
        }

        [Fact]
        public void Job17_SqlWindowAsksForMacrosAndShowsTheQueryResult()
        {
            var sql = new SqlViewModel();
            sql.SetEditorText("SELECT Name FROM Customers WHERE Id >= ${id}");

            // The test dialog supplies the ${id} macro, and the query returns 2 rows with Bob
            // first.
            sql.Execute();

            Assert.Equal("2 row(s)", sql.Message);
            // The result grid loads its rows only when asked, so WantData comes before reading a
            // cell.
            sql.Result.WantData();
            Assert.Equal("Bob", sql.Result[0].Cells[0].Value);
        }

        [Fact]
        public void Job18_CompletionOffersTablesAfterFromAndColumnsAfterSet()
        {
            var afterFrom = Completion("SELECT * FROM Cu");
            Assert.True(afterFrom.IsKeywordContext("FROM"));
            Assert.Equal("Cu", afterFrom.PartialName);
            afterFrom.GenerateTables();
            // GenerateTables gives both tables even though the typed prefix is "Cu". The names are
            // sorted because the test does not depend on their order.
            Assert.Equal(new[] { "Customers", "Orders" }, afterFrom.CompletionData.Select(x => x.Text).OrderBy(x => x).ToArray());

            var afterSet = Completion("UPDATE Orders SET ");
            Assert.True(afterSet.IsKeywordContext("SET"));
            afterSet.GenerateColums(false);
            // Columns come in their table order, not sorted.
            Assert.Equal(new[] { "Id", "CustomerId", "Total" }, afterSet.CompletionData.Select(x => x.Text).ToArray());
        }

        /// <summary>
        /// The last case ends after the alias "o.", where the caret is in none of the three: not in
        /// a string, a comment or a number.
        /// </summary>
        [Theory]
        [InlineData("SELECT 'abc", true, false, false)]
        [InlineData("SELECT 1 -- note", false, true, false)]
        [InlineData("SELECT 12", false, false, true)]
        [InlineData("SELECT 'a' FROM Orders o WHERE o.", false, false, false)]
        public void CompletionKnowsStringsCommentsAndNumbers(string text, bool inString, bool inComment, bool inNumber)
        {
            var completion = Completion(text);
            Assert.Equal(inString, completion.IsInString());
            Assert.Equal(inComment, completion.IsInLineComment());
            Assert.Equal(inNumber, completion.IsInNumber());
        }

        [Theory]
        [InlineData("1", true)]
        [InlineData("120", true)]
        [InlineData("0", false)]
        [InlineData("121", false)]
        [InlineData("x", false)]
        public void Job19_GoToLineAcceptsOnlyExistingLines(string text, bool valid)
        {
            // With 120 lines only the numbers 1 to 120 are valid; 0, 121 and text that is not a
            // number are rejected.
            var model = new LineNumberDialogModel { LineNumberCount = 120, LineNumberText = text };
            Assert.Equal(valid, model.IsValid);
        }

        [Fact]
        public void Job26_TableEditorCreatesANewTableWithKeyAndForeignKey()
        {
            // A null table means a new table; its name is asked for when it is saved.
            var editor = new TableEditorViewModel(null, DatabaseConnection.Current);
            editor.AddColumnCommand.Execute(null);
            editor.AddColumnCommand.Execute(null);
            editor.Columns[0].Name = "Id";
            editor.Columns[1].Name = "CustomerId";
            editor.AddKeyCommand.Execute(null);
            // The key gets its column by adding directly to the key's Columns list.
            editor.Keys[0].Columns.Add(new IndexOrKeyColumnEditor { Name = "Id" });
            editor.AddForeignKeyCommand.Execute(null);
            editor.ForeignKeys[0].ColumnName = "CustomerId";
            editor.ForeignKeys[0].RefTableName = "Customers";
            // The test dialog answers the name prompt with Invoices and confirms the SQL.
            TestEnv.Dialog.NewName = new NameWithSchema(null, "Invoices");
            TestEnv.Dialog.ConfirmSqlAnswer = true;

            try
            {
                editor.Apply();

                Assert.False(editor.IsModified);
                // pk is 1 for the first column of the primary key.
                Assert.Equal(1L, TestEnv.Exec("SELECT pk FROM pragma_table_info('Invoices') WHERE name = 'Id'"));
                Assert.Equal("Customers.Id", TestEnv.Exec("SELECT \"table\" || '.' || \"to\" FROM pragma_foreign_key_list('Invoices')"));
            }
            finally
            {
                Drop("DROP TABLE IF EXISTS Invoices");
            }
        }

        [Fact]
        public void Job27_ModelSyncListsDifferencesAndScriptsTheCheckedOnes()
        {
            // The target has Customers with Id and Obsolete. The source is the test database's
            // Customers and Orders, so Customers differs and Orders is missing from the target.
            var target = new DatabaseInfo();
            var customers = target.AddTable(new NameWithSchema(null, "Customers"));
            customers.Columns.Add(new ColumnInfo { Name = "Id", DataType = "INTEGER" });
            customers.Columns.Add(new ColumnInfo { Name = "Obsolete", DataType = "TEXT" });
            var source = new DatabaseInfo();
            source.Tables.Add(TestEnv.Table("Customers"));
            source.Tables.Add(TestEnv.Table("Orders"));

            var sync = new ModelSyncViewModel(source, target, DatabaseConnection.CurrentFactory);

            // A table found on both sides is listed as Ignore. Its columns show Id as unchanged,
            // Name to create and Obsolete to drop.
            Assert.Equal(new[] { "Ignore Customers", "Create Orders" }, sync.Objects.Select(x => x.ToString()).ToArray());
            Assert.Equal(new[] { "Ignore Customers.Id", "Create Customers.Name", "Drop Customers.Obsolete" }, sync.Columns.Select(x => x.ToString()).ToArray());
            // Checking an Ignore item does not stick, as the assert after it shows.
            sync.Objects[0].IsChecked = true;
            // Unchecking the Drop of Obsolete is what keeps DROP out of the script.
            sync.Columns[2].IsChecked = false;
            Assert.False(sync.Objects[0].IsChecked);
            Assert.StartsWith("CREATE TABLE \"Orders\" (", sync.Script.Text);
            // NOT NULL comes from the Name column of the source Customers table.
            Assert.Contains("ALTER TABLE \"Customers\" ADD \"Name\" TEXT NOT NULL", sync.Script.Text);
            Assert.DoesNotContain("DROP", sync.Script.Text);
        }

        /// <summary>
        /// Creates the tables, tells the dialog to confirm, and forces a new analysis so that
        /// TestEnv.Table can find the new table before the editor opens it.
        /// </summary>
        static TableEditorViewModel Editor(string createSql, string table)
        {
            TestEnv.Exec(createSql);
            TestEnv.Dialog.ConfirmSqlAnswer = true;
            DatabaseConnection.Current.RequestAnalysis(true);
            return new TableEditorViewModel(TestEnv.Table(table), DatabaseConnection.Current);
        }

        // Leaves the connection's structure as the other tests expect it.
        static void Drop(string sql)
        {
            TestEnv.Exec(sql);
            DatabaseConnection.Current.RequestAnalysis(true);
        }

        /// <summary>
        /// Reads the whole structure of an open SQLite connection into a DatabaseInfo.
        /// </summary>
        static DatabaseInfo Analyse(SqliteConnection conn) => SqliteDatabaseFactory.Instance.AnalyseDatabase(conn);

        [Fact]
        public void Job26_RenamedColumnIsRenamedAsTheSqlTabShows()
        {
            // Ps has a two-column primary key that Notes refers to with a two-column foreign key.
            // This checks that both columns are kept when the key is dropped and added again.
            var editor = Editor("CREATE TABLE Ps (X INTEGER, Y INTEGER, PRIMARY KEY (X, Y));"
                + "CREATE TABLE Notes (Id INTEGER PRIMARY KEY, Note TEXT, A INTEGER, B INTEGER, FOREIGN KEY (A, B) REFERENCES Ps (X, Y))", "Notes");
            try
            {
                // Typing a new name in the Columns grid is a change the tab shows until it is saved; the loaded name is none.
                editor.Columns[1].Name = "Note";
                Assert.False(editor.IsModified);
                editor.Columns[1].Name = "Remark";
                // A modified table shows " *" after its name in the tab header.
                Assert.Equal("Notes *", editor.HeaderText);
                editor.ShowSql();

                Assert.True(editor.Apply());

                Assert.False(editor.IsModified);
                // The SQL shown on the Sql tab is the SQL that was confirmed and run.
                Assert.Equal(editor.Sql.Text, TestEnv.Dialog.LastSql);
                Assert.Equal("Id,Remark,A,B", TestEnv.Exec("SELECT group_concat(name) FROM pragma_table_info('Notes')"));

                // Renamed to and fro: nothing to run, and the save clears the mark.
                editor.Columns[1].Name = "Note";
                editor.Columns[1].Name = "Remark";
                Assert.True(editor.IsModified);
                Assert.True(editor.Apply());
                Assert.False(editor.IsModified);

                // A changed On delete drops the foreign key and adds it again with all its columns.
                editor.ForeignKeys[0].OnDeleteAction = ForeignKeyAction.Cascade;
                editor.ShowSql();
                // The foreign key is dropped and added again under the same name, FK_Notes_0, with
                // both update and delete actions written out.
                Assert.Equal("ALTER TABLE \"Notes\" DROP CONSTRAINT \"FK_Notes_0\";\nALTER TABLE \"Notes\" ADD CONSTRAINT \"FK_Notes_0\" FOREIGN KEY (\"A\", \"B\")"
                    + " REFERENCES \"Ps\" (\"X\", \"Y\") ON DELETE CASCADE ON UPDATE NO ACTION", editor.Sql.Text);
            }
            finally
            {
                Drop("DROP TABLE Notes; DROP TABLE Ps");
            }
        }

        [Fact]
        public void Job26_KeysTabListsTheKeysAndSaveAppliesTheirChanges()
        {
            var editor = Editor("CREATE TABLE Parts (Id INTEGER PRIMARY KEY, Code TEXT UNIQUE, Name TEXT); CREATE INDEX IX_Parts_Name ON Parts (Name)", "Parts");
            try
            {
                // Three keys are found: the primary key on Id, the unique constraint on Code and
                // the index on Name.
                Assert.Equal(new[] { "INDEX", "PRIMARY KEY", "UNIQUE" }, editor.Keys.Select(k => k.ObjectType).OrderBy(x => x));
                editor.Keys.Remove(editor.Keys.Single(k => k.Name == "IX_Parts_Name"));
                editor.AddKeyCommand.Execute(null);
                editor.SelectedKey = editor.Keys.Last();
                editor.SelectedKey.ObjectType = "INDEX";
                // The chosen columns Name and Code move into the key, leaving only Id available.
                editor.SelectedKey.SelectedColumns = new List<string> { "Name", "Code" };
                editor.SelectedKey.AddColumnCommand.Execute(null);
                Assert.Equal(new[] { "Id" }, editor.SelectedKey.AvailableColumns);

                Assert.True(editor.Apply());

                Assert.Equal("KEY_3", TestEnv.Exec("SELECT group_concat(name) FROM pragma_index_list('Parts') WHERE origin = 'c'"));
                // The key keeps its column order, Name before Code.
                Assert.Equal("Name,Code", TestEnv.Exec("SELECT group_concat(name) FROM (SELECT name FROM pragma_index_info('KEY_3') ORDER BY seqno)"));
            }
            finally
            {
                Drop("DROP TABLE Parts");
            }
        }

        [Fact]
        public void Job26_ASecondSaveSendsOnlyTheChangesSinceTheFirst()
        {
            var editor = Editor("CREATE TABLE Stock (Id INTEGER PRIMARY KEY)", "Stock");
            try
            {
                editor.AddColumnCommand.Execute(null);
                editor.Columns[1].Name = "ProductId";
                Assert.True(editor.Apply());
                editor.AddColumnCommand.Execute(null);
                editor.Columns[2].Name = "Weight";

                Assert.True(editor.Apply());

                // The second Apply sends only the column added since the first, with type int.
                Assert.Equal("ALTER TABLE \"Stock\" ADD \"Weight\" int", TestEnv.Dialog.LastSql);
                Assert.Equal("Id,ProductId,Weight", TestEnv.Exec("SELECT group_concat(name) FROM pragma_table_info('Stock')"));
            }
            finally
            {
                Drop("DROP TABLE Stock");
            }
        }

        [Fact]
        public void Job27_SyncCreatesReferencedTablesFirstWithKeysIndexesAndActions()
        {
            DatabaseInfo source;
            // The model database is a separate file; Pooling=False lets Microsoft.Data.Sqlite
            // close the file when the connection is disposed.
            using (var model = new SqliteConnection("Data Source=" + Path.Combine(TestEnv.Folder, "model.db") + ";Pooling=False"))
            using (var cmd = model.CreateCommand())
            {
                model.Open();
                // Lines is created before Ships, which it refers to, so the sync must reorder them
                // and create Ships first.
                cmd.CommandText = "CREATE TABLE Lines (Id INTEGER PRIMARY KEY, ShipId INTEGER REFERENCES Ships (Id) ON DELETE CASCADE, Pos TEXT);"
                    + "CREATE INDEX IX_Lines_Pos ON Lines (Pos); CREATE TABLE Ships (Id INTEGER PRIMARY KEY, Code TEXT UNIQUE)";
                cmd.ExecuteNonQuery();
                source = Analyse(model);
            }
            try
            {
                using (var conn = (SqliteConnection)DatabaseConnection.Current.Connect())
                {
                    var sync = new ModelSyncViewModel(source, Analyse(conn), DatabaseConnection.CurrentFactory);
                    Assert.Equal(new[] { "Create Ships", "Create Lines" }, sync.Objects.Where(x => x.ActionType == DbDiffActionType.Create).Select(x => x.ToString()).ToArray());
                    // The shared test tables that model.db lacks would be dropped, so those drops
                    // are unchecked.
                    sync.Objects.Where(x => x.ActionType == DbDiffActionType.Drop).ToList().ForEach(x => x.IsChecked = false);
                    sync.Merge();

                    // A fresh comparison after Merge lists no Keys differences.
                    Assert.Empty(new ModelSyncViewModel(source, Analyse(conn), DatabaseConnection.CurrentFactory).Keys);
                }
                // The ON DELETE CASCADE action is carried over to the created foreign key.
                Assert.Equal("CASCADE", TestEnv.Exec("SELECT on_delete FROM pragma_foreign_key_list('Lines')"));
            }
            finally
            {
                Drop("DROP TABLE IF EXISTS Lines; DROP TABLE IF EXISTS Ships");
            }
        }

        [Fact]
        public void Job27_SyncDropsTheIndexBeforeTheColumnItUses()
        {
            TestEnv.Exec("CREATE TABLE Clients (Id INTEGER PRIMARY KEY, Legacy TEXT); CREATE INDEX IX_Clients_Legacy ON Clients (Legacy)");
            try
            {
                using (var conn = (SqliteConnection)DatabaseConnection.Current.Connect())
                {
                    var source = Analyse(conn);
                    var clients = source.FindTable(new NameWithSchema(null, "Clients"));
                    // The source is the current database without the Legacy column and its index.
                    // SQLite will not drop a column that an index uses, so the script has to drop
                    // the index first.
                    clients.Columns.RemoveAll(c => c.Name == "Legacy");
                    clients.Indexes.RemoveAll(k => k.Name == "IX_Clients_Legacy");
                    var sync = new ModelSyncViewModel(source, Analyse(conn), DatabaseConnection.CurrentFactory);
                    Assert.StartsWith("DROP INDEX", sync.Script.Text);

                    sync.Merge();

                    Assert.Equal("Id", TestEnv.Exec("SELECT group_concat(name) FROM pragma_table_info('Clients')"));
                    Assert.Empty(new ModelSyncViewModel(source, Analyse(conn), DatabaseConnection.CurrentFactory).Keys);
                }
            }
            finally
            {
                Drop("DROP TABLE Clients");
            }
        }

        [Fact]
        public void Job26_DeletingAColumnDropsTheIndexThatUsesIt()
        {
            var editor = Editor("CREATE TABLE Suppliers (Id INTEGER PRIMARY KEY, Phone TEXT); CREATE INDEX IX_Suppliers_Phone ON Suppliers (Phone)", "Suppliers");
            try
            {
                // Deleting a column marks the editor modified, and Apply must also drop the index
                // on that column.
                editor.Columns.Remove(editor.Columns.Single(c => c.Name == "Phone"));
                Assert.True(editor.IsModified);

                Assert.True(editor.Apply());

                Assert.Equal("Id", TestEnv.Exec("SELECT group_concat(name) FROM pragma_table_info('Suppliers')"));
                // No index made by CREATE INDEX is left on Suppliers.
                Assert.Equal(0L, TestEnv.Exec("SELECT count(*) FROM pragma_index_list('Suppliers') WHERE origin = 'c'"));
            }
            finally
            {
                Drop("DROP TABLE Suppliers");
            }
        }
    }
}
