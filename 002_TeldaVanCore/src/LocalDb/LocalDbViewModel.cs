/*
 * Locates and opens the per-user SQLite file local.db in a TeldaVan folder under the roaming
 * application data folder. The tool pane offers a refresh that reloads the local storage pane of
 * the main window.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Windows.Input;
using DbShell.Driver.Sqlite;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.LocalDb
{
    // The local SQLite database of the user, whose tables the local storage tool lists.
    public class LocalDbViewModel : ToolViewModel
    {
        public LocalDbViewModel()
        {
            RefreshCommand = new RelayCommand(x => MainWindowModel.Instance.LocalStorageViewModel.Reload());
        }

        public static string FileName => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TeldaVan", "local.db");
        public static string ConnectionString => "Data Source=" + FileName;

        /// <summary>
        /// Creates the folder if it is missing, so the connection has a directory to put the file
        /// in. The connection is returned already open, and the caller must dispose of it.
        /// </summary>
        public static DbConnection Connect()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            var conn = SqliteDatabaseFactory.Instance.CreateConnection(ConnectionString);
            conn.Open();
            return conn;
        }

        public override string HeaderText => "Local DB";
        public string FilePath => FileName;
        public ICommand RefreshCommand { get; }
    }
}
