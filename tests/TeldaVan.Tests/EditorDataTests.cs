using System.Threading.Tasks;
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
                Assert.Equal("select '" + item.Stored.Server + "', ${x", DatabaseConnection.ReplaceScriptVariables("select '${ServerName}', ${x"));
            }
        }
    }
}
