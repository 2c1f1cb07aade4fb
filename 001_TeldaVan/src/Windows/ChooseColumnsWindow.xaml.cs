/*
 * Lets the user edit the active columns of a ChooseColumnsViewModel: remove the selected ones,
 * move one up or down, reset or sort, then confirm. Every handler acts through the view model read
 * from DataContext, and the list box selection only picks the items to act on.
 */
using TeldaVan.Core;
using TeldaVan.Core.GridView;
using Fluent;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace TeldaVan.Windows
{
    /// <summary>
    /// Interaction logic for ChooseColumnsWindow.xaml
    /// </summary>
    public partial class ChooseColumnsWindow : MetroWindow
    {
        public ChooseColumnsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Requires DataContext to be a ChooseColumnsViewModel before any handler runs, or the cast
        /// throws.
        /// </summary>
        private ChooseColumnsViewModel Model => (ChooseColumnsViewModel)DataContext;

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied into a list first, so any change SetActive makes to the
            // model cannot disturb this loop.
            foreach (var item in lbxActiveColumns.SelectedItems.OfType<ChooseColumnsViewModel.ActiveColumnItem> ().ToList())
                Model.SetActive(item.Path, false);
        }

        private void MoveItem(int d)
        {
            if (lbxActiveColumns.SelectedItem is ChooseColumnsViewModel.ActiveColumnItem columnItem)
            {
                // The range test rejects moves past either end, e.g. index 0 with d = -1, or the
                // last index with d = +1, which equals Count. The saved index, shifted by d, then
                // reselects the moved item, so index 2 moved down selects 3.
                if (lbxActiveColumns.SelectedIndex + d >= 0 && lbxActiveColumns.SelectedIndex + d < Model.ActiveColumns.Count)
                {
                    var item = lbxActiveColumns.SelectedIndex;
                    Model.Move(columnItem, d);
                    lbxActiveColumns.SelectedIndex = item + d;
                    lbxActiveColumns.ScrollIntoView(lbxActiveColumns.SelectedItem);
                }
            }
        }

        private void btnMoveUp_Click(object sender, RoutedEventArgs e)
        {
            MoveItem(-1);
        }

        private void btnMoveDown_Click(object sender, RoutedEventArgs e)
        {
            MoveItem(1);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            Model.Reset();
        }

        private void btnSort_Click(object sender, RoutedEventArgs e)
        {
            Model.SortColumns();
        }
    }
}
