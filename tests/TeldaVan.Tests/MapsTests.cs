/*
 * Runs a query on an in-memory SQLite database that returns names with geometry text, adapts the
 * reader through the DbShell SQLite driver, and lets GeoObjectBuilder turn the rows into map
 * objects while it reports to a log callback.
 */
using System.Collections.Generic;
using System.Linq;
using DbShell.Driver.Sqlite;
using Microsoft.Data.Sqlite;
using TeldaVan.Core.Maps;
using Xunit;

namespace TeldaVan.Tests
{
    public class MapsTests
    {
        [Fact]
        public void Job37_WktFromAQueryBecomesPointsRoutesAndPolygonsAndBadWktIsReported()
        {
            var log = new List<string>();
            MapModel model;
            using (var conn = new SqliteConnection("Data Source=:memory:"))
            using (var cmd = conn.CreateCommand())
            {
                conn.Open();
                // There are four rows, and the third separates its coordinates with a semicolon,
                // so it is reported and left out, leaving three objects in query order.
                cmd.CommandText = "SELECT 'Centre' AS Name, 'POINT(14 50)' AS Geometry UNION ALL SELECT 'Road', 'LINESTRING(1 2, 3 4)' "
                    + "UNION ALL SELECT 'Bad', 'LINESTRING(1 2; 3 4)' UNION ALL SELECT 'Area', 'POLYGON((0 0, 0 1, 1 1, 0 0))'";
                using (var reader = new SqliteDatabaseFactory().CreateDataAdapter().AdaptReader(cmd.ExecuteReader()))
                    model = GeoObjectBuilder.CreateModel(reader, log.Add);
            }

            var objs = model.Objects;
            Assert.Equal(new[] { GeoObjectType.Points, GeoObjectType.Route, GeoObjectType.Polygon }, objs.Select(o => o.GeoType).ToArray());
            Assert.Equal(new[] { "Centre", "Road", "Area" }, objs.Select(o => o.Info.Single(i => i.Name == "Name").Value).ToArray());
            // POINT(14 50) gives longitude 14 and latitude 50, so the first number is read as
            // longitude.
            Assert.Equal(50, objs[0].Points[0].Latitude);
            Assert.Equal(14, objs[0].Points[0].Longitude);
            // The polygon ring has four points, counting its closing repeat of (0 0).
            Assert.Equal(4, objs[2].Points.Count);
            Assert.Equal(new[] { "Parse error: , expected; LINESTRING(1 2^^^; 3 4)", "Loaded 3 map objects" }, log);
        }
    }
}
