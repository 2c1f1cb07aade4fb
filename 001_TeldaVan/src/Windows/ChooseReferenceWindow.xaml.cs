/*
 * Dialog for picking a table from a tree. It stores the chosen node in the
 * ChooseReferenceViewModel taken from DataContext and closes with a true DialogResult on OK.
 */
using TeldaVan.Core;
using TeldaVan.Core.Relations;
using Fluent;
using System.Windows;
using System.Windows.Controls;


namespace TeldaVan.Windows
{
    /// <summary>
    /// Interaction logic for ChooseReferenceWindow.xaml
    /// </summary>
    public partial class ChooseReferenceWindow : MetroWindow
    {

        public ChooseReferenceWindow()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        public ChooseReferenceViewModel Model => (ChooseReferenceViewModel)DataContext;

        private void tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The as cast gives null for a node that is not a TableDataItem, so picking such a
            // node clears the model's selection.
            Model.SelectedValue = tree.SelectedValue as ChooseReferenceViewModel.TableDataItem;
        }
    }
}
