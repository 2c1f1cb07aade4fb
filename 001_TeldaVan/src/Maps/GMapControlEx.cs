/*
 * Map control that draws each item of GeoObjects as a marker and shows an object's Info near the
 * pointer. Setting GeoObjects clears every marker, pinned ones included, and rebuilds the markers.
 * On each mouse move one hover info marker is replaced. A left-button release over an object adds
 * a pinned info marker, which stays until RemovePinnedMarker or the next GeoObjects change removes
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GMap.NET;
using GMap.NET.WindowsPresentation;
using TeldaVan.Core.Maps;

namespace TeldaVan.Maps
{
    public class GMapControlEx : GMapControl
    {
        public static readonly DependencyProperty GeoObjectsProperty = DependencyProperty.Register("GeoObjects", typeof(IEnumerable<GeoObject>), typeof(GMapControlEx),
            new PropertyMetadata((d, e) => ((GMapControlEx)d).ShowObjects()));

        GMapInfoMarker _infoMarker;

        public GMapControlEx()
        {
            // The tile source is read once from the general settings when the control is built.
            TileServerUrl = Core.Settings.GeneralSettings.Default.MapProvider;
        }

        public IEnumerable<GeoObject> GeoObjects
        {
            get { return (IEnumerable<GeoObject>)GetValue(GeoObjectsProperty); }
            set { SetValue(GeoObjectsProperty, value); }
        }

        void ShowObjects()
        {
            Markers.Clear();
            foreach (var obj in GeoObjects ?? Enumerable.Empty<GeoObject>())
                AddMarker(new GMapGeoObjectWrapper(obj));
        }

        void AddMarker(GMapMarker marker)
        {
            ((IShapable)marker).RegenerateShape(this);
            Markers.Add(marker);
        }

        GMapGeoObjectWrapper FindObject(Point pt)
        {
            // Hit test in screen pixels: an object matches when any of its points is within 8
            // pixels of the pointer on both axes, e.g. a point at (100,50) matches a pointer at
            // (107,44) but not one at (108,50). Objects without Info are skipped, and the first
            // match in marker order wins.
            return Markers.OfType<GMapGeoObjectWrapper>().FirstOrDefault(m => m.Source.Info != null && m.Source.Points.Any(p =>
            {
                var local = FromLatLngToLocal(new PointLatLng(p.Latitude, p.Longitude));
                return Math.Abs(local.X - pt.X) < 8 && Math.Abs(local.Y - pt.Y) < 8;
            }));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // The old hover marker is removed on every move, even over empty map, so at most one
            // hover marker exists at a time.
            Markers.Remove(_infoMarker);
            _infoMarker = null;
            var obj = FindObject(e.GetPosition(this));
            if (obj != null)
                AddMarker(_infoMarker = new GMapInfoMarker(obj.Position, obj.Source.Info));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            var obj = FindObject(e.GetPosition(this));
            // Each release over an object adds a new pinned marker, even when that object already
            // has one.
            if (obj != null)
                AddMarker(new GMapPinnedInfoMarker(obj.Position, obj.Source.Info));
        }

        public void RemovePinnedMarker(GMapPinnedInfoMarker marker)
        {
            Markers.Remove(marker);
        }
    }
}
