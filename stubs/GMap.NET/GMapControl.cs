// Stand-in for the GMap.NET WPF map control and markers (not available): no tiles or markers are drawn (TileServerUrl is kept, never fetched); points are projected with Web Mercator around (0, 0).
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace GMap.NET.WindowsPresentation
{
    public interface IShapable
    {
        void RegenerateShape(GMapControl map);
    }

    public class GMapMarker
    {
        public PointLatLng Position { get; set; }

        public GMapControl Map { get; set; }

        public UIElement Shape { get; set; }
    }

    public class GMapControl : Control
    {
        const int Zoom = 2;

        public ObservableCollection<GMapMarker> Markers { get; } = new ObservableCollection<GMapMarker>();

        public string TileServerUrl { get; set; }

        public GPoint FromLatLngToLocal(PointLatLng point)
        {
            Point p = ToPixels(point), center = ToPixels(new PointLatLng(0, 0));
            return new GPoint((long)(p.X - center.X + ActualWidth / 2), (long)(p.Y - center.Y + ActualHeight / 2));
        }

        Point ToPixels(PointLatLng point)
        {
            double size = 256 << Zoom;
            double lat = Math.Max(-85.05112878, Math.Min(85.05112878, point.Lat)) * Math.PI / 180;
            return new Point((point.Lng + 180) / 360 * size, (1 - Math.Log(Math.Tan(lat) + 1 / Math.Cos(lat)) / Math.PI) / 2 * size);
        }
    }
}
