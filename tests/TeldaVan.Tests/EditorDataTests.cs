/*
 * Tests of SQL editor data features. One checks that the ${ServerName} variable is replaced with
 * the server of the connected project item. The other parses pasted text with a chosen delimiter
 * and runs an INSERT once for each data row.
 */
using System.Linq;
using System.Threading.Tasks;
using TeldaVan.Core.ListModels;
using TeldaVan.Core.Project;
using Xunit;

namespace TeldaVan.Tests
{
    [Collection("Core")]
    public class EditorDataTests
    {
        [Fact]
        public async Task WidgetQueriesGetTheScriptVariablesOfTheCurrentConnection()
        {
            using (new TestProject())
            {
                var item = await TestProject.Connect();
                // A ${ with no closing brace is left as it is.
                Assert.Equal("select '" + item.Stored.Server + "', ${x", DatabaseConnection.ReplaceScriptVariables("select '${ServerName}', ${x"));
            }
        }

        [Fact]
        public void Job21_PastedDataParsedWithTheChosenDelimiterRepeatsTheScriptForEachRow()
        {
            // This class has no constructor, so the test sets up the environment itself.
            TestEnv.Init();
            var sql = new SqlViewModel();
            var data = sql.RepeaterData;
            // Each change is parsed in the background; the next change waits for the shown result.
            TestProject.WaitFor(() => data.DataStatsText != null);
            data.Document.Text = "Id\tName\n7\tGreta\n8\tHugo";
            // With the default delimiter each line is one column; the header line is not counted
            // as a row.
            TestProject.WaitFor(() => data.DataStatsText == "Columns: 1, Rows: 2");
            // "(TAB)" selects the tab character, which splits Id and Name into two columns.
            data.CsvDelimiter = "(TAB)";
            TestProject.WaitFor(() => data.DataStatsText == "Columns: 2, Rows: 2");
            Assert.Equal(new[] { "Id", "Name" }, data.Columns.Select(c => c.Name));
            // ${Id} and ${Name} are filled from the matching columns of each row.
            sql.SetEditorText("INSERT INTO Customers VALUES (${Id}, ${Name})");
            try
            {
                sql.ExecuteRepeatedCommand.Execute(null);

                Assert.Equal("2 repetition(s) executed", sql.Message);
                Assert.Equal("Greta,Hugo", TestEnv.Exec("SELECT group_concat(Name) FROM Customers WHERE Id > 6"));
            }
            finally
            {
                // The rows with Id 7 and 8 are removed, so other tests see the shared Customers
                // table unchanged.
                TestEnv.Exec("DELETE FROM Customers WHERE Id > 6");
            }
        }
    }
}
