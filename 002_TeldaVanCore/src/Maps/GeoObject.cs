/*
 * Turns query results into map objects and shows them as layers of a map document.
 * GeoObjectBuilder reads each row of an ICdlReader and takes either the parsed WKT geometry or one
 * latitude/longitude point. It gives every object from that row the row's remaining columns as
 * info values. ShowInMapDialogModel runs the SQL on the current connection, wraps the built
 * MapModel in a GridMapLayer and adds it to the chosen MapViewModel, whose Objects flattens every
 * layer. MapProviderDialogModel stores the chosen map provider in the general settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using DbShell.Driver.Common.CommonDataLayer;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Project;
using TeldaVan.Core.Settings;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.Maps
{
    public enum GeoObjectType
    {
        Points,
        Polygon,
        Route,
        /// <summary>
        /// Linestring shares Route's value, so the two names compare equal and stand for the same
        /// kind of object.
        /// </summary>
        Linestring = Route,
    }

    public enum MarkerType
    {
        Circle,
        Cross,
        OrtoCross,
        Square,
        Triangle,
        X,
    }

    public class GeoPoint
    {
        public GeoPoint(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
    }

    /// <summary>
    /// The WPF values are kept in object fields, so the class loads where WPF is absent.
    /// </summary>
    public class GeoObject
    {
        /// <summary>
        /// These fields stay null until they are set or read; the brush getters then store a
        /// default brush here, while the dash array stays null unless it is set.
        /// </summary>
        object _foregroundBrush, _backgroundBrush, _lineDashArray;

        public GeoObjectType GeoType { get; set; }
        public List<GeoPoint> Points { get; } = new List<GeoPoint>();
        public List<GeoInfoValue> Info { get; set; }
        public double MarkerSize { get; set; } = 5;
        public MarkerType Marker { get; set; }
        public double LineWidth { get; set; } = 2;

        public DoubleCollection LineDashArray
        {
            get { return (DoubleCollection)_lineDashArray; }
            set { _lineDashArray = value; }
        }

        public Brush ForegroundBrush
        {
            // A null foreground is replaced by a new blue brush on first read and kept, so later
            // reads return that same instance; setting null brings the default back on the next
            // read.
            get { return (Brush)(_foregroundBrush ?? (_foregroundBrush = new SolidColorBrush(Colors.Blue))); }
            set { _foregroundBrush = value; }
        }

        public Brush BackgroundBrush
        {
            get { return (Brush)(_backgroundBrush ?? (_backgroundBrush = new SolidColorBrush(Colors.LightBlue))); }
            set { _backgroundBrush = value; }
        }
    }

    public class GeoInfoValue
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public static List<GeoInfoValue> GetFilteredList(List<GeoInfoValue> list)
        {
            // Keeps entries whose Value is neither null nor empty and returns a new list, leaving
            // the input as it was.
            return list.Where(x => !String.IsNullOrEmpty(x.Value)).ToList();
        }

        public static string GetInfoText(List<GeoInfoValue> list)
        {
            // Gives one "Name: Value" line per entry in list order, joined by \n with no trailing
            // newline; an empty list gives an empty string, and two entries give "id: 7\ntype:
            // road".
            return String.Join("\n", list.Select(x => x.Name + ": " + x.Value));
        }
    }

    public class MapModel
    {
        public List<GeoObject> Objects { get; } = new List<GeoObject>();
    }

    /// <summary>
    /// A column holding WKT geometry (named like "geometry", "geom", "wkt" or "shape") gives its
    /// parsed objects; otherwise latitude and longitude columns give one point per row. The other
    /// columns become the info values of the row's objects.
    /// </summary>
    public static class GeoObjectBuilder
    {
        static int FindColumn(string[] names, params string[] candidates)
        {
            // Returns the index of the first column whose lowercased name is among the candidates,
            // or -1. The candidates must be lowercase to match; for example, names
            // {"ID","Lat","Lng"} with candidates "lon","lng" give 2.
            return Array.FindIndex(names, n => candidates.Contains(n.ToLowerInvariant()));
        }

        public static MapModel CreateModel(ICdlReader reader, Action<string> log)
        {
            var res = new MapModel();
            // Without a result structure there are no column names, so an empty model is returned
            // and no rows are read.
            if (reader.Structure == null) return res;
            // Null column names become empty strings so that FindColumn can lowercase them.
            var names = reader.Structure.Columns.Select(c => c.Name ?? "").ToArray();
            int geom = FindColumn(names, "geometry", "geom", "wkt", "shape");
            int lat = FindColumn(names, "lat", "latitude");
            int lon = FindColumn(names, "lon", "lng", "long", "longitude");
            // A geometry column is enough on its own, and when present it wins over the
            // coordinates; without it, both latitude and longitude are needed.
            if (geom < 0 && (lat < 0 || lon < 0))
            {
                log("No geometry or latitude/longitude column found");
                return res;
            }
            while (reader.Read())
            {
                // Info gets every column except the geometry and coordinate columns, and a missing
                // column's -1 matches no index. One list instance is shared by all objects of the
                // row.
                var info = Enumerable.Range(0, names.Length).Where(i => i != geom && i != lat && i != lon)
                    .Select(i => new GeoInfoValue { Name = names[i], Value = reader.SafeString(i) }).ToList();
                var objs = new List<GeoObject>();
                try
                {
                    if (geom >= 0)
                    {
                        var wkt = reader.SafeString(geom);
                        // A row with a null or empty geometry value adds no objects.
                        if (!String.IsNullOrEmpty(wkt))
                            objs.AddRange(GeometryParser.ParseGeometry(wkt));
                    }
                    else
                    {
                        var obj = new GeoObject { GeoType = GeoObjectType.Points };
                        // Coordinates are parsed with the invariant culture, so a decimal point is
                        // expected; a value that does not parse throws and is logged below.
                        obj.Points.Add(new GeoPoint(Double.Parse(reader.SafeString(lat), CultureInfo.InvariantCulture),
                                                    Double.Parse(reader.SafeString(lon), CultureInfo.InvariantCulture)));
                        objs.Add(obj);
                    }
                }
                catch (Exception err)
                {
                    // A failing row is logged by its message alone, and reading goes on with the
                    // next row.
                    log(err.Message);
                }
                foreach (var obj in objs)
                    obj.Info = info;
                res.Objects.AddRange(objs);
            }
            // The count is of objects, not rows: a geometry may add several objects for one row,
            // and a failing row adds none.
            log(String.Format("Loaded {0} map objects", res.Objects.Count));
            return res;
        }
    }

    public class GridMapLayer
    {
        public string Name { get; set; }
        public MapModel Model { get; set; }
    }

    public class MapViewModel : DocumentViewModel
    {
        public ObservableCollection<GridMapLayer> Layers { get; } = new ObservableCollection<GridMapLayer>();
        /// <summary>
        /// Builds a new flattened list on every read, layer by layer. AddLayer raises its change
        /// notice because changes to Layers do not.
        /// </summary>
        public List<GeoObject> Objects => Layers.SelectMany(l => l.Model.Objects).ToList();
        public override string HeaderText => "Map";
        public ICommand ChooseProviderCommand { get; } = new RelayCommand(p => MapProviderDialogModel.Choose());

        public void AddLayer(GridMapLayer layer)
        {
            Layers.Add(layer);
            NotifyChanged("Objects");
        }
    }

    public class ShowInMapDialogModel
    {
        public MapViewModel Map { get; set; }
        public GridMapLayer Layer { get; set; }

        /// <summary>
        /// Runs the query into a new layer of the last open map, or of a new map document.
        /// </summary>
        public static void Show(string sql, string name, Action<string> log)
        {
            var main = MainWindowModel.Instance;
            // The dialog starts with the last open map document as its target, or with a new map
            // that is not yet open.
            var model = new ShowInMapDialogModel { Map = main.AllDocuments.OfType<MapViewModel>().LastOrDefault() ?? new MapViewModel() };
            // Cancelling the dialog runs no query.
            if (!Injecting.Dialog.ShowInMap(model)) return;
            using (var conn = DatabaseConnection.Current.Connect())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                // The reader is disposed as soon as the model is built, then the command and the
                // connection.
                using (var reader = DatabaseConnection.CurrentFactory.CreateDataAdapter().AdaptReader(cmd.ExecuteReader()))
                    model.Layer = new GridMapLayer { Name = name, Model = GeoObjectBuilder.CreateModel(reader, log) };
            }
            model.Map.AddLayer(model.Layer);
            // A map that is already open is made active; a new one is added as a document.
            if (main.AllDocuments.Contains(model.Map))
                main.ActiveDocument = model.Map;
            else
                main.AddDocument(model.Map);
        }
    }

    public class MapProviderDialogModel
    {
        /// <summary>
        /// Starts from the stored provider, so the dialog shows the current choice.
        /// </summary>
        public string Provider { get; set; } = GeneralSettings.Default.MapProvider;

        public static void Choose()
        {
            var model = new MapProviderDialogModel();
            if (!Injecting.Dialog.ShowMapProviderDialog(model)) return;
            // The setting is changed and saved only when the dialog is confirmed.
            GeneralSettings.Default.MapProvider = model.Provider;
            GeneralSettings.Default.Save();
        }
    }
}
