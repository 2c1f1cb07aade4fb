/*
 * A source tablespace that reads one or more CSV files. Each file path becomes a DbShell CsvFile
 * whose format comes from a shared CsvFileProperties instance. Editing any CSV option refreshes
 * the tablespace and marks the job as modified.
 */
using System.ComponentModel;
using DbShell.Common;
using DbShell.Core;
using DbShell.Core.Utility;
using DbShell.Driver.Common.Utility;

namespace TeldaVan.Core.Jobs
{
    public class CsvFileSourceTablespace : FileSourceTablespaceModel
    {

        [XmlSubElem]
        public CsvFileProperties CsvProps { get; private set; }
        
        public override string ToString()
        {
            return "CSV file(s)";
        }

        /// <summary>
        /// The properties object is created here and never replaced, because the setter is private,
        /// so the single subscription stays valid for the object's lifetime.
        /// </summary>
        public CsvFileSourceTablespace(DataTransferStep dataTransfer) : base(dataTransfer)
        {
            CsvProps = new CsvFileProperties();
            CsvProps.PropertyChanged += CsvProps_PropertyChanged;
        }

        /// <summary>
        /// Passing true to NotifyChangedTablespace refreshes the tablespace, since format options
        /// such as the delimiter or headers change how the files read.
        /// </summary>
        private void CsvProps_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyChangedTablespace(true);
            DataTransfer.Job.Modify();
        }

        public override string DialogFilter
        {
            get { return "CSV files (.csv)|*.csv"; }
        }

        public override string TypeName
        {
            get { return "CsvFileSource"; }
        }

        public override string Summary
        {
            get
            {
                // One file is named in the summary. Any other count, including zero, is shown as a
                // number, for example "3 CSV files" or "0 CSV files".
                if (Files.Count == 1)
                    return "CSV file: " + Files[0].FileName;
                return Files.Count + " CSV files";
            }
        }

        /// <summary>
        /// Every file gets the same CSV options, because all of them come from this tablespace's
        /// single CsvProps.
        /// </summary>
        public override ITabularDataSource CreateDbShellSource(string fileName)
        {
            CsvFile file = new CsvFile() {Name = fileName};
            CsvProps.FillCsvFileProps(file);
            return file;
        }

        public override string InfoText
        {
            get { return "One or more CSV files"; }
        }

        public override object Settings
        {
            get { return CsvProps; }
        }
    }
}
