/*
 * Holds the job document model: an ordered list of steps that is edited, saved as XML text and
 * turned into one DbShell batch to run. Steps are created by type name from the editor or from the
 * XML, and every step change marks the document modified. Running collects errors from all checked
 * steps first and starts the batch only when no error was found. The file also defines the SQL
 * script step and the runnable that executes its script batch by batch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Xml;
using DbShell.Common;
using DbShell.Core;
using DbShell.Core.ConnectionProviders;
using DbShell.Core.Utility;
using DbShell.Driver.Common.Utility;
using ICSharpCode.AvalonEdit.Document;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Project;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.Jobs
{
    /// <summary>
    /// Error messages gathered while steps are turned into runnables.
    /// </summary>
    public class JobErrorList : List<string>
    {
    }

    public class JobProjectItem : ContentBasedProjectItem
    {
        public JobProjectItem(DatabaseProject project) : base(project)
        {
        }

        public override string Extension => "djob";
    }

    /// <summary>
    /// Job document: ordered steps saved as XML, each with its Type attribute.
    /// </summary>
    public class JobViewModel : TextFileViewModel
    {
        public JobViewModel()
        {
            // The command is enabled while at least one checked step reports itself correct.
            ExecuteJobCommand = new RelayCommand(p => RunJob(), p => ExecuteJobEnabled());
        }

        public ObservableCollection<JobStep> Steps { get; } = new ObservableCollection<JobStep>();
        public ICommand ExecuteJobCommand { get; private set; }
        public ICommand RunCommand => ExecuteJobCommand;

        public override string Extension => "djob";
        public override string GeneratedPrefix => "Job";
        protected override string DialogFilter => "Jobs (*.djob)|*.djob";
        public override string Image => "/Images/jobsmall.png";
        protected override ContentBasedProjectItem CreateProjectItem() => new JobProjectItem(DatabaseProject.Instance);

        public void AddStep(string typeName)
        {
            Steps.Add(JobStep.CreateStep(typeName, this));
            Modify();
        }

        public void RemoveStep(JobStep step)
        {
            Steps.Remove(step);
            Modify();
        }

        /// <summary>
        /// A checked but incomplete step does not disable the command when another checked step is
        /// correct.
        /// </summary>
        public bool ExecuteJobEnabled() => Steps.Any(s => s.IsChecked && s.GetStepIsCorrect());

        /// <summary>
        /// Unchecked steps are skipped, and steps that report an error and give null are left out,
        /// so a batch is returned even when errors were added.
        /// </summary>
        public IRunnable GenerateDbShell(JobErrorList errors)
        {
            var batch = new Batch();
            foreach (var step in Steps.Where(s => s.IsChecked))
            {
                var cmd = step.GenerateDbShell(errors);
                if (cmd != null)
                    batch.Commands.Add(cmd);
            }
            return batch;
        }

        /// <summary>
        /// Errors collected or thrown while generating are shown to the user and give null.
        /// </summary>
        public IRunnable GenerateDbShellSafe(Func<JobErrorList, IRunnable> generate)
        {
            var errors = new JobErrorList();
            IRunnable res = null;
            try
            {
                res = generate(errors);
            }
            catch (Exception err)
            {
                errors.Add(err.Message);
            }
            if (errors.Count == 0)
                return res;
            Injecting.Dialog.Error(String.Join(Environment.NewLine, errors));
            return null;
        }

        /// <summary>
        /// Nothing runs when generation gave null.
        /// </summary>
        void RunJob()
        {
            var runnable = GenerateDbShellSafe(GenerateDbShell);
            if (runnable != null)
                ExecuteJob(runnable);
        }

        public void ExecuteJob(IRunnable runnable)
        {
            MainWindowModel.Instance.RunProcess(runnable, HeaderText);
        }

        /// <summary>
        /// Steps are written in list order as Step elements under a Job root, which SetEditorText
        /// reads back in the same order.
        /// </summary>
        public override string GetEditorText()
        {
            var doc = XmlTool.CreateDocument("Job");
            foreach (var step in Steps)
                step.SaveToXml(XmlTool.AddChild(doc.DocumentElement, "Step"));
            return doc.OuterXml;
        }

        /// <summary>
        /// The step list is cleared before parsing, so text that is not valid XML leaves the job
        /// with no steps.
        /// </summary>
        public override void SetEditorText(string value)
        {
            Steps.Clear();
            var doc = new XmlDocument();
            doc.LoadXml(value);
            foreach (XmlElement xml in doc.DocumentElement.SelectNodes("Step"))
            {
                var step = JobStep.CreateFromXml(xml, this);
                // Elements that CreateFromXml cannot turn into a step are skipped.
                if (step == null) continue;
                step.LoadFromXml(xml);
                Steps.Add(step);
            }
            // Loading sets step values that raise Modify, such as a script text; marking the
            // document unmodified afterwards keeps a freshly loaded job clean.
            Unmodify();
        }
    }

    /// <summary>
    /// Runs SQL text on the given connection, batch by batch between GO lines.
    /// </summary>
    public class RunSqlScript : RunnableBase
    {
        public string Connection { get; set; }
        public string Script { get; set; }

        protected override void DoRun(IShellContext context)
        {
            using (var conn = ConnectionProvider.FromString(context.Replace(Connection)).Connect())
            {
                // Splits on lines holding only GO in any case, with optional surrounding
                // whitespace: "create table a(x int)\nGO\ninsert into a values(1)" gives two
                // commands. Blank parts are dropped.
                foreach (var part in Regex.Split(Script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Where(x => x.Trim() != ""))
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = part;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            // The script may have changed the structure: later elements analyse the connection anew.
            context.PutDatabaseInfoCache(context.Replace(Connection), null);
            context.Info("SQL script executed");
        }
    }

    public class SqlScriptStep : JobStep
    {
        public SqlScriptStep(JobViewModel job) : base(job)
        {
            DatabaseModel = new DatabaseChooserModel();
            DatabaseModel.DatabaseChanged += () => Job.Modify();
            Document = new TextDocument();
            // Editing the script text marks the job modified.
            Document.TextChanged += (s, e) => Job.Modify();
        }

        public TextDocument Document { get; private set; }

        [XmlSubElem("Database")]
        public DatabaseChooserModel DatabaseModel { get; private set; }

        public override string TypeName => "SqlScript";
        public override string GetDefaultName() => "SQL script";
        public override string StepImage => "/Images/runsmall.png";
        public override bool GetStepIsCorrect() => !String.IsNullOrWhiteSpace(Document.Text);

        /// <summary>
        /// The script is checked before the database, so only the first problem found is reported.
        /// </summary>
        public override IRunnable GenerateDbShell(JobErrorList errors)
        {
            if (!GetStepIsCorrect())
            {
                errors.Add("SQL script of step " + this + " is empty");
                return null;
            }
            if (DatabaseModel.Connection == null)
            {
                errors.Add("Database of step " + this + " is not defined");
                return null;
            }
            return new RunSqlScript { Connection = DatabaseModel.GetDbShellConnection(), Script = Document.Text };
        }

        public override void SaveToXml(XmlElement xml)
        {
            base.SaveToXml(xml);
            XmlTool.SavePropertiesCore(this, xml);
            // The script text is saved in its own Sql child element, next to the attributed
            // properties.
            XmlTool.AddChild(xml, "Sql").InnerText = Document.Text;
        }

        public override void LoadFromXml(XmlElement xml)
        {
            base.LoadFromXml(xml);
            XmlTool.LoadPropertiesCore(this, xml);
            // A missing Sql element leaves the current document text as it is.
            var code = XmlTool.FindElement(xml, "Sql");
            if (code != null)
                Document.Text = code.InnerText;
        }
    }
}
