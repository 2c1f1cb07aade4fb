using System.Linq;
using TeldaVan.Core.Maps;
using Xunit;

namespace TeldaVan.Tests
{
    public class MapsTests
    {
        [Fact]
        public void WktGeometryBecomesPointsRoutesAndPolygons()
        {
            var objs = GeometryParser.ParseGeometry("GEOMETRYCOLLECTION(POINT(14 50), LINESTRING(1 2, 3 4), POLYGON((0 0, 0 1, 1 1, 0 0)))");

            Assert.Equal(new[] { GeoObjectType.Points, GeoObjectType.Route, GeoObjectType.Polygon }, objs.Select(o => o.GeoType).ToArray());
            Assert.Equal(50, objs[0].Points[0].Latitude);
            Assert.Equal(14, objs[0].Points[0].Longitude);
            Assert.Equal(4, objs[2].Points.Count);
        }
    }
}
