using GMap.NET.WindowsPresentation;

namespace TeldaVan.Maps
{
    public class GMapControlEx : GMapControl
    {
        public void RemovePinnedMarker(GMapPinnedInfoMarker marker)
        {
            Markers.Remove(marker);
        }
    }
}
