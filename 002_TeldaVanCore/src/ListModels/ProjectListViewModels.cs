/*
 * Defines the list views of the project side panel: project files, SQL scripts, tables of the
 * local database and grouped favorites. Each list is rebuilt from scratch by its Reload method
 * from the current project or the local database file. Favorites are read from the project,
 * filtered by the current connection and workspace when filtering is on, grouped by group name,
 * and announced to bound views through a reset notification. Favorite items run their stored menu
 * command or the object's default action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using DbShell.Driver.Sqlite;
using GalaSoft.MvvmLight.Messaging;
using TeldaVan.Core.AppObjects;
using System.Windows.Input;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.LocalDb;
using TeldaVan.Core.Messages;
using TeldaVan.Core.Project;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.ListModels
{
    public class ProjectFileAppObject : FileAppObject
    {
        public ProjectFileAppObject(ContentBasedProjectItem item) : base(item, "file")
        {
        }
    }

    // The content files of the project, or only those of one item type.
    public class FilesViewModel : ListToolViewModelBase<FileAppObject>
    {
        public override string PluralText => "Files";
        public override string Image => "/Images/filesmall.png";

        /// <summary>
        /// Subclasses narrow the list by overriding this query.
        /// </summary>
        protected virtual IEnumerable<ContentBasedProjectItem> GetItems() => DatabaseProject.Instance.GetItems<ContentBasedProjectItem>();

        public void Reload()
        {
            Collection.Clear();
            if (DatabaseProject.Instance == null) return;
            // Files are listed by name order.
            foreach (var item in GetItems().OrderBy(x => x.Name)) Collection.Add(new ProjectFileAppObject(item));
        }
    }

    public class SqlScriptsViewModel : FilesViewModel
    {
        public override string PluralText => "SQL scripts";
        protected override IEnumerable<ContentBasedProjectItem> GetItems() => DatabaseProject.Instance.GetItems<SqlProjectItem>();
    }

    // The tables kept in the local database.
    public class LocalStorageViewModel : ListToolViewModelBase<TableAppObject>
    {
        public override string PluralText => "Local storage";

        public void Reload()
        {
            Collection.Clear();
            // With no local database file the list stays empty.
            if (!File.Exists(LocalDbViewModel.FileName)) return;
            // A project item named local.db is built to own the listed tables.
            var local = new DatabaseProjectItem(DatabaseProject.Instance) { Name = "local.db", ConnectionString = LocalDbViewModel.ConnectionString };
            using (var conn = LocalDbViewModel.Connect())
                foreach (var table in SqliteDatabaseFactory.Instance.AnalyseDatabase(conn).Tables)
                    Collection.Add(new TableAppObject(table, local));
        }
    }

    public class FavoriteItemViewModel
    {
        public FavoriteItemViewModel(FavoriteProjectItem item)
        {
            Item = item;
        }

        public FavoriteProjectItem Item { get; }
        public string DisplayName => Item.DisplayName;
        /// <summary>
        /// A new command object is created each time the property is read.
        /// </summary>
        public ICommand ExecuteCommand => new RelayCommand(p => Execute());
        public ICommand PropertiesCommand => new RelayCommand(p => ShowDialog(Item, true));
        public ICommand SetFilteringCommand => new RelayCommand(p =>
        {
            // The flag is static, so toggling it changes filtering for all favorites at once.
            FavoriteProjectItem.IsFilteringFavorites = !FavoriteProjectItem.IsFilteringFavorites;
            MainWindowModel.Instance.ReloadFavorites();
        });

        // Runs the chosen command of the object's menu, or its default action.
        void Execute()
        {
            var obj = Item.AppObject;
            if (obj == null) return;
            // A favorite with no stored action runs the object's default action.
            if (Item.Action == null)
            {
                obj.DefaultAction();
                return;
            }
            var builder = new MenuBuilder();
            builder.AddObject(obj, false);
            // Looks up the menu command whose path equals the stored action; when none matches,
            // nothing runs.
            builder.EnumerateCommands().FirstOrDefault(c => c.Path == Item.Action)?.Execute();
        }

        /// <summary>
        /// A null connection or workspace list in the favorite is shown as the All option of the
        /// dialog.
        /// </summary>
        public static void ShowDialog(FavoriteProjectItem item, bool editMode)
        {
            var model = new FavoriteDialogViewModel
            {
                EditMode = editMode, ObjectKey = item.ObjectKey, DisplayName = item.DisplayName, GroupName = item.GroupName, Action = item.Action,
                AllConnections = item.Connections == null, Connections = item.Connections, AllWorkspaces = item.Workspaces == null, Workspaces = item.Workspaces,
            };
            // Cancelling the dialog leaves the favorite unchanged.
            if (!Injecting.Dialog.FavoriteDialog(model)) return;
            item.DisplayName = model.DisplayName;
            item.GroupName = model.GroupName;
            item.Action = model.Action;
            item.Connections = model.Connections;
            item.Workspaces = model.Workspaces;
            // The edited favorite is stored in the project, then all favorite lists are rebuilt.
            DatabaseProject.Instance.AddProjectItem(item);
            MainWindowModel.Instance.ReloadFavorites();
        }
    }

    public class FavoriteGroup
    {
        public string DisplayName { get; set; }
        public ObservableCollection<FavoriteItemViewModel> Items { get; } = new ObservableCollection<FavoriteItemViewModel>();
    }

    // The project's favorites by group, rebuilt on ReloadFavorites.
    public class FavoritesViewModel : ToolViewModel, IEnumerable<FavoriteGroup>, INotifyCollectionChanged
    {
        public FavoritesViewModel()
        {
            // Any ReloadFavorites message rebuilds the groups.
            Messenger.Default.Register<ReloadFavorites>(this, m => Reload());
        }

        public override string HeaderText => "Favorites";
        public Dictionary<string, FavoriteGroup> GroupsByName { get; } = new Dictionary<string, FavoriteGroup>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public void Reload()
        {
            GroupsByName.Clear();
            foreach (var item in (DatabaseProject.Instance?.GetItems<FavoriteProjectItem>() ?? Enumerable.Empty<FavoriteProjectItem>()).Where(IsShown))
            {
                // Favorites without a group go to a group with an empty name.
                var name = item.GroupName ?? "";
                if (!GroupsByName.ContainsKey(name)) GroupsByName[name] = new FavoriteGroup { DisplayName = name };
                GroupsByName[name].Items.Add(new FavoriteItemViewModel(item));
            }
            // A reset notification makes bound views enumerate the groups again.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        // While filtering, a favorite shows only for its connections and workspaces.
        static bool IsShown(FavoriteProjectItem item) => !FavoriteProjectItem.IsFilteringFavorites
            || ((item.Connections == null || item.Connections.Contains(DatabaseConnection.CurrentItem?.Name))
                && (item.Workspaces == null || item.Workspaces.Any(w => Path.GetFileNameWithoutExtension(w) == MainWindowModel.Instance.CurrentWorkspaceName)));

        /// <summary>
        /// Groups come in key order, so the unnamed group comes first.
        /// </summary>
        public IEnumerator<FavoriteGroup> GetEnumerator() => GroupsByName.OrderBy(x => x.Key).Select(x => x.Value).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
