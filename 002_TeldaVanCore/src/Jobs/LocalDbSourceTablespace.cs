/*
 * Presents the local SQLite database as a data transfer source with a single input file, the local
 * database file. Analysing that file lists its tables, each becoming one tablespace item that
 * carries its structure. At run time each item becomes a DbShell table reading that table over a
 * SQLite connection.
 */
using System.Collections.Generic;
using System.Linq;
using DbShell.Common;
using DbShell.Core;
using DbShell.Driver.Sqlite;
using TeldaVan.Core.LocalDb;

namespace TeldaVan.Core.Jobs
{
    // Every table of the local database is one input, read from the database when the job runs.
    public class LocalDbSourceTablespace : FileSourceTablespaceModel
    {
        public LocalDbSourceTablespace(DataTransferStep dataTransfer) : base(dataTransfer)
        {
        }

        public override string ToString() => "Local database";
        public override string TypeName => "LocalDbSource";
        public override string InfoText => "Tables of the local database, listed by the local storage tool";
        public override string DialogFilter => null;
        public override string Summary => Items.Count + " local tables";
        public override object Settings => this;
        protected override IEnumerable<FileSourceItem> InputFiles => new[] { new FileSourceItem(LocalDbViewModel.FileName) };

        public override List<TablespaceItem> AnalyseInputFile(FileSourceItem item)
        {
            // The connection is open only while the structure is read.
            using (var conn = LocalDbViewModel.Connect())
                return SqliteDatabaseFactory.Instance.AnalyseDatabase(conn).Tables.Select(t => new TablespaceItem(DataTransfer)
                {
                    Name = t.FullName.Name, SimpleName = t.FullName.Name, Image = "/Images/tablesmall.png", SourceItem = item, Structure = t
                }).ToList();
        }

        /// <summary>
        /// Reads by the item's name, which is set to the bare table name without schema.
        /// </summary>
        public override ITabularDataSource CreateDbShellSource(TablespaceItem item) =>
            new Table { Connection = "sqlite://" + LocalDbViewModel.ConnectionString, Name = item.Name };
    }
}
