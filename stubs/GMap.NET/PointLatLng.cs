// Stand-in for the GMap.NET map library (not available): the geographic and pixel points this program uses.
namespace GMap.NET
{
    public struct PointLatLng
    {
        public PointLatLng(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }

        public double Lat { get; }

        public double Lng { get; }
    }

    public struct GPoint
    {
        public GPoint(long x, long y)
        {
            X = x;
            Y = y;
        }

        public long X { get; }

        public long Y { get; }
    }
}

namespace GMap.NET.ObjectModel
{
    static class NamespaceMarker
    {
    }
}
