/*
 * Runs a job with one DataTransfer step that moves a CSV file into the local database, then checks
 * that LocalStorage lists the new table and that the quoted value "Smith, Ann" was stored whole.
 */
using System.IO;
using System.Linq;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.Jobs;
using TeldaVan.Core.LocalDb;
using TeldaVan.Core.MainWindow;
using Xunit;

namespace TeldaVan.Tests
{
    [Collection("Core")]
    public class TableTargetTests
    {
        public TableTargetTests() => TestEnv.Init();

        [Fact]
        public void CsvTransferredToTheLocalDbIsListedByLocalStorageAfterTheJob()
        {
            // The random suffix gives each run its own table name.
            var name = "Imported" + Path.GetRandomFileName().Replace(".", "");
            var input = Path.Combine(TestEnv.Folder, name + ".csv");
            File.WriteAllLines(input, new[] { "Id,Name", "1,\"Smith, Ann\"", "2,Bob" });
            var job = new JobViewModel();
            job.AddStep("DataTransfer");
            var step = (DataTransferStep)job.Steps.Last();
            step.SetSource("CsvFileSource");
            step.Source.AddFiles(new[] { input });
            step.SetTarget("LocalDbTarget");

            // The job's generated script runs straight on the test thread, not through OnUi.
            TestEnv.RunScript(job.GenerateDbShellSafe(job.GenerateDbShell));
            // Refreshes the lists that depend on finished processes, which includes LocalStorage.
            ProcessViewModel.ReloadAfterFinish();

            Assert.Contains(MainWindowModel.Instance.LocalStorageViewModel.Collection, t => t.DisplayName.EndsWith(name));
            using (var conn = LocalDbViewModel.Connect())
            using (var cmd = conn.CreateCommand())
            {
                // The table name is quoted as an identifier, and Id is compared with the text '1'.
                cmd.CommandText = "SELECT Name FROM \"" + name + "\" WHERE Id = '1'";
                Assert.Equal("Smith, Ann", cmd.ExecuteScalar());
            }
        }
    }
}
