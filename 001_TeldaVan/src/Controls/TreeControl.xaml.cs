/*
 * Publishes the tree's selection to the rest of the app: each selection change collects the
 * selected nodes and their non-null AppObjects, sends the objects to GlobalAppObjectSelection at
 * idle priority, and notifies a node when it is the only one selected. A flag toggled by
 * tree-search start and end messages suppresses this while a search runs, and regaining focus
 * republishes the current selection.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.TreeModel;
using TeldaVan.Core.Utility;
using TeldaVan.Core.MainWindow;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using TeldaVan.Core.Messages;
using System.Windows.Threading;

namespace TeldaVan.Controls
{
    /// <summary>
    /// Interaction logic for TreeControl.xaml
    /// </summary>
    public partial class TreeControl : UserControl
    {
        bool _searching = false;
        public TreeControl()
        {
            InitializeComponent();

            Messenger.Default.Register<NotifyTreeSearchStart>(this, SearchStart);
            Messenger.Default.Register<NotifyTreeSearchEnd>(this, SearchEnd);
        }

        private void SearchEnd(NotifyTreeSearchEnd obj)
        {
            _searching = false;
        }

        private void SearchStart(NotifyTreeSearchStart obj)
        {
            // Set before UnselectAll, so any selection change that clearing raises is ignored.
            _searching = true;
            treeView1.UnselectAll();
        }

        private void tree_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_searching)
                return;

            var apps = new List<AppObject>();
            var items = new List<TreeNodeBase>();
            foreach (TreeNodeBase item in treeView1.SelectedItems)
            {
                if (item.AppObject != null)
                    apps.Add(item.AppObject);
                items.Add(item);
            }

            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                GlobalAppObjectSelection.SetItems(apps);
            }));
            // For example, three selected nodes with one lacking an AppObject give two apps and
            // three items, so no node is notified.
            if (items.Count == 1)
                items[0].NotifySelected();
        }

        private void tree_GotFocus(object sender, RoutedEventArgs e)
        {
            tree_SelectionChanged(sender, null);
        }
    }
}
