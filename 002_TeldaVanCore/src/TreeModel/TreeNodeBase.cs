/*
 * View models for the connection tree: a root, then servers, then databases, then tables.
 * PerformFilter walks the tree depth-first and sets visibility. A database node lists tables only
 * in FullTree mode and only for the current connection. Selecting it switches the connection first
 * and then loads its tables.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.Project;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.TreeModel
{
    public abstract class TreeNodeBase : ViewModelBase
    {
        public abstract string Text { get; }

        public abstract string Image { get; }

        public ObservableCollection<TreeNodeBase> Children { get; } = new ObservableCollection<TreeNodeBase>();

        public virtual AppObject AppObject => null;

        private bool _isVisible = true;
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                NotifyChanged("IsVisible");
            }
        }

        public virtual void NotifySelected()
        {
        }

        protected void SetChildren(IEnumerable<TreeNodeBase> children)
        {
            Children.Clear();
            foreach (var child in children)
                Children.Add(child);
        }

        public bool PerformFilter(string text)
        {
            bool childVisible = false;
            // The loop does not stop at the first match, so every descendant gets its own
            // IsVisible.
            foreach (var child in Children)
                childVisible |= child.PerformFilter(text);
            // A node is shown if the filter is blank, if any child matches, or if its own text
            // contains the trimmed filter, ignoring case. For example, "ord" keeps a table named
            // "Orders" visible, along with its database and server.
            IsVisible = string.IsNullOrWhiteSpace(text) || childVisible || (Text ?? "").IndexOf(text.Trim(), System.StringComparison.OrdinalIgnoreCase) >= 0;
            return IsVisible;
        }
    }

    public class RootTreeNode : TreeNodeBase
    {
        readonly TreeManager _manager;

        public RootTreeNode(TreeManager manager)
        {
            _manager = manager;
            RefreshChildren();
        }

        public override string Text => "Connections";

        public override string Image => "/Images/connectsmall.png";

        public void RefreshChildren() => SetChildren(_manager.CreateServerNodes());

        /// <summary>
        /// This hides the base method rather than overriding it, so it applies only when called
        /// through a RootTreeNode. The root stays visible even when nothing matches.
        /// </summary>
        public new void PerformFilter(string text)
        {
            base.PerformFilter(text);
            IsVisible = true;
        }
    }

    public class ServerTreeNode : TreeNodeBase
    {
        readonly string _server;

        public ServerTreeNode(string server, IEnumerable<DatabaseTreeNode> databases)
        {
            _server = server;
            SetChildren(databases);
        }

        public override string Text => _server;

        public override string Image => "/Images/connectsmall.png";
    }

    public class DatabaseTreeNode : TreeNodeBase
    {
        readonly TreeManager _manager;

        public DatabaseTreeNode(TreeManager manager, DatabaseProjectItem item)
        {
            _manager = manager;
            Item = item;
            LoadTables();
        }

        public DatabaseProjectItem Item { get; private set; }

        public override string Text => Item.UserFriendlyName;

        public override string Image => "/Images/databasesmall.png";

        public bool IsChecked
        {
            get { return _manager.CheckedDatabases.Contains(Item); }
            set
            {
                // Removing before adding keeps at most one entry per item.
                _manager.CheckedDatabases.Remove(Item);
                if (value)
                    _manager.CheckedDatabases.Add(Item);
                NotifyChanged("IsChecked");
            }
        }

        void LoadTables()
        {
            var structure = DatabaseConnection.CurrentStructure;
            // In any other mode or connection, and when no structure is loaded, the node has no
            // children.
            if (_manager.Mode != TreeMode.FullTree || !Item.IsCurrentConnection || structure == null)
            {
                Children.Clear();
                return;
            }
            SetChildren(structure.Tables.Select(t => new TableTreeNode(new TableAppObject(t))).OrderBy(n => n.Text).ToList());
        }

        public override async void NotifySelected()
        {
            if (_manager.Mode != TreeMode.FullTree || _manager.LastNotified == this)
                return;
            // LastNotified is set before the await, so selecting the node again during the switch
            // does not start a second switch.
            _manager.LastNotified = this;
            if (!Item.IsCurrentConnection)
                await DatabaseConnection.Switch(Item);
            LoadTables();
        }
    }

    public class TableTreeNode : TreeNodeBase
    {
        readonly TableAppObject _table;

        public TableTreeNode(TableAppObject table)
        {
            _table = table;
        }

        public override string Text => _table.DisplayName;

        public override string Image => _table.Image;

        public override AppObject AppObject => _table;
    }
}
