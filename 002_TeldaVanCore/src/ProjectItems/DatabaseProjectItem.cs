/*
 * A connection item, kept as a .con file, whose only saved property is the connection string;
 * everything else is derived from it on each access.
 */
using DbShell.Driver.Common.Utility;
using TeldaVan.Core.Project;

namespace TeldaVan.Core.ProjectItems
{
    public class DatabaseProjectItem : ProjectItemBase
    {
        public DatabaseProjectItem(DatabaseProject project)
            : base(project)
        {
        }

        public override string Extension => "con";

        [XmlElem]
        public string ConnectionString { get; set; }

        /// <summary>
        /// Parsed again on every read; a null string is parsed as empty.
        /// </summary>
        public StoredConnection Stored => StoredConnection.Parse(ConnectionString ?? "");

        /// <summary>
        /// Rebuilt through StoredConnection, so equal settings written in different forms give the
        /// same string, which IsCurrentConnection compares.
        /// </summary>
        public string FullConnectionString => Stored.ConnectionString;

        public string ServerItemName => Name;

        public string DatabaseName => Stored.Database;

        public string UserFriendlyName
        {
            get
            {
                var stored = Stored;
                // Server "srv" with database "sales" gives "srv - sales"; without a database it
                // gives just "srv".
                return string.IsNullOrEmpty(stored.Database) ? stored.Server : stored.Server + " - " + stored.Database;
            }
        }

        public bool IsCurrentConnection => DatabaseConnection.CurrentItem?.FullConnectionString == FullConnectionString;
    }
}
