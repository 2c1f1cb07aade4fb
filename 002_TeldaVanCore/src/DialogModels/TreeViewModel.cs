/*
 * Shows the connections tree as a tool panel. Root stays null until InitRoot and is hidden again
 * by ClearRoot. Searches filter the root node between start and end notifications sent through the
 * messenger.
 */
using System.Windows.Input;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.Messages;
using TeldaVan.Core.TreeModel;
using TeldaVan.Core.Utility;
using GalaSoft.MvvmLight.Messaging;

namespace TeldaVan.Core.DialogModels
{
    public class TreeViewModel : ToolViewModel
    {
        private RootTreeNode _root;

        public string SearchText { get; set; }

        public ICommand SearchCommand { get; private set; }

        private bool _isRoot;

        public RootTreeNode Root
        {
            get
            {
                if (!_isRoot)
                    return null;
                // Created once with the shared full-tree manager and kept across ClearRoot and
                // InitRoot, which only toggle whether it is exposed.
                return _root ?? (_root = new RootTreeNode(_manager));
            }
        }

        public TreeViewModel()
        {
            // The command parameter is converted with ToString, so it must be non-null, and Root
            // must already be initialized.
            SearchCommand = new RelayCommand(p => FilterCollection(p.ToString()));
            _manager = new TreeManager
                           {
                               Mode = TreeMode.FullTree,
                           };
        }

        private void FilterCollection(string s)
        {
            SearchText = s;
            // The start and end messages bracket the filter pass, so listeners can react before
            // and after it.
            Messenger.Default.Send(new NotifyTreeSearchStart());
            Root.PerformFilter(SearchText);
            Messenger.Default.Send(new NotifyTreeSearchEnd());
        }

        public override string HeaderText { get { return "Connections"; } }

        public override string Image { get { return "/Images/connectsmall.png"; } }

        public void InitRoot()
        {
            _isRoot = true;
            Root.RefreshChildren();
            NotifyChanged("Root");
        }

        public void ClearRoot()
        {
            _isRoot = false;
            NotifyChanged("Root");
        }

        private TreeManager _manager;
    }
}
