/*
 * A target tablespace that writes CSV files. It builds a DbShell CsvFile for each resolved output
 * path and formats it with its own CsvFileProperties. Option edits only mark the job as modified,
 * and the file extension "csv" is applied by the base class when it builds output paths.
 */
using TeldaVan.Core.Utility;
using DbShell.Common;
using DbShell.Core;
using DbShell.Core.Utility;
using DbShell.Driver.Common.Utility;

namespace TeldaVan.Core.Jobs
{
    public class CsvFileTargetTablespace : FileTargetTablespaceModel
    {
        [XmlSubElem]
        public CsvFileProperties CsvProps { get; private set; }

        public CsvFileTargetTablespace(DataTransferStep dataTransfer) : base(dataTransfer)
        {
            CsvProps = new CsvFileProperties();
            CsvProps.PropertyChanged += CsvProps_PropertyChanged;
        }

        /// <summary>
        /// Unlike the CSV source, this does not refresh the tablespace, because the target's
        /// structure does not depend on the CSV options.
        /// </summary>
        private void CsvProps_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            DataTransfer.Job.Modify();
        }

        /// <summary>
        /// Returns the options object as the settings for this target. The base class returns null
        /// for targets without options.
        /// </summary>
        public override object Settings
        {
            get { return CsvProps; }
        }

        public override string ToString()
        {
            return "CSV file(s)";
        }

        public override string DialogFilter
        {
            get { return "CSV Files (*.csv)|*.csv"; }
        }

        public override string TypeName
        {
            get { return "CsvTarget"; }
        }

        public override string Extension
        {
            get { return "csv"; }
        }

        public override string InfoText
        {
            get { return "CSV file or directory with CSV files in case of multiple table export"; }
        }

        /// <summary>
        /// Name is set after FillCsvFileProps. The fill does not touch Name, so the path given here
        /// is the one the target keeps.
        /// </summary>
        public override ITabularDataTarget CreateDbShelTarget(string fileName)
        {
            var csv = new CsvFile();
            CsvProps.FillCsvFileProps(csv);
            csv.Name = fileName;
            return csv;
        }
    }
}
