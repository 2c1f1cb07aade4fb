/*
 * Backs the dialog for adding or editing a favorite: an object key, optional connection and
 * workspace filters, a group and an action to run. The available connections and workspaces are
 * read from the project once, at construction, as checkable items sorted by display text. Changing
 * ObjectKey drops the cached action list, which is rebuilt from the object's menu commands on the
 * next read. EditMode switches only the dialog title and icon.
 */
using System.Collections.Generic;
using System.Linq;
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Project;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.Utility;
using DbShell.Driver.Common.Utility;

namespace TeldaVan.Core.DialogModels
{
    public class FavoriteDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// A list entry: Text is what is shown, and Name is the key written to the filter lists.
        /// </summary>
        public class CheckableItem
        {
            public string Text { get; set; }
            public bool IsChecked { get; set; }
            public string Name { get; set; }
        }

        public FavoriteDialogViewModel()
        {
            // The lists are built once here, so items added to the project later do not appear in
            // this dialog instance.
            AvailableConnections = DatabaseProject.Instance.GetItems<DatabaseProjectItem>().Select(c => new CheckableItem { Name = c.Name, Text = c.UserFriendlyName}).OrderBy(i=>i.Text).ToList();
            AvailableWorkspaces = DatabaseProject.Instance.GetItems<WorkspaceProjectItem>().Select(c => new CheckableItem { Name = c.Name, Text = c.DisplayName }).OrderBy(i=>i.Text).ToList();
        }

        public const string DefaultActionName = "(Default action)";

        private string _objectKey;
        public bool EditMode;
        private bool _allConnections;
        private bool _allWorkspaces;

        private List<string> _actions;

        private string _action;

        public string ObjectKey
        {
            get { return _objectKey; }
            set
            {
                _objectKey = value;
                // Invalidates the cached Actions, since the command list depends on the object
                // that the key deserializes to.
                _actions = null;
                NotifyChanged("ObjectKey");
                NotifyChanged("IsValid");
            }
        }

        public string DisplayName { get; set; }
        public string GroupName { get; set; }

        public bool IsValid
        {
            get { return (AppObject != null); }
        }

        /// <summary>
        /// The key is deserialized again on every read, including each IsValid check; a key that
        /// yields no object makes the dialog invalid.
        /// </summary>
        public AppObject AppObject { get { return AppObject.DeserializeFromObjectKey(_objectKey); }}

        public string DialogTitle
        {
            get { return EditMode ? "Favorite properties" : "Add to favorites"; }
        }

        public string DialogIcon
        {
            get { return EditMode ? "/Images/favoritesmall.png" : "/Images/favorite_addsmall.png"; }
        }

        public List<string> GroupNames { get { return MainWindowModel.Instance.FavoritesViewModel.GroupsByName.Keys.Sorted(); } }

        public bool AllConnections
        {
            get { return _allConnections; }
            set
            {
                _allConnections = value;
                NotifyChanged("AvailableConnectionFilter");
            }
        }

        public bool AvailableConnectionFilter { get { return !AllConnections; }}

        public List<string> Connections
        {
            // Null means no filter, that is all connections; otherwise it returns the names of the
            // checked items, which can be an empty list.
            get { return AllConnections ? null : AvailableConnections.Where(c => c.IsChecked).Select(c => c.Name).ToList(); }
            // Assigning null unchecks every item, and names that are not among
            // AvailableConnections are ignored; AllConnections is left unchanged.
            set { AvailableConnections.ForEach(i => i.IsChecked = (value!=null) && value.Contains(i.Name)); }
        }

        public List<CheckableItem> AvailableConnections { get; private set; }

        public bool AllWorkspaces
        {
            get { return _allWorkspaces; }
            set
            {
                _allWorkspaces = value;
                NotifyChanged("AvailableWorkspaceFilter");
            }
        }

        public bool AvailableWorkspaceFilter { get { return !AllWorkspaces; } }

        public List<string> Workspaces
        {
            // Same convention as Connections: null while AllWorkspaces is on, otherwise the
            // checked names.
            get { return AllWorkspaces ? null : AvailableWorkspaces.Where(c => c.IsChecked).Select(c => c.Name).ToList(); }
            set { AvailableWorkspaces.ForEach(i => i.IsChecked = (value != null) && value.Contains(i.Name)); }
        }

        public List<CheckableItem> AvailableWorkspaces { get; private set; }

        public List<string> Actions
        {
            get
            {
                // Built lazily and cached until ObjectKey changes; DefaultActionName is always
                // first, followed by each command path that the menu builder lists for the object.
                if (_actions == null)
                {
                    _actions = new List<string>();
                    _actions.Add(DefaultActionName);
                    var appObject = AppObject;
                    if (appObject != null)
                    {
                        var builder = new MenuBuilder();
                        builder.AddObject(appObject, false);
                        var list = builder.EnumerateCommands();

                        _actions.AddRange(list.Select(c => c.Path));
                    }
                }
                return _actions;    
            }
        }

        public string ActionText
        {
            get { return _action ?? DefaultActionName; }
            set
            {
                if (value == DefaultActionName)
                {
                    // Choosing the default entry stores null, so Action reads null while
                    // ActionText still shows DefaultActionName.
                    ActionText = null;
                    return; 
                }
                _action = value;
            }
        }

        /// <summary>
        /// The raw stored action with no mapping, where null stands for the default action.
        /// </summary>
        public string Action
        {
            get { return _action; }
            set { _action = value; }
        }
    }
}
