/*
 * Base for the steps of a job. Each subclass names its type, supplies a default display name and
 * turns itself into a runnable script through GenerateDbShell. CreateStep maps a type name to a
 * concrete step; SaveToXml writes that name as the Type attribute, and CreateFromXml reads it back
 * to pick the class. Changing Name or IsChecked marks the owning job as modified, and
 * RunStepCommand runs this single step through the job.
 */
using TeldaVan.Core.Utility;
using Microsoft.Win32;
using System;
using DbShell.Core;
using DbShell.Core.ConnectionProviders;
using DbShell.Core.Scripting;
using DbShell.Driver;
using DbShell.Common;
using DbShell.Driver.Common;
using DbShell.Driver.Common.Interface;
using DbShell.Driver.Common.RawNode;
using DbShell.Driver.Common.Structure;
using DbShell.Driver.Common.Utility;
using DbShell.Driver.Sqlite;
using System.Xml.Serialization;
using DbShell.Driver.Common.ProxyConnection;
using DbShell.Driver.Common.DataTransfer;
using DbShell.Driver.SqlServer;
using System.Xml;
using TeldaVan.Core.ContentModels;
using System.Windows.Input;
using DbShell.Core.Utility;

namespace TeldaVan.Core.Jobs
{
    public abstract class JobStep: ViewModelBase
    {
        public readonly JobViewModel Job;
        private string _name;

        public abstract DbShell.Common.IRunnable GenerateDbShell(JobErrorList errors);

        public abstract string GetDefaultName();

        public ICommand RunStepCommand { get; private set; }

        private bool _isChecked = true;

        protected JobStep(JobViewModel job)
        {
            this.Job = job;
            // The predicate allows the command only when the step reports itself correct and the
            // job allows execution.
            this.RunStepCommand = new RelayCommand((p) => this.RunStep(), (p) => this.GetStepIsCorrect() && this.Job.ExecuteJobEnabled());
        }

        public virtual void SaveToXml(System.Xml.XmlElement xml)
        {
            xml.SetAttribute("Type", this.TypeName);
        }

        public virtual bool GetStepIsCorrect()
        {
            return true;
        }
        
        /// <summary>
        /// Unknown step names return null, so callers must handle a null step.
        /// </summary>
        public static JobStep CreateStep(string stepName, JobViewModel job)
        {
            switch (stepName)
            {
                case "SqlScript":
                    return new SqlScriptStep(job);
                case "DataTransfer":
                    return new DataTransferStep(job);
                case "DbShell":
                    return new DbShellStep(job);
                case "ImportRelatedData":
                    return new ImportRelatedDataStep(job);
            }

            return null;
        }

        /// <summary>
        /// Only the Type attribute is read here; LoadFromXml is a separate call.
        /// </summary>
        public static JobStep CreateFromXml(System.Xml.XmlElement xml, JobViewModel job)
        {
            return CreateStep(xml.GetAttribute("Type"), job);
        }

        public virtual void LoadFromXml(System.Xml.XmlElement xm)
        {
        }

        /// <summary>
        /// Get name of step's image, if step has some defined
        /// </summary>
        public virtual string StepImage { get { return null; } }

        /// <summary>
        /// Falls back to the subclass's default name when no Name is set, and DisplayName exposes
        /// this text.
        /// </summary>
        public override string ToString()
        {
            return this.Name ?? this.GetDefaultName();
        }

        public abstract string TypeName { get; }

        /// <summary>
        /// Setting Name also raises DisplayName, because DisplayName is derived from Name through
        /// ToString.
        /// </summary>
        [XmlElem]
        public string Name { get { return _name; } set { _name = value; Job.Modify(); NotifyChanged("Name"); NotifyChanged("DisplayName"); } }

        /// <summary>
        /// Indicates wheter step should be performed or not
        /// </summary>
        [XmlElem]
        public bool IsChecked { get { return _isChecked; } set { _isChecked = value; Job.Modify(); NotifyChanged("IsChecked"); } }

        public string DisplayName { get { return this.ToString(); } }

        protected void RunStep()
        {
            // The step passes its own generator to the job. A null result stops the run before
            // anything executes.
            IRunnable runnable = Job.GenerateDbShellSafe(this.GenerateDbShell);

            if (runnable == null)
                return;

            Job.ExecuteJob(runnable);
        }
    }
}
