/*
 * Map marker that shows a text popup at a fixed point: the info list is filtered and turned into
 * text once in the constructor, and each RegenerateShape call with a map builds a new
 * MapPopupControl showing that text.
 */
using TeldaVan.Core.Maps;
using GMap.NET.ObjectModel;
using GMap.NET.WindowsPresentation;
using System.Collections.Generic;

namespace TeldaVan.Maps
{
    public class GMapInfoMarker : GMapMarker, IShapable
    {

        private GMap.NET.PointLatLng _point;
        private List<GeoInfoValue> _info;
        private string _infoText;


        public GMapInfoMarker(GMap.NET.PointLatLng point, List<GeoInfoValue> info)
        {
            _point = point;
            _info = info;
            CreateInfoText();

            Position = point;

            RegenerateShape(null);
        }

        /// <summary>
        /// Runs only from the constructor, so later changes to the list do not reach the popup
        /// text.
        /// </summary>
        private void CreateInfoText()
        {
            _infoText = GeoInfoValue.GetInfoText(GeoInfoValue.GetFilteredList(_info));            
        }

        /// <summary>
        /// Returns the list as passed in, not the filtered one.
        /// </summary>
        public List<GeoInfoValue> Info { get { return _info; } }



        public void RegenerateShape(GMapControl map)
        {
            if (map != null)
            {
                Map = map;

                Position = _point;

                MapPopupControl mpp = new MapPopupControl();
                mpp.Text = _infoText;
                Shape = mpp;
            }
            else
            {
                // A null map clears the popup, so the constructor's call leaves the marker without
                // a shape.
                Shape = null;
            }

        }
    }
}
