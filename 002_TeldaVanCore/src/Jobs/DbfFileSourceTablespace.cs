/*
 * A source tablespace that reads one or more dBase files. Each path is wrapped directly in a
 * DbShell DbfFile, and there are no format options to configure.
 */
using DbShell.Common;
using DbShell.Core;
using DbShell.Core.Utility;
using DbShell.Dbf;

namespace TeldaVan.Core.Jobs
{
    public class DbfFileSourceTablespace : FileSourceTablespaceModel
    {
        public override string ToString()
        {
            return "DBF file(s)";
        }

        public DbfFileSourceTablespace(DataTransferStep dataTransfer)
            : base(dataTransfer)
        {
            
        }

        public override string DialogFilter
        {
            get { return "dBase files (.dbf)|*.dbf"; }
        }

        public override string TypeName
        {
            get { return "DbfFileSource"; }
        }

        /// <summary>
        /// Uses the same wording rule as the other file sources. Exactly one file is named, and any
        /// other count, zero included, is shown as a number.
        /// </summary>
        public override string Summary
        {
            get 
            {
                if (Files.Count == 1)
                    return "DBF file: " + Files[0].FileName;
                return Files.Count + " DBF files";
            }
        }

        /// <summary>
        /// Only the name is set, so any DBF reading behaviour comes from DbfFile's own defaults.
        /// </summary>
        public override ITabularDataSource CreateDbShellSource(string fileName)
        {
            DbfFile file = new DbfFile() { Name = fileName };
            return file;
        }

        public override string InfoText
        {
            get { return "One or more dBase (DBF) files"; }
        }
    }
}
