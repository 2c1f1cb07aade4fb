/*
 * Shows a geographic map in an object-view pane. The base class runs the pane's query, and
 * DoLoadItem turns the rows into a MapModel through GeoObjectBuilder. AfterLoadItem then announces
 * the new model so bound views re-read it. Reading MapModel starts that load on first access.
 */
#region Using Directives

using TeldaVan.Core.Project;
using TeldaVan.Core.Utility;
using TeldaVan.Core.GridView;
using TeldaVan.Core.Tools;
using TeldaVan.Core.ObjectView;
using DbShell.Driver.Common.CommonDataLayer;
using TeldaVan.Core.Widgets.Editor;

using GMap.NET;
using GMap.NET.WindowsPresentation;
using Microsoft.Win32;
using OxyPlot;


#endregion

namespace TeldaVan.Core.Maps
{
    public class MapPaneModel : PaneModelBase
    {
        MapModel _mapModel;

        public MapModel MapModel
        {
            get 
            {
                // LoadItem is not awaited, so the first read returns null; the change notification
                // raised in AfterLoadItem delivers the map afterwards.
                if (_mapModel == null)
                {
                    LoadItem();
                }
                return _mapModel;
            }
        }

        public MapPaneModel(ObjectViewItem loadedItem, DataWidgetDefinition panedef)
            : base(loadedItem, panedef)
        {

        }
        protected override void DoLoadItem(ICdlReader reader)
        {
            // Runs on the worker thread started by LoadItem; DispatchInfo is handed over so the
            // builder's messages reach the designer log.
            _mapModel = GeoObjectBuilder.CreateModel(reader, DispatchInfo);
        }

        protected override void AfterLoadItem()
        {
            base.AfterLoadItem();
            NotifyChanged("MapModel");
        }



    }
}
