/*
 * Map marker that shows a pinned popup at a fixed point. The info list is filtered once when
 * constructed; each RegenerateShape call with a map builds a new MapPopupControl-style
 * MapPinnedPopupControl given this marker, while a null map clears the shape.
 */
using TeldaVan.Core.Maps;
using GMap.NET.ObjectModel;
using GMap.NET.WindowsPresentation;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Shapes;

namespace TeldaVan.Maps
{
    public class GMapPinnedInfoMarker : GMapMarker, IShapable
    {

        private GMap.NET.PointLatLng _point;
        private List<GeoInfoValue> _info;

        public GMapPinnedInfoMarker(GMap.NET.PointLatLng point, List<GeoInfoValue> info)
        {
            _point = point;
            // Unlike GMapInfoMarker, the filtered list is what is kept and what Info returns.
            _info = GeoInfoValue.GetFilteredList(info);

            Position = point;

            RegenerateShape(null);
        }


        public List<GeoInfoValue> Info { get { return _info; } }



        public void RegenerateShape(GMapControl map)
        {
            if (map != null)
            {
                Map = map;

                Position = _point;

                MapPinnedPopupControl mpp = new MapPinnedPopupControl(this);

                Shape = mpp;
            }
            else
            {
                Shape = null;
            }

        }

        /// <summary>
        /// Casts the owning map to GMapControlEx and asks it to remove this marker; with no map set
        /// it does nothing.
        /// </summary>
        public void Close()
        {
            if(Map != null)
            {
                (Map as GMapControlEx).RemovePinnedMarker(this); 
            }
        }

    }
}
