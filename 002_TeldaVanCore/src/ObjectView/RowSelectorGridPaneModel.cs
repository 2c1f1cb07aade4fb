/*
 * Row-selector pane that runs the widget query, stores the rows in a read-only single-select grid
 * and links its checked key with the owning browser. After a load, the first column becomes the
 * key column and the loaded item's key is checked. When the user checks a single row, its key
 * becomes the browser's PrimaryKeyValue. A flag stops the pane's own key display from being echoed
 * back to the browser.
 */
#region Using Directives

using System;
using System.Linq;
using TeldaVan.Core.Project;
using TeldaVan.Core.Utility;
using TeldaVan.Core.GridView;
using DbShell.Driver.Sqlite;
using DbShell.Driver.Common.CommonDataLayer;
using System.Linq.Expressions;
using DbShell.Driver.Common.Structure;


#endregion

namespace TeldaVan.Core.ObjectView
{
    public class RowSelectorGridPaneModel : PaneModelBase
    {
        GridRowSelectorViewModel _tableData;

        public RowSelectorGridPaneModel(ObjectViewItem loadedItem, DataWidgetDefinition panedef)
            : base(loadedItem, panedef)
        {
        }

        public GridRowSelectorViewModel TableData
        {
            get 
            {
                if (_tableData == null)
                {
                    LoadItem();
                }
                return _tableData; 
            }
        }

        protected override void DoLoadItem(ICdlReader cdlReader)
        {
            if (cdlReader.Structure == null) return;
            var storage = new SqliteStorage(cdlReader.Structure);
            _tableData = new GridRowSelectorViewModel(storage);
            // Subscribed before AfterLoadItem checks the initial key, so that later user changes
            // reach the browser; Dispose removes the handler.
            _tableData.CheckedKeysChanged += new EventHandler(_tableData_CheckedKeysChanged);
            int cnt = 0;
            while (cdlReader.Read())
            {
                storage.Write(cdlReader);
                cnt++;
            }
            storage.Flush();
            DispatchInfo(String.Format("Readed {0} grid rows", cnt));
        }

        protected override void AfterLoadItem()
        {
            base.AfterLoadItem();
            if (_tableData != null)
            {
                _tableData.Redisplay();
                // Column 0 holds the key that both SetCheckedKey and the selection handler use.
                _tableData.SetCheckedKeyIndex(0);
                DisplayCheckedKey();
                NotifyChanged("TableData");
            }
        }

        void DisplayCheckedKey()
        {
            // Only a key with a single value can be shown as the checked row.
            if (_loadedItem.PkValues == null || _loadedItem.PkValues.Length != 1) return;
            if (_tableData == null) return;
            _displayingKey = true;
            _tableData.SetCheckedKey(_loadedItem.PkValues[0]);
            _displayingKey = false;
        }

        bool _displayingKey;

        void _tableData_CheckedKeysChanged(object sender, EventArgs e)
        {
            // The flag is set while DisplayCheckedKey runs, so a change made by the pane itself is
            // not sent to OwnerBrowser as a new user choice.
            if (_displayingKey) return;
            if (OwnerBrowser != null && _tableData.CheckedKeys.Count == 1)
            {
                OwnerBrowser.PrimaryKeyValue = _tableData.CheckedKeys.First();
            }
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
            // Swaps the item and re-checks its key without reloading the grid.
            _loadedItem = item;
            DisplayCheckedKey();
            
        }

        public override bool IsInvariant
        {
            // True once grid data exists.
            get { return _tableData != null; }
        }
    }
}
