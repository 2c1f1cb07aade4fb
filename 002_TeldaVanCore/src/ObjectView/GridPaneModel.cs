/*
 * Shows a widget's query result as a paged grid. On the load worker thread, DoLoadItem copies
 * every row from the reader into a SqliteStorage. AfterLoadItem then refreshes the paging model
 * and raises the TableData change, and Dispose closes the storage-backed model. Reading TableData
 * before any load has finished starts one.
 */
#region Using Directives

using System;
using TeldaVan.Core.Project;
using TeldaVan.Core.Utility;
using TeldaVan.Core.Maps;
using TeldaVan.Core.GridView;
using TeldaVan.Core.Tools;
using DbShell.Driver.Sqlite;
using DbShell.Driver.Common.CommonDataLayer;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using OxyPlot;


#endregion

namespace TeldaVan.Core.ObjectView
{
    public class GridPaneModel : PaneModelBase
    {
        SqliteStoragePagingModel _tableData;

        public GridPaneModel(ObjectViewItem loadedItem, DataWidgetDefinition panedef)
            : base(loadedItem, panedef)
        {
        }

        public SqliteStoragePagingModel TableData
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
            // A reader without structure leaves _tableData null, so AfterLoadItem skips the
            // refresh and the notification.
            if (cdlReader.Structure == null) return;
            var storage = new SqliteStorage(cdlReader.Structure);
            _tableData = new SqliteStoragePagingModel(storage);
            int cnt = 0;
            while (cdlReader.Read())
            {
                storage.Write(cdlReader);
                cnt++;
            }
            // Example: three rows read give the log line "Readed 3 grid rows".
            storage.Flush();
            DispatchInfo(String.Format("Readed {0} grid rows", cnt));
        }

        protected override void AfterLoadItem()
        {
            base.AfterLoadItem();
            if (_tableData != null)
            {
                _tableData.Redisplay();
                NotifyChanged("TableData");
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            if (_tableData != null)
            {
                _tableData.Close();
                // Cleared so that a later TableData read starts a new load instead of returning a
                // closed model.
                _tableData = null;
            }
        } 
    }
}
