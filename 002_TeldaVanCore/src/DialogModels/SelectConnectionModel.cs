/*
 * Backs a dialog for picking databases from a connection tree. A TreeManager built with the given
 * mode holds the check state, the lazily built root node displays it, and SelectedDatabases reads
 * the databases checked in that manager. A search filters the tree between start and end messages
 * sent on the default messenger.
 */
using TeldaVan.Core.TreeModel;
using TeldaVan.Core.Utility;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace TeldaVan.Core.DialogModels
{
    public class SelectConnectionModel: ViewModelBase
    {
        private RootTreeNode _root;
        private TreeManager _manager;
        public string SearchText { get; set; }
        public ICommand SearchCommand { get; private set; }
        private bool _isEnabled;
        private TreeMode _mode;

        public SelectConnectionModel(TreeMode mode)
        {
            _mode = mode;
            // The command parameter becomes the filter text through ToString, so it must not be
            // null.
            this.SearchCommand = new RelayCommand((p) =>
            {
                this.FilterCollection(p.ToString());
            });
            _manager = new TreeManager() { Mode = _mode };
        }

        public RootTreeNode Root
        {
            get
            {
                // Created on first access and bound to the same manager, so the tree and
                // SelectedDatabases share one check state.
                if (_root == null)
                {
                    _root = new RootTreeNode(_manager);
                }
                return _root;
            }
        }

        

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; NotifyChanged("IsEnabled"); }
        }

        public List<ProjectItems.DatabaseProjectItem> SelectedDatabases { get { return _manager.CheckedDatabases; } }

        private void FilterCollection(string s)
        {
            SearchText = s;
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<Messages.NotifyTreeSearchStart>(new Messages.NotifyTreeSearchStart());
            this.Root.PerformFilter(this.SearchText);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<Messages.NotifyTreeSearchEnd>(new Messages.NotifyTreeSearchEnd());
        }

        public TreeManager Manager
        {
            get
            {
                return _manager;
            }
        }
    }
}
