/*
 * Provides data transfer targets that write each mapped input into a database table named by the
 * mapping's output name. The general target uses the database chosen in the step; the local
 * variant always writes to the local SQLite database file. Both give an error and no target when
 * the output name or connection is missing.
 */
using System.IO;
using DbShell.Common;
using DbShell.Core;
using DbShell.Driver.Common.Utility;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.LocalDb;

namespace TeldaVan.Core.Jobs
{
    // Each input goes to the table of the mapping's output name in the chosen database; a missing table is created.
    public class TableTargetTablespace : DataTransferTablespaceModel
    {
        public TableTargetTablespace(DataTransferStep dataTransfer) : base(dataTransfer)
        {
            DatabaseModel = new DatabaseChooserModel();
            // Choosing another database marks the whole job modified.
            DatabaseModel.DatabaseChanged += () => DataTransfer.Job.Modify();
        }

        [XmlSubElem("Database")]
        public DatabaseChooserModel DatabaseModel { get; private set; }

        public override string ToString() => "Database table(s)";
        public override string TypeName => "TableTarget";
        public override string InfoText => "Table in the chosen database, or one table for each input";

        /// <summary>
        /// Overridden by the local variant to point at the local database instead of the chooser.
        /// </summary>
        protected virtual string GetDbShellConnection() => DatabaseModel.GetDbShellConnection();

        /// <summary>
        /// Errors are added to the job's list and null returned, so the job is not run while any
        /// mapping lacks an output name or the database is unset.
        /// </summary>
        public override ITabularDataTarget CreateDbShelTarget(DataTransferMapping map, JobErrorList errors, CopyTable copy)
        {
            if (string.IsNullOrEmpty(map.OutputName))
            {
                errors.Add(string.Format("Output name not defined for input {0}", map.InputName));
                return null;
            }
            var connection = GetDbShellConnection();
            if (connection == null)
            {
                errors.Add("Target database of step " + DataTransfer + " is not defined");
                return null;
            }
            return new Table { Connection = connection, Name = map.OutputName };
        }
    }

    public class LocalDbTargetTablespace : TableTargetTablespace
    {
        public LocalDbTargetTablespace(DataTransferStep dataTransfer) : base(dataTransfer)
        {
        }

        public override string ToString() => "Local database";
        public override string TypeName => "LocalDbTarget";
        public override string InfoText => "Table in the local database, listed by the local storage tool";

        /// <summary>
        /// Creates the folder of the local database file first, so the folder exists before the
        /// connection is used; an existing folder is left as it is.
        /// </summary>
        protected override string GetDbShellConnection()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LocalDbViewModel.FileName));
            return "sqlite://" + LocalDbViewModel.ConnectionString;
        }
    }
}
