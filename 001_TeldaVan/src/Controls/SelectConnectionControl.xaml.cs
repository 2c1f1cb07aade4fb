/*
 * Shows connections as a tree and calls NotifySelected on a node when it alone is selected.
 * NotifyTreeSearchStart and NotifyTreeSearchEnd messages toggle a flag that suppresses this while
 * a tree search runs.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TeldaVan.Core.TreeModel;
using GalaSoft.MvvmLight.Messaging;
using TeldaVan.Core.Messages;

namespace TeldaVan.Controls
{
	public partial class SelectConnectionControl : UserControl
	{
		private bool _searching = false;

		public SelectConnectionControl()
		{
			InitializeComponent();
			// Both handlers are registered with this control as the recipient.
			Messenger.Default.Register<NotifyTreeSearchStart>(this, SearchStart);
			Messenger.Default.Register<NotifyTreeSearchEnd>(this, SearchEnd);

		}

		private void SearchEnd(NotifyTreeSearchEnd obj)
		{
			_searching = false;
		}


		private void SearchStart(NotifyTreeSearchStart obj)
		{
			// The flag is set before UnselectAll, so the SelectionChanged raised by clearing the
			// selection is ignored.
			_searching = true;
			treeView1.UnselectAll();
		}


		private void tree_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_searching) { return; }
			var list = treeView1.SelectedItems.Cast<TreeNodeBase>().ToList();
			// An empty selection or more than one selected node notifies nothing.
			if (list.Count == 1)
			{
				list[0].NotifySelected();
			}
		}

	}


}
