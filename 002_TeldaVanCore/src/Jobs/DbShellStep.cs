/*
 * A job step that runs a DbShell script typed by the user against a chosen database. The script
 * text lives in an AvalonEdit TextDocument. Edits to the text or to the database choice mark the
 * job as modified. At generation time the text is parsed into a command and wrapped in a Batch
 * bound to the chosen connection. Persistence stores the script as the inner text of a "DbShell"
 * child element, next to the properties saved by XmlTool.
 */
using System;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.Utility;
using DbShell.Common;
using DbShell.Core;
using DbShell.Core.Runtime;
using DbShell.Driver.Common.Utility;
using System.Xml.Schema;
using System.Xml;

namespace TeldaVan.Core.Jobs
{
    public class DbShellStep : JobStep
    {

        public TextDocument Document { get; private set; }

        [XmlSubElem("Database")]
        public DatabaseChooserModel DatabaseModel { get; private set; }

        public DbShellStep(JobViewModel job) : base(job)
        {
            DatabaseModel = new DatabaseChooserModel();
            DatabaseModel.DatabaseChanged += DatabaseModel_DatabaseChanged;
            Document = new TextDocument();
            Document.TextChanged += Document_TextChanged;
        }

        private void DatabaseModel_DatabaseChanged()
        {
            Job.Modify();
        }

        void Document_TextChanged(object sender, EventArgs e)
        {
            Job.Modify();
        }

        /// <summary>
        /// Any failure while parsing the text, or while casting the result to IRunnable, is
        /// rethrown as a plain Exception. Its message is "DBSH-00000 Error loading DbShell step: "
        /// followed by the original message, so only that text survives.
        /// </summary>
        public override IRunnable GenerateDbShell(JobErrorList errors)
        {
            var batch = new Batch() {Connection = DatabaseModel.GetDbShellConnection()};
            try
            {

                var cmd = ShellLoader.LoadString(Document.Text);
                batch.Commands.Add((IRunnable)cmd);
            } catch(Exception ex)
            {
                throw new Exception("DBSH-00000 Error loading DbShell step: " + ex.Message);
            }
            return batch;
        }

        public override string GetDefaultName()
        {
            return "DbShell";
        }

        /// <summary>
        /// The base is saved first, then the marked properties such as the database model, and then
        /// the script is added as its own child element.
        /// </summary>
        public override void SaveToXml(XmlElement xml)
        {
            base.SaveToXml(xml);
            XmlTool.SavePropertiesCore(this, xml);
            XmlTool.AddChild(xml, "DbShell").InnerText = Document.Text;
        }

        public override string TypeName
        {
            get { return "DbShell";  }
        }

        /// <summary>
        /// Loading mirrors SaveToXml. If no "DbShell" element exists, the document keeps the text
        /// it already had, so an older or partial XML leaves the editor unchanged.
        /// </summary>
        public override void LoadFromXml(XmlElement xml)
        {
            base.LoadFromXml(xml);
            XmlTool.LoadPropertiesCore(this, xml);
            XmlElement code = XmlTool.FindElement(xml, "DbShell");
            if(code != null)
                Document.Text = code.InnerText;
        }

        public override string StepImage
        {
            get { return "/Images/jobsmall.png"; }
        }
    }
}
