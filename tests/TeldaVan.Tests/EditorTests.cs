using System.IO;
using System.Linq;
using DbShell.Driver.Common.Structure;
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
        public EditorTests() => TestEnv.Init();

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

            sql.Execute();

            Assert.Equal("2 row(s)", sql.Message);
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
            Assert.Equal(new[] { "Customers", "Orders" }, afterFrom.CompletionData.Select(x => x.Text).OrderBy(x => x).ToArray());

            var afterSet = Completion("UPDATE Orders SET ");
            Assert.True(afterSet.IsKeywordContext("SET"));
            afterSet.GenerateColums(false);
            Assert.Equal(new[] { "Id", "CustomerId", "Total" }, afterSet.CompletionData.Select(x => x.Text).ToArray());
        }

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
            var model = new LineNumberDialogModel { LineNumberCount = 120, LineNumberText = text };
            Assert.Equal(valid, model.IsValid);
        }

        [Fact]
        public void Job26_TableEditorCreatesANewTableWithKeyAndForeignKey()
        {
            var editor = new TableEditorViewModel(null, DatabaseConnection.Current);
            editor.AddColumnCommand.Execute(null);
            editor.AddColumnCommand.Execute(null);
            editor.Columns[0].Name = "Id";
            editor.Columns[1].Name = "CustomerId";
            editor.AddKeyCommand.Execute(null);
            editor.Keys[0].Columns.Add(new IndexOrKeyColumnEditor { Name = "Id" });
            editor.AddForeignKeyCommand.Execute(null);
            editor.ForeignKeys[0].ColumnName = "CustomerId";
            editor.ForeignKeys[0].RefTableName = "Customers";
            TestEnv.Dialog.NewName = new NameWithSchema(null, "Invoices");
            TestEnv.Dialog.ConfirmSqlAnswer = true;

            editor.Apply();

            Assert.False(editor.IsModified);
            Assert.Equal(1L, TestEnv.Exec("SELECT pk FROM pragma_table_info('Invoices') WHERE name = 'Id'"));
            Assert.Equal("Customers.Id", TestEnv.Exec("SELECT \"table\" || '.' || \"to\" FROM pragma_foreign_key_list('Invoices')"));
            TestEnv.Exec("DROP TABLE Invoices");
        }

        [Fact]
        public void Job27_ModelSyncListsDifferencesAndScriptsTheCheckedOnes()
        {
            var target = new DatabaseInfo();
            var customers = target.AddTable(new NameWithSchema(null, "Customers"));
            customers.Columns.Add(new ColumnInfo { Name = "Id", DataType = "INTEGER" });
            customers.Columns.Add(new ColumnInfo { Name = "Obsolete", DataType = "TEXT" });
            var source = new DatabaseInfo();
            source.Tables.Add(TestEnv.Table("Customers"));
            source.Tables.Add(TestEnv.Table("Orders"));

            var sync = new ModelSyncViewModel(source, target, DatabaseConnection.CurrentFactory);

            Assert.Equal(new[] { "Ignore Customers", "Create Orders" }, sync.Objects.Select(x => x.ToString()).ToArray());
            Assert.Equal(new[] { "Ignore Customers.Id", "Create Customers.Name", "Drop Customers.Obsolete" }, sync.Columns.Select(x => x.ToString()).ToArray());
            sync.Objects[0].IsChecked = true;
            sync.Columns[2].IsChecked = false;
            Assert.False(sync.Objects[0].IsChecked);
            Assert.StartsWith("CREATE TABLE \"Orders\" (", sync.Script.Text);
            Assert.Contains("ALTER TABLE \"Customers\" ADD \"Name\" TEXT NOT NULL", sync.Script.Text);
            Assert.DoesNotContain("DROP", sync.Script.Text);
        }
    }
}
