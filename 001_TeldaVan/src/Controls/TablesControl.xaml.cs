/*
 * Keeps the tables list in step with freshly loaded row counts while keeping what the user had
 * selected. The constructor subscribes to RowCountsLoaded through the default MVVM Light
 * messenger. The handler copies the current selection, resets the list's DataContext so its
 * bindings are applied again, and then reselects the matching items. The AppObject-list behaviour
 * is switched off for the whole refresh and switched back on only after the selection is restored.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using TeldaVan.Behaviours;
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.Messages;
using GalaSoft.MvvmLight.Messaging;

namespace TeldaVan.Controls
{
    /// <summary>
    /// Interaction logic for TablesControl.xaml
    /// </summary>
    public partial class TablesControl : UserControl
    {
        public TablesControl()
        {
            InitializeComponent();
            Messenger.Default.Register<RowCountsLoaded>(this, HandleRowCountsLoaded);
        }

        private void HandleRowCountsLoaded(RowCountsLoaded obj)
        {
            // Only messages for the current connection touch this list. Row counts loaded for any
            // other project item are ignored.
            if (!obj.ProjectItem.IsCurrentConnection)
            {
                return;
            }

            ListViewBehaviour.SetIsAppObjectList(lsvTables, false);
            // The selection is copied before the rebind, because resetting the DataContext would
            // otherwise empty SelectedItems.
            var prevSelectedItems = new List<TableAppObject>();
            foreach (TableAppObject selectedItem in lsvTables.SelectedItems)
            {
                prevSelectedItems.Add(selectedItem);
            }
            var dataContext = lsvTables.DataContext;
            // Setting the context to null and then back to the same object makes WPF apply every
            // binding again.
            lsvTables.DataContext = null;
            lsvTables.DataContext = dataContext;

            foreach (TableAppObject selectedItem in prevSelectedItems)
            {
                foreach (TableAppObject prevItemsSource in lsvTables.Items)
                {
                    // Both sides are cast to AppObject, so this uses AppObject's equality operator
                    // rather than TableAppObject's. Every matching item is reselected, not only
                    // the first one.
                    if ((AppObject)prevItemsSource == (AppObject)selectedItem)
                    {
                        lsvTables.SelectedItems.Add(prevItemsSource);
                    }
                }
            }
            ListViewBehaviour.SetIsAppObjectList(lsvTables, true);
        }
    }
}
