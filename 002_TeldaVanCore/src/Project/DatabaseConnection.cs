/*
 * Keeps the project connections that have been switched to and marks one of them as current, which
 * the static accessors expose to the rest of the app. Switch registers a connection, makes it
 * current, broadcasts state messages and starts structure analysis the first time. Analysis opens
 * its own connection, stores the resulting DatabaseInfo and announces it. Of reuses a registered
 * connection with the same item name and full connection string, so each item keeps its analysed
 * structure across switches.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using DbShell.Common;
using DbShell.Driver.Common.AbstractDb;
using DbShell.Driver.Common.Structure;
using GalaSoft.MvvmLight.Messaging;
using TeldaVan.Core.Messages;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.Project
{
    /// <summary>
    /// An opened project connection with its analysed structure; one of them is the current
    /// connection that tools and new documents work with.
    /// </summary>
    public class DatabaseConnection : IConnectionProvider
    {
        /// <summary>
        /// Connections registered by Switch; Of only searches this list and never adds to it.
        /// </summary>
        static readonly List<DatabaseConnection> _opened = new List<DatabaseConnection>();

        DatabaseConnection(DatabaseProjectItem item)
        {
            Item = item;
            Factory = DatabaseFactories.ForConnectionString(item.FullConnectionString);
        }

        public static DatabaseConnection Current { get; private set; }
        public static DatabaseProjectItem CurrentItem => Current?.Item;
        /// <summary>
        /// Without a current connection the SQL Server factory is used, so SQL formatting still
        /// works before anything is opened.
        /// </summary>
        public static IDatabaseFactory CurrentFactory => Current?.Factory ?? DbShell.Driver.SqlServer.SqlServerDatabaseFactory.Instance;
        public static IConnectionProvider CurrentProvider => Current;
        public static DatabaseInfo CurrentStructure => Current?.Analysed;

        public DatabaseProjectItem Item { get; }
        public IDatabaseFactory Factory { get; }
        public string FullConnectionString => Item.FullConnectionString;
        public StoredConnection Stored => Item.Stored;
        public DatabaseInfo Analysed { get; private set; }

        public static IEnumerable<DatabaseConnection> GetOpenedConnections() => _opened;

        /// <summary>
        /// Returns an already opened connection that the caller owns and must dispose.
        /// </summary>
        public DbConnection Connect()
        {
            var connection = Factory.CreateConnection(FullConnectionString);
            connection.Open();
            return connection;
        }

        public static DbConnection OpenCurrentConnection() => Current.Connect();

        /// <summary>
        /// A match needs both an equal name and an equal full connection string; otherwise a new,
        /// unregistered instance is returned, and a null item gives null.
        /// </summary>
        public static DatabaseConnection Of(DatabaseProjectItem item) => item == null ? null : _opened.FirstOrDefault(x => x.Item.Name == item.Name && x.FullConnectionString == item.FullConnectionString) ?? new DatabaseConnection(item);

        public static string ReplaceScriptVariables(string sql) => TeldaVanScripting.CreateShellContext().Replace(sql);

        public static async Task Switch(DatabaseProjectItem item)
        {
            var connection = Of(item);
            if (!_opened.Contains(connection))
                _opened.Add(connection);
            Current = connection;
            Messenger.Default.Send(new CurrentConnectionStateChanged());
            Messenger.Default.Send(new ConnectionStateChanged { ProjectItem = item });
            // Analysis runs only once per registered connection; switching back later just
            // re-announces the stored structure.
            if (connection.Analysed == null)
                await connection.Analyse();
            else
                Messenger.Default.Send(new CurrentStructureLoaded());
        }

        internal async void RequestAnalysisOf(bool wait) => await Analyse(wait);

        async Task Analyse(bool wait = false)
        {
            // With wait the analysis runs on the calling thread; otherwise it runs on a pool
            // thread, and Analysed is set when it finishes.
            Analysed = wait ? AnalyseDatabase() : await Task.Run(() => AnalyseDatabase());
            AnnounceAnalysed();
        }

        DatabaseInfo AnalyseDatabase()
        {
            using (var connection = Connect())
                return Factory.AnalyseDatabase(connection);
        }

        void AnnounceAnalysed()
        {
            // The current connection may have changed while analysis ran, so the current-structure
            // message goes out only if this is still current; row counts are announced for the
            // item either way.
            if (this == Current)
                Messenger.Default.Send(new CurrentStructureLoaded());
            Messenger.Default.Send(new RowCountsLoaded { ProjectItem = Item });
        }
    }

    public static class DatabaseConnectionAnalysis
    {
        // Current stays null until a connection is opened (callers test it); then there is nothing to analyse.
        public static void RequestAnalysis(this DatabaseConnection connection, bool wait) => connection?.RequestAnalysisOf(wait);
    }
}
