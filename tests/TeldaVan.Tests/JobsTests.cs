/*
 * Tests of jobs. Steps are saved and reloaded, and the job is turned into a DbShell script that
 * TestEnv.RunScript runs. The files and tables written are read back through the step's own file
 * sources or a direct SQLite query. Other tests check the errors GenerateDbShellSafe reports when
 * a step has no database, source or target, and how a target names its output files. The last test
 * stops a running script process while a write lock holds it back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DbShell.Core;
using DbShell.Core.Runtime;
using DbShell.Driver.Sqlite;
using Microsoft.Data.Sqlite;
using OfficeOpenXml;
using TeldaVan.Core.DbShellApi;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.GridView;
using TeldaVan.Core.Jobs;
using TeldaVan.Core.ListModels;
using TeldaVan.Core.LocalDb;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Project;
using TeldaVan.Core.ProjectItems;
using Xunit;

namespace TeldaVan.Tests
{
    [Collection("Core")]
    public class JobsTests
    {
        public JobsTests() => TestEnv.Init();

        /// <summary>
        /// Adds a data transfer step that reads one input file of the given source kind and writes
        /// to a file target in outFolder. The cast fails for any target that is not a
        /// FileTargetTablespaceModel.
        /// </summary>
        static DataTransferStep Transfer(JobViewModel job, string source, string input, string target, string outFolder)
        {
            job.AddStep("DataTransfer");
            var step = (DataTransferStep)job.Steps.Last();
            step.SetSource(source);
            step.Source.AddFiles(new[] { input });
            step.SetTarget(target);
            ((FileTargetTablespaceModel)step.Target).OutputFolder = outFolder;
            return step;
        }

        /// <summary>
        /// Writes the lines to a CSV file with a random name in the test folder and transfers it.
        /// </summary>
        static DataTransferStep CsvTransfer(JobViewModel job, string outFolder, string target, params string[] csvLines)
        {
            var input = Path.Combine(TestEnv.Folder, Path.GetRandomFileName() + ".csv");
            File.WriteAllLines(input, csvLines);
            return Transfer(job, "CsvFileSource", input, target, outFolder);
        }

        /// <summary>
        /// Reads a file back through the step's source of the given kind. It returns the header as
        /// names joined by "|", then the first two columns of each row, so the file must have at
        /// least two columns.
        /// </summary>
        static string[] ReadBack(DataTransferStep step, string sourceKind, string file)
        {
            var rows = new List<string>();
            using (var reader = step.CreateSources().Single(s => s.TypeName == sourceKind).CreateDbShellSource(file).CreateReader(new ShellContext(null)))
            {
                rows.Add(string.Join("|", reader.Structure.Columns.Select(c => c.Name)));
                while (reader.Read())
                    rows.Add(reader[0] + "|" + reader[1]);
            }
            return rows.ToArray();
        }

        [Fact]
        public void Job28_JobStepsSaveAndReloadInOrderWithTheirSettings()
        {
            var job = new JobViewModel();
            job.AddStep("SqlScript");
            ((SqlScriptStep)job.Steps[0]).Document.Text = "DELETE FROM Orders";
            job.Steps[0].Name = "Clean";
            // The transfer step is unchecked, so the reload can check that IsChecked is kept.
            CsvTransfer(job, TestEnv.Folder, "CsvTarget", "Id,Name", "1,Ann").IsChecked = false;
            job.AddStep("DbShell");

            var loaded = new JobViewModel();
            loaded.SetEditorText(job.GetEditorText());

            // Steps come back in the order they were added.
            Assert.Equal(new[] { "SqlScript", "DataTransfer", "DbShell" }, loaded.Steps.Select(s => s.TypeName).ToArray());
            Assert.Equal("Clean", loaded.Steps[0].DisplayName);
            Assert.Equal("DELETE FROM Orders", ((SqlScriptStep)loaded.Steps[0]).Document.Text);
            Assert.False(loaded.Steps[1].IsChecked);
            // The one input file gives one mapping.
            Assert.Single(((DataTransferStep)loaded.Steps[1]).Mappings);
            Assert.False(loaded.IsModified);
        }

        [Fact]
        public void Job29_DataTransferCopiesCsvRowsIntoTheTargetFile()
        {
            var outFolder = Path.Combine(TestEnv.Folder, "out29");
            Directory.CreateDirectory(outFolder);
            var job = new JobViewModel();
            // The quoted field "Smith, Ann" has a comma in it and must come back as one value.
            var step = CsvTransfer(job, outFolder, "CsvTarget", "Id,Name", "1,\"Smith, Ann\"", "2,Bob");

            // GenerateDbShellSafe runs GenerateDbShell and returns null when the steps have
            // errors, as the error tests below show.
            TestEnv.RunScript(job.GenerateDbShellSafe(job.GenerateDbShell));

            // The output file is data.<extension> in outFolder, whatever the random input file was
            // called.
            var output = Path.Combine(outFolder, "data." + ((FileTargetTablespaceModel)step.Target).Extension);
            Assert.Equal(new[] { "Id|Name", "1|Smith, Ann", "2|Bob" }, ReadBack(step, "CsvFileSource", output));
        }

        [Fact]
        public void Job16_TableExportedByTheShippedFormatReadsBackWithItsRows()
        {
            // The extension picks the shipped format and is also part of the database file name.
            var extension = "csv";
            var item = new DatabaseProjectItem(DatabaseProject.Instance) { Name = "export.con", ConnectionString = "Data Source=" + Path.Combine(TestEnv.Folder, "export" + extension + ".db") };
            var connection = DatabaseConnection.Of(item);
            using (var conn = connection.Connect())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "CREATE TABLE Items (Id INTEGER, Name TEXT); INSERT INTO Items VALUES (1, 'Ann'), (2, 'Smith, Bob'), (3, 'Cyril'), (4, 'Dana'), (5, 'Eve')";
                cmd.ExecuteNonQuery();
            }
            // The shipped SaveTableFormats.dbsh module is loaded from the modules folder, and the
            // format whose Extension is csv is chosen.
            var module = (Module)ShellLoader.LoadString(File.ReadAllText(Path.Combine(ModuleManager.BaseModulesPath, "SaveTableFormats.dbsh")));
            var format = module.Commands.OfType<SaveTableFormat>().Single(f => f.Extension == extension);
            var file = Path.Combine(TestEnv.Folder, "export." + extension);

            // SaveData runs this batch (the variables, then the format's commands) in a process window, which needs WPF.
            var batch = new Batch();
            // The data and file variables come first in the batch, ahead of the format's commands.
            batch.Commands.Add(new SetVariable { Name = "data", Value = new TableDataSource(connection, "SELECT * FROM Items") });
            batch.Commands.Add(new SetVariable { Name = "file", Value = file });
            batch.Commands.AddRange(format.Commands);
            TestEnv.RunScript(batch);

            // A new step is enough here, because ReadBack only uses the step's list of sources.
            Assert.Equal(new[] { "Id|Name", "1|Ann", "2|Smith, Bob", "3|Cyril", "4|Dana", "5|Eve" }, ReadBack(new DataTransferStep(new JobViewModel()), "CsvFileSource", file));
        }

        [Fact]
        public void Job29_LocalDbTablesAreTransferredToOneDbfFileEach()
        {
            // A random suffix keeps the table names unique in the local database; the dot of the
            // random file name is removed so it can be part of a table name.
            var name = "Local" + Path.GetRandomFileName().Replace(".", "");
            using (var conn = LocalDbViewModel.Connect())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = string.Format("CREATE TABLE {0}A (Id INTEGER, Name TEXT); CREATE TABLE {0}B (Id INTEGER, Name TEXT); INSERT INTO {0}B VALUES (1, 'Ann'), (2, 'Smith, Bob')", name);
                cmd.ExecuteNonQuery();
            }
            var outFolder = Path.Combine(TestEnv.Folder, name);
            Directory.CreateDirectory(outFolder);
            var job = new JobViewModel();
            job.AddStep("DataTransfer");
            var step = (DataTransferStep)job.Steps.Last();
            // No files are added: this source reads the tables of the local database.
            step.SetSource("LocalDbSource");
            step.SetTarget("DbfTarget");
            ((FileTargetTablespaceModel)step.Target).OutputFolder = outFolder;

            TestEnv.RunScript(job.GenerateDbShellSafe(job.GenerateDbShell));

            var extension = ((FileTargetTablespaceModel)step.Target).Extension;
            // Each table goes to its own file named after the table; A has no rows, so only its
            // header comes back.
            Assert.Equal(new[] { "Id|Name" }, ReadBack(step, "DbfFileSource", Path.Combine(outFolder, name + "A." + extension)));
            Assert.Equal(new[] { "Id|Name", "1|Ann", "2|Smith, Bob" }, ReadBack(step, "DbfFileSource", Path.Combine(outFolder, name + "B." + extension)));
        }

        [Fact]
        public void Job29_ExcelSheetsAreListedAndTransferredByName()
        {
            var book = Path.Combine(TestEnv.Folder, "book.xlsx");
            using (var package = new ExcelPackage(new FileInfo(book)))
            {
                foreach (var name in new[] { "Customers", "Orders" })
                {
                    var sheet = package.Workbook.Worksheets.Add(name);
                    sheet.Cells["A1"].Value = "Id";
                    sheet.Cells["B1"].Value = "Name";
                    sheet.Cells["A2"].Value = 1;
                    sheet.Cells["B2"].Value = name;
                }
                package.Save();
            }
            var outFolder = Path.Combine(TestEnv.Folder, "outExcel");
            Directory.CreateDirectory(outFolder);
            var job = new JobViewModel();
            var step = Transfer(job, "ExcelFileSource", book, "CsvTarget", outFolder);

            // Each sheet is listed as workbook/sheet.
            Assert.Equal(new[] { "book.xlsx/Customers", "book.xlsx/Orders" }, step.Source.Items.Select(i => i.Name).ToArray());
            TestEnv.RunScript(job.GenerateDbShellSafe(job.GenerateDbShell));
            // Each sheet is written to a CSV file named after the sheet.
            Assert.Equal(new[] { "Id|Name", "1|Orders" }, ReadBack(step, "CsvFileSource", Path.Combine(outFolder, "Orders.csv")));
        }

        /// <summary>
        /// Runs a query on the item's database and returns the first two columns of each row joined
        /// by "|".
        /// </summary>
        static string[] Query(DatabaseProjectItem item, string sql)
        {
            var rows = new List<string>();
            using (var conn = SqliteDatabaseFactory.Instance.CreateConnection(item.FullConnectionString))
            using (var cmd = conn.CreateCommand())
            {
                conn.Open();
                cmd.CommandText = sql;
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                        rows.Add(reader[0] + "|" + reader[1]);
            }
            return rows.ToArray();
        }

        [Fact]
        public void Job28_SqlScriptStepRunsItsBatchesOnTheChosenProjectDatabase()
        {
            using (new TestProject())
            {
                var shop = TestProject.AddSqlite("shop");
                var job = new JobViewModel();
                job.AddStep("SqlScript");
                var step = (SqlScriptStep)job.Steps[0];
                step.DatabaseModel.Connection = shop;
                // GO splits the text into two batches, and both run on shop.
                step.Document.Text = "INSERT INTO Customers VALUES (3, 'Cyril')\nGO\nUPDATE Customers SET Name = 'Anna' WHERE Id = 1";

                TestEnv.RunScript(job.GenerateDbShellSafe(job.GenerateDbShell));

                Assert.Equal(new[] { "1|Anna", "2|Bob", "3|Cyril" }, Query(shop, "SELECT Id, Name FROM Customers ORDER BY Id"));
            }
        }

        [Fact]
        public void Job28_StepsWithoutADatabaseSayWhatIsMissing()
        {
            var job = new JobViewModel();
            job.AddStep("SqlScript");
            ((SqlScriptStep)job.Steps[0]).Document.Text = "SELECT 1";
            job.AddStep("DbShell");
            ((DbShellStep)job.Steps[1]).Document.Text = "<SetVariable xmlns='urn:dbshell-script' Name='x' Value='1' />";
            // LastError is cleared so the assert sees only the error from this call.
            TestEnv.Dialog.LastError = null;

            Assert.Null(job.GenerateDbShellSafe(job.GenerateDbShell));
            // LastError holds only the SQL script message, so the DbShell step with no database,
            // which only sets a variable, adds no error.
            Assert.Equal("Database of step SQL script is not defined", TestEnv.Dialog.LastError);
        }

        [Fact]
        public void Job28_DbShellStepTableWithoutConnectionIsInTheStepsDatabase()
        {
            using (new TestProject())
            {
                var shop = TestProject.AddSqlite("shop");
                var csv = Path.Combine(DatabaseProject.Instance.ProjectFolder, "people.csv");
                File.WriteAllLines(csv, new[] { "Id,Name", "1,Ann", "2,Bob" });
                var job = new JobViewModel();
                job.AddStep("DbShell");
                var step = (DbShellStep)job.Steps[0];
                step.DatabaseModel.Connection = shop;
                // The Table element names no connection, so the table is created in the step's
                // database shop. The CSV file was written to the project folder and is named
                // without a path.
                step.Document.Text = "<CopyTable xmlns='urn:dbshell-script'><CopyTable.Source><CsvFile Name='people.csv' /></CopyTable.Source>"
                    + "<CopyTable.Target><Table Name='People' /></CopyTable.Target></CopyTable>";

                TestEnv.RunScript(job.GenerateDbShellSafe(job.GenerateDbShell));

                Assert.Equal(new[] { "1|Ann", "2|Bob" }, Query(shop, "SELECT Id, Name FROM People ORDER BY Id"));
            }
        }

        [Fact]
        public async Task Job28_TableDroppedByASqlScriptStepIsCreatedAgainByALaterTransfer()
        {
            using (new TestProject())
            {
                var shop = TestProject.AddSqlite("shop", "CREATE TABLE people (Id INTEGER, Name TEXT)");
                // Switch makes shop current, so its structure already has people when the job
                // drops it and the transfer creates it again.
                await DatabaseConnection.Switch(shop);
                var job = new JobViewModel();
                job.AddStep("SqlScript");
                var script = (SqlScriptStep)job.Steps[0];
                script.DatabaseModel.Connection = shop;
                script.Document.Text = "DROP TABLE people";
                var csv = Path.Combine(DatabaseProject.Instance.ProjectFolder, "people.csv");
                File.WriteAllLines(csv, new[] { "Id,Name", "1,Ann", "2,Bob" });
                job.AddStep("DataTransfer");
                var step = (DataTransferStep)job.Steps[1];
                step.SetSource("CsvFileSource");
                step.Source.AddFiles(new[] { csv });
                step.SetTarget("TableTarget");
                ((TableTargetTablespace)step.Target).DatabaseModel.Connection = shop;

                TestEnv.RunScript(job.GenerateDbShellSafe(job.GenerateDbShell));

                Assert.Equal(new[] { "1|Ann", "2|Bob" }, Query(shop, "SELECT Id, Name FROM people ORDER BY Id"));
            }
        }

        [Fact]
        public void JobWithoutSourceOrTargetReportsErrorsAndDoesNotRun()
        {
            var job = new JobViewModel();
            job.AddStep("DataTransfer");
            TestEnv.Dialog.LastError = null;

            Assert.Null(job.GenerateDbShellSafe(job.GenerateDbShell));
            // The missing source and the missing target are both reported in the same message.
            Assert.Contains("Source of step Data transfer is not defined", TestEnv.Dialog.LastError);
            Assert.Contains("Target of step Data transfer is not defined", TestEnv.Dialog.LastError);
            Assert.False(job.ExecuteJobEnabled());
        }

        [Fact]
        public void UnknownStepTypesAreSkippedWhenLoading()
        {
            var job = new JobViewModel();
            // The unknown step type is skipped, and the SqlScript step after it still loads.
            job.SetEditorText("<Job><Step Type='Mystery' /><Step Type='SqlScript'><Sql>SELECT 1</Sql></Step></Job>");

            Assert.IsType<SqlScriptStep>(job.Steps.Single());
            Assert.Null(JobStep.CreateStep("Mystery", job));
        }

        /// <summary>
        /// The extension is added only when the name has none. An empty folder gives the bare name,
        /// and an empty name gives an empty result.
        /// </summary>
        [Theory]
        [InlineData("/out", "a", "/out/a.csv")]
        [InlineData("/out", "a.txt", "/out/a.txt")]
        [InlineData("", "a", "a.csv")]
        [InlineData("/out", "", "")]
        public void OutputFileNamesGetTheTargetExtensionAndFolder(string folder, string name, string expected)
        {
            var job = new JobViewModel();
            job.AddStep("DataTransfer");
            var step = (DataTransferStep)job.Steps[0];
            step.SetTarget("CsvTarget");
            var target = (FileTargetTablespaceModel)step.Target;
            target.OutputFolder = folder;

            Assert.Equal(expected, target.GetOutputFileName(name));
        }

        [Fact]
        public void MappingWithoutOutputNameIsAnError()
        {
            var job = new JobViewModel();
            job.AddStep("DataTransfer");
            var step = (DataTransferStep)job.Steps[0];
            step.SetTarget("CsvTarget");
            var errors = new JobErrorList();

            // With no output name the target is not created, and the error is added to the list.
            Assert.Null(step.Target.CreateDbShelTarget(new DataTransferMapping { InputName = "in.csv" }, errors, new CopyTable()));
            Assert.Equal("Output name not defined for input in.csv", errors.Single());
        }

        [Fact]
        public void Job31_StoppedProcessReportsCancelingAndEndsWithoutCopying()
        {
            var csv = Path.Combine(TestEnv.Folder, "people31.csv");
            File.WriteAllLines(csv, new[] { "Id,Name", "1,Ann", "2,Bob" });
            var script = new DbshViewModel();
            script.Document.Text = "<CopyTable xmlns='urn:dbshell-script'><CopyTable.Source><CsvFile Name='people31.csv' /></CopyTable.Source>"
                + "<CopyTable.Target><Table Name='Copied31' /></CopyTable.Target></CopyTable>";
            // The write lock this connection holds keeps the script waiting to create its table until it closes.
            var holder = new SqliteConnection("Data Source=" + TestEnv.DbFile + ";Pooling=False");
            try
            {
                holder.Open();
                // BEGIN IMMEDIATE takes SQLite's write lock at once and holds it until the
                // connection closes.
                new SqliteCommand("BEGIN IMMEDIATE", holder).ExecuteNonQuery();
                // The command runs on the UI thread, and the new process is the last one in the
                // Processes tool.
                TestEnv.OnUi(() => script.RunCommand.Execute(null));
                var process = ((ProcessesViewModel)MainWindowModel.Instance.ToolsByName["Processes"]).Processes.Last();
                TestProject.WaitFor(() => process.StopExecutionEnabled());
                // Stop is enabled before the script's thread runs; a stop before it starts ends the run at once.
                System.Threading.Thread.Sleep(500);

                process.StopExecutionCommand.Execute(null);

                // While the script is blocked, the process shows Canceling and Stop is turned off.
                Assert.Equal("Canceling", process.StatusText);
                Assert.False(process.StopExecutionEnabled());
                // Releasing the lock lets the script go on, notice the stop and end with Error
                // before copying any row.
                holder.Close();
                TestProject.WaitFor(() => process.StatusText != "Canceling");
                Assert.Equal("Error", process.StatusText);
                Assert.Equal(0L, TestEnv.Exec("SELECT count(*) FROM Copied31"));
                // A Stop click queued before the finish re-checked the command does nothing.
                process.StopExecutionCommand.Execute(null);
                Assert.Equal("Error", process.StatusText);
            }
            finally
            {
                // The finally block releases the lock and removes the CSV file and any copied
                // table, even when an assert fails.
                holder.Dispose();
                File.Delete(csv);
                TestEnv.Exec("DROP TABLE IF EXISTS Copied31");
            }
        }
    }
}
