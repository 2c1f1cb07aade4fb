/*
 * Row-selector pane that browses a table directly instead of through a widget query. LoadItem runs
 * no SQL because CallLoadItem is empty. The table view model is built on the first read of
 * TableData, from the current database structure. The checked key is kept in step with the owning
 * browser in both directions, and a flag stops the pane's own updates from returning to the
 * browser.
 */
#region Using Directives

using System;
using System.Linq;
using TeldaVan.Core.Project;
using TeldaVan.Core.Utility;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.GridView;
using DbShell.Driver.Common.Structure;
using DbShell.Driver.Sqlite;
using System.Windows.Documents;
using DbShell.Driver.Common.CommonDataLayer;
using System.Data.SqlClient;
using System.Linq.Expressions;


#endregion

namespace TeldaVan.Core.ObjectView
{
    public class RowSelectorTablePaneModel : PaneModelBase
    {
        TableRowSelectorViewModel _tableData;
        NameWithSchema _tableName;

        public RowSelectorTablePaneModel(ObjectViewItem loadedItem, DataWidgetDefinition panedef)
            : base(loadedItem, panedef)
        {
            // The table name is fixed at construction; ChangedDataItem replaces the item but keeps
            // this name.
            _tableName = loadedItem.Table;
        }

        public TableViewModel TableData
        {
            get 
            {
                if (_tableData == null)
                {
                    var table = DatabaseConnection.CurrentStructure.FindTable(_tableName);
                    // If the table is not in the current structure, the getter returns null and
                    // tries again on the next read.
                    if (table != null)
                    {
                        _tableData = new TableRowSelectorViewModel(table, DatabaseConnection.Current); ;
                        _tableData.CheckedKeysChanged += new EventHandler(_tableData_CheckedKeysChanged);
                        _tableData.Redisplay();
                        // The loaded item's key is checked right after the first display.
                        DisplayCheckedKey();
                    }
                }
                return _tableData; 
            }
        }


        void DisplayCheckedKey()
        {
            if (_loadedItem.PkValues == null ||
                _loadedItem.PkValues.Length != 1)
                return;

            if (_tableData == null)
                return;
            _displayingKey = true;
            _tableData.SetCheckedKey(_loadedItem.PkValues[0]);
            _displayingKey = false;
        }

        bool _displayingKey;

        void _tableData_CheckedKeysChanged(object sender, EventArgs e)
        {
            if (_displayingKey) return;
            if (OwnerBrowser != null && _tableData.CheckedKeys.Count == 1)
            {
                OwnerBrowser.PrimaryKeyValue = _tableData.CheckedKeys.First();
            }
        }

        /// <summary>
        /// Empty so that the base LoadItem still runs BeforeLoadItem, AfterLoadItem and PaneLoaded
        /// without opening a connection or reading a query.
        /// </summary>
        protected override void CallLoadItem()
        {
        }

        public override void Dispose()
        {
            base.Dispose();
            if (_tableData != null)
            {
                _tableData.CheckedKeysChanged -= _tableData_CheckedKeysChanged;
                _tableData.Close();
                _tableData = null;
            }
        }

        public override void ChangedDataItem(ObjectViewItem item)
        {
            base.ChangedDataItem(item);
            _loadedItem = item;
            DisplayCheckedKey();
        }

        /// <summary>
        /// Always true, unlike the grid selector, which reports true only after its data has
        /// loaded.
        /// </summary>
        public override bool IsInvariant
        {
            get { return true; }
        }
    }
}
