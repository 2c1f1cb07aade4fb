/*
 * A target tablespace that writes dBase files. It supplies the "dbf" extension, which the base
 * class appends to output names that have no dot. It also supplies a DbfFile for each resolved
 * output path.
 */
using DbShell.Common;
using DbShell.Core;
using DbShell.Core.Utility;
using DbShell.Dbf;

namespace TeldaVan.Core.Jobs
{
    public class DbfFileTargetTablespace : FileTargetTablespaceModel
    {
        public DbfFileTargetTablespace(DataTransferStep dataTransfer) : base(dataTransfer)
        {
        }

        public override string ToString()
        {
            return "DBF file(s)";
        }

        public override string DialogFilter
        {
            get { return "dBase Files (*.dbf)|*.dbf"; }
        }

        public override string TypeName
        {
            get { return "DbfTarget"; }
        }

        /// <summary>
        /// Receives a path already resolved by the base class from the mapping's output name and
        /// the output folder.
        /// </summary>
        public override ITabularDataTarget CreateDbShelTarget(string fileName)
        {
            return new DbfFile() { Name = fileName};
        }

        public override string Extension
        {
            get { return "dbf"; }
        }

        public override string InfoText
        {
            get { return "dBase file or directory with DBF files in case of multiple table export"; }
        }
    }
}
