using System.IO;
using System.Linq;
using DbShell.Core;
using TeldaVan.Core.Jobs;
using Xunit;

namespace TeldaVan.Tests
{
    [Collection("Core")]
    public class JobsTests
    {
        public JobsTests() => TestEnv.Init();

        static DataTransferStep CsvTransfer(JobViewModel job, string outFolder, params string[] csvLines)
        {
            var input = Path.Combine(TestEnv.Folder, Path.GetRandomFileName() + ".csv");
            File.WriteAllLines(input, csvLines);
            job.AddStep("DataTransfer");
            var step = (DataTransferStep)job.Steps.Last();
            step.SetSource("CsvFileSource");
            step.Source.AddFiles(new[] { input });
            step.SetTarget("CsvTarget");
            ((FileTargetTablespaceModel)step.Target).OutputFolder = outFolder;
            return step;
        }

        [Fact]
        public void Job28_JobStepsSaveAndReloadInOrderWithTheirSettings()
        {
            var job = new JobViewModel();
            job.AddStep("SqlScript");
            ((SqlScriptStep)job.Steps[0]).Document.Text = "DELETE FROM Orders";
            job.Steps[0].Name = "Clean";
            CsvTransfer(job, TestEnv.Folder, "Id,Name", "1,Ann").IsChecked = false;
            job.AddStep("DbShell");

            var loaded = new JobViewModel();
            loaded.SetEditorText(job.GetEditorText());

            Assert.Equal(new[] { "SqlScript", "DataTransfer", "DbShell" }, loaded.Steps.Select(s => s.TypeName).ToArray());
            Assert.Equal("Clean", loaded.Steps[0].DisplayName);
            Assert.Equal("DELETE FROM Orders", ((SqlScriptStep)loaded.Steps[0]).Document.Text);
            Assert.False(loaded.Steps[1].IsChecked);
            Assert.Single(((DataTransferStep)loaded.Steps[1]).Mappings);
            Assert.False(loaded.IsModified);
        }

        [Fact]
        public void Job29_DataTransferCopiesCsvRowsIntoTheTargetFile()
        {
            var outFolder = Path.Combine(TestEnv.Folder, "out29");
            Directory.CreateDirectory(outFolder);
            var job = new JobViewModel();
            CsvTransfer(job, outFolder, "Id,Name", "1,Ann", "2,Bob");

            var runnable = job.GenerateDbShellSafe(job.GenerateDbShell);
            TestEnv.RunScript(runnable);

            var lines = File.ReadAllLines(Path.Combine(outFolder, "data.csv"));
            Assert.Equal(new[] { "Id,Name", "1,Ann", "2,Bob" }, lines.Select(l => l.Replace("\"", "")).ToArray());
        }

        [Fact]
        public void JobWithoutSourceOrTargetReportsErrorsAndDoesNotRun()
        {
            var job = new JobViewModel();
            job.AddStep("DataTransfer");
            TestEnv.Dialog.LastError = null;

            Assert.Null(job.GenerateDbShellSafe(job.GenerateDbShell));
            Assert.Contains("Source of step Data transfer is not defined", TestEnv.Dialog.LastError);
            Assert.Contains("Target of step Data transfer is not defined", TestEnv.Dialog.LastError);
            Assert.False(job.ExecuteJobEnabled());
        }

        [Fact]
        public void UnknownStepTypesAreSkippedWhenLoading()
        {
            var job = new JobViewModel();
            job.SetEditorText("<Job><Step Type='Mystery' /><Step Type='SqlScript'><Sql>SELECT 1</Sql></Step></Job>");

            Assert.IsType<SqlScriptStep>(job.Steps.Single());
            Assert.Null(JobStep.CreateStep("Mystery", job));
        }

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

            Assert.Null(step.Target.CreateDbShelTarget(new DataTransferMapping { InputName = "in.csv" }, errors, new CopyTable()));
            Assert.Equal("Output name not defined for input in.csv", errors.Single());
        }
    }
}
