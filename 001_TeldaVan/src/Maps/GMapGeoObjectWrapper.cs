/*
 * Renders a GeoObject on a GMap.NET map as a WPF Path marker. RegenerateShape projects each
 * latitude/longitude point to screen pixels, makes the results relative to the first point (which
 * is also the marker's Position), and passes the offsets to a builder chosen by GeoType: a closed
 * filled polygon, an open dashed route, or one symbol per point. The constructor only sets
 * Position. No shape exists until RegenerateShape is called with a map, and later calls with a map
 * swap the geometry of the existing Path in place.
 */
using TeldaVan.Core.Maps;
using GMap.NET;
using GMap.NET.ObjectModel;
using GMap.NET.WindowsPresentation;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TeldaVan.Maps
{
    public class GMapGeoObjectWrapper : GMapMarker, IShapable
    {
        /// <summary>
        /// The wrapped geo object; its points and style are read again on each regeneration, so
        /// changes to it show after the next RegenerateShape call with a map.
        /// </summary>
        public readonly TeldaVan.Core.Maps.GeoObject Source;


        public GMapGeoObjectWrapper(TeldaVan.Core.Maps.GeoObject source)
        {
            Source = source;

            // With no points the marker keeps its default Position.
            if (Source.Points.Count > 0)
            {
                Position = new PointLatLng(Source.Points[0].Latitude, Source.Points[0].Longitude);
                // Passing null makes RegenerateShape do nothing, so no shape is built here; one
                // appears only once a map is supplied.
                RegenerateShape(null);
            }
        }

        /// <summary>
        /// Does nothing when map is null, leaving Shape as it was. Otherwise it stores the map,
        /// re-anchors Position at the first point, and converts every point to a pixel offset from
        /// that first point, so the first offset is always (0, 0). For example, if the first point
        /// projects to local (100, 200) and another to (130, 180), that point becomes (30, -20).
        /// </summary>
        public virtual void RegenerateShape(GMapControl map)
        {
            if (map != null)
            {

                Map = map;


                if (Source.Points.Count > 0)
                {
                    Position = new PointLatLng(Source.Points[0].Latitude, Source.Points[0].Longitude);
                    List<Point> localPath = new List<Point>();
                    GPoint p0 = Map.FromLatLngToLocal(new PointLatLng(Source.Points[0].Latitude, Source.Points[0].Longitude));


                    foreach (var p in Source.Points)
                    {
                        GPoint p1 = Map.FromLatLngToLocal(new PointLatLng(p.Latitude, p.Longitude));
                        localPath.Add(new Point(p1.X - p0.X, p1.Y - p0.Y));
                    }


                    System.Windows.Shapes.Path newShape = CreateShapeFromLocalPath(localPath);
                    // If a Path is already shown, only its Data is replaced: the element keeps the
                    // stroke, fill and dash settings it was created with, and the style set on
                    // newShape is dropped.
                    if (Shape != null && Shape is System.Windows.Shapes.Path)
                    {
                        (Shape as System.Windows.Shapes.Path).Data = newShape.Data;
                        return;
                    }
                    Shape = newShape;
                }
                else
                {
                    // An object with no points shows nothing.
                    Shape = null;
                }

            }
        }

        /// <summary>
        /// Picks the builder by GeoType; any other type yields null.
        /// </summary>
        System.Windows.Shapes.Path CreateShapeFromLocalPath(List<Point> localPath)
        {
            switch (Source.GeoType)
            {
                case GeoObjectType.Polygon:
                    return CreatePolygonPath(localPath);

                case GeoObjectType.Route:
                    return CreateRoutePath(localPath);

                case GeoObjectType.Points:
                    return CreatePointsPath(localPath);

                default: return null;
            }
        }

        /// <summary>
        /// Adds one group of figures per point, centred on it, with MarkerSize as the distance from
        /// centre to edge, so a marker spans 2 × MarkerSize. Line markers (Cross, OrtoCross, X) use
        /// open, unfilled figures; Square, Triangle and Circle are closed and filled with
        /// BackgroundBrush. A Marker value not handled in the switch draws nothing for that point.
        /// </summary>
        public System.Windows.Shapes.Path CreatePointsPath(List<Point> localPath)
        {
            StreamGeometry geom = new StreamGeometry();

            using (StreamGeometryContext ctx = geom.Open())
            {
                foreach (var p in localPath)
                {

                    double w = Source.MarkerSize;
                    // 0.707 ≈ 1/√2, so the diagonal arms of Cross reach as far as the straight
                    // ones: with w = 10, lw ≈ 7.07 and the arm from (-7.07, -7.07) to (7.07, 7.07)
                    // is about 20 long, like the horizontal arm.
                    double lw = w * 0.707;

                    switch (Source.Marker)
                    {
                    
                        case MarkerType.Cross:
                            ctx.BeginFigure(new Point(p.X - w, p.Y), false, false);
                            ctx.LineTo(new Point(p.X + w, p.Y), true, true);
                            ctx.BeginFigure(new Point(p.X, p.Y - w), false, false);
                            ctx.LineTo(new Point(p.X, p.Y + w), true, true);
                            ctx.BeginFigure(new Point(p.X - lw, p.Y - lw), false, false);
                            ctx.LineTo(new Point(p.X + lw, p.Y + lw), true, true);
                            ctx.BeginFigure(new Point(p.X + lw, p.Y - lw), false, false);
                            ctx.LineTo(new Point(p.X - lw, p.Y + lw), true, true);
                            break;
                        case MarkerType.OrtoCross:
                            ctx.BeginFigure(new Point(p.X - w, p.Y), false, false);
                            ctx.LineTo(new Point(p.X + w, p.Y), true, true);
                            ctx.BeginFigure(new Point(p.X, p.Y - w), false, false);
                            ctx.LineTo(new Point(p.X, p.Y + w), true, true);
                            break;




                        case MarkerType.Square:
                            // The figure is closed, so the fourth edge back to the top-left corner
                            // is drawn without its own LineTo.
                            ctx.BeginFigure(new Point(p.X - w, p.Y - w), true, true);
                            ctx.LineTo(new Point(p.X + w, p.Y - w), true, true);
                            ctx.LineTo(new Point(p.X + w, p.Y + w), true, true);
                            ctx.LineTo(new Point(p.X - w, p.Y + w), true, true);
                            break;

                        case MarkerType.Triangle:
                            // Apex sits w above the point and the base w below it, since screen Y
                            // grows downward.
                            ctx.BeginFigure(new Point(p.X, p.Y - w), true, true);
                            ctx.LineTo(new Point(p.X + w, p.Y + w), true, true);
                            ctx.LineTo(new Point(p.X - w, p.Y + w), true, true);
                            break;
                        case MarkerType.X:
                            ctx.BeginFigure(new Point(p.X - w, p.Y - w), false, false);
                            ctx.LineTo(new Point(p.X + w, p.Y + w), true, true);
                            ctx.BeginFigure(new Point(p.X + w, p.Y - w), false, false);
                            ctx.LineTo(new Point(p.X - w, p.Y + w), true, true);
                            break;
                        case MarkerType.Circle:
                            DrawEllipse(ctx, p.X, p.Y, w, w);
                            break;
                       

                     
                    }

                }

            }

            // Freezing makes the geometry read-only, which lets WPF skip change tracking for it.
            geom.Freeze();
            // Hit testing is off, so mouse input passes through the marker to what lies beneath
            // it.
            return new Path()
            {
                Data = geom,
                Stroke = Source.ForegroundBrush, 
                StrokeThickness = Source.LineWidth,
                StrokeLineJoin = PenLineJoin.Round,
                StrokeStartLineCap = PenLineCap.Triangle,
                StrokeEndLineCap = PenLineCap.Square,
                Fill = Source.BackgroundBrush,
                IsHitTestVisible = false
            };
        }

        /// <summary>
        /// Approximates an ellipse with four cubic Bézier curves, one per quadrant, running
        /// clockwise on screen from top to right, bottom, left and back to top, as one closed,
        /// filled figure.
        /// </summary>
        public static void DrawEllipse(StreamGeometryContext ctx, double centerX, double centerY, double radiusX, double radiusY)
        {
            // About 0.5523: control points this fraction of the radius along each tangent make a
            // Bézier closely follow a quarter circle; for radius 10 they sit about 5.52 from the
            // on-curve points.
            double magic = (Math.Sqrt(2.0) - 1.0) * 4.0 / 3.0;

            Point left, top, bottom, right;

            left = new Point(centerX - radiusX, centerY);
            top = new Point(centerX, centerY - radiusY);
            right = new Point(centerX + radiusX, centerY);
            bottom = new Point(centerX, centerY + radiusY);

            ctx.BeginFigure(top, true, true);

            ctx.BezierTo(
                new Point(centerX + (radiusX * magic), top.Y),
                new Point(right.X, centerY - (radiusY * magic)),
                right, true, true);
            ctx.BezierTo(
                new Point(right.X, centerY + (radiusY * magic)),
                new Point(centerX + (radiusX * magic), bottom.Y),
                bottom, true, true);
            ctx.BezierTo(
                new Point(centerX - (radiusX * magic), bottom.Y),
                new Point(left.X, centerY + (radiusY * magic)),
                left, true, true);
            ctx.BezierTo(
                new Point(left.X, centerY - (radiusY * magic)),
                new Point(centerX - (radiusX * magic), top.Y),
                top, true, true);

        }

        /// <summary>
        /// Draws the points as one closed, filled figure. It reads localPath[0], so it needs at
        /// least one point, which RegenerateShape checks before calling. PolyLineTo receives the
        /// whole list, start point included, so the first segment has zero length.
        /// </summary>
        public System.Windows.Shapes.Path CreatePolygonPath(List<Point> localPath)
        {
            StreamGeometry geom = new StreamGeometry();

            using (StreamGeometryContext ctx = geom.Open())
            {
                ctx.BeginFigure(localPath[0], true, true);
                ctx.PolyLineTo(localPath, true, true);
            }

            geom.Freeze();
            Brush fill = Source.BackgroundBrush;
            // Opacity is set on the brush object returned by Source.BackgroundBrush, giving the
            // polygon a half-transparent fill.
            fill.Opacity = 0.5;
            return new Path()
            {
                Data = geom,
                Stroke = Source.ForegroundBrush,
                StrokeThickness = Source.LineWidth,
                StrokeLineJoin = PenLineJoin.Round,
                StrokeStartLineCap = PenLineCap.Triangle,
                StrokeEndLineCap = PenLineCap.Square,
                Fill = fill,
                IsHitTestVisible = false
            };
        }

        /// <summary>
        /// Draws the points as one open, unfilled polyline dashed by LineDashArray; like the
        /// polygon builder it reads localPath[0] and so needs at least one point.
        /// </summary>
        public System.Windows.Shapes.Path CreateRoutePath(List<Point> localPath)
        {
            StreamGeometry geom = new StreamGeometry();

            using (StreamGeometryContext ctx = geom.Open())
            {
                ctx.BeginFigure(localPath[0], false, false);
                ctx.PolyLineTo(localPath, true, true);
            }

            geom.Freeze();
            return new Path()
            {
                Data = geom,
                StrokeDashArray = Source.LineDashArray,
                Stroke = Source.ForegroundBrush,
                StrokeThickness = Source.LineWidth,
                StrokeLineJoin = PenLineJoin.Round,
                StrokeStartLineCap = PenLineCap.Triangle,
                StrokeEndLineCap = PenLineCap.Square,
                IsHitTestVisible = false
            };
        }
    }
}
