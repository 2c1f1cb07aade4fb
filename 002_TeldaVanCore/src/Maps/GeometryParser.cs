/*
 * Recursive-descent parser for well-known-text geometry strings, producing flat lists of GeoObject
 * shapes. The static ParseGeometry creates a parser, reads one geometry tree by advancing a cursor
 * (_index) over the text, and then walks the tree, emitting one GeoObject per run of points, typed
 * by the geometry's name. Geometry nodes hold child geometries for collections and a Figure for
 * coordinates; figures nest by parentheses, and only the innermost ones hold points. A syntax
 * error throws with the text split at the cursor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace TeldaVan.Core.Maps
{
    public class GeometryParser
    {
        string _wdt;
        int _index;

        public class Geometry
        {
            public string Name;
            public List<Geometry> Geometries = new List<Geometry>();
            public bool IsZ;
            public bool IsM;
            public Figure Figure;

            /// <summary>
            /// Children are emitted before the node's own figure. Type names outside the polygon,
            /// point and linestring families emit nothing from their figure, and a geometry
            /// collection has no figure, so only its children contribute.
            /// </summary>
            public void GetObjects(List<GeoObject> objs)
            {
                foreach (var geometry in Geometries)
                {
                    geometry.GetObjects(objs);
                }
                if (Figure != null)
                {
                    if (IsType("polygon") || IsType("multipolygon"))
                        Figure.GetObjects(objs, GeoObjectType.Polygon);
                    if (IsType("point") || IsType("multipoint"))
                        Figure.GetObjects(objs, GeoObjectType.Points);
                    if (IsType("linestring") || IsType("multilinestring"))
                        Figure.GetObjects(objs, GeoObjectType.Linestring);
                }
            }

            public bool IsType(string type)
            {
                return String.Compare(Name, type, StringComparison.OrdinalIgnoreCase) == 0;
            }
        }

        public class Figure
        {
            public List<Point> Points = new List<Point>();
            public List<Figure> Figures = new List<Figure>();

            public void GetObjects(List<GeoObject> objs, GeoObjectType type)
            {
                if (Points.Count > 0)
                {
                    var obj = new GeoObject { GeoType = type };
                    // X and Y are swapped: "POINT(14 50)" yields GeoPoint(50, 14). Z and M are
                    // dropped.
                    obj.Points.AddRange(Points.Select(p => new GeoPoint(p.Y, p.X)));
                    objs.Add(obj);
                }
                foreach (var figure in Figures)
                {
                    figure.GetObjects(objs, type);
                }
            }
        }

        public class Point
        {
            public double X;
            public double Y;
            public double? Z;
            public double? M;
        }

        public static List<GeoObject> ParseGeometry(string wkt)
        {
            var p = new GeometryParser(wkt);
            p.Parse();
            List<GeoObject> objs = new List<GeoObject>();
            p.Root.GetObjects(objs);
            return objs;
        }

        public GeometryParser(string wdt)
        {
            _wdt = wdt;
        }

        bool IsEof
        {
            // Past the end, Current returns '\0', so the lookahead loops stop at end of input
            // without separate bounds checks.
            get { return _index>= _wdt.Length; }
        }

        char Current
        {
            get
            {
                if (!IsEof)
                    return _wdt[_index];
                return '\0';
            }
        }

        void Next()
        {
            _index++;
        }

        void JumpWhite()
        {
            while (!IsEof && Char.IsWhiteSpace(Current))
                Next();
        }

        /// <summary>
        /// Only letters form an identifier, so a digit or underscore ends it; with no letter at the
        /// cursor it throws.
        /// </summary>
        string ParseIdentifier()
        {
            JumpWhite();
            var sb = new StringBuilder();
            while (!IsEof && Char.IsLetter(Current))
            {
                sb.Append(Current);
                Next();
            }
            if (sb.Length == 0)
                ParseError ("Identifier expected");
            return sb.ToString();
        }

        Geometry Root;

        void Parse()
        {
            Root = ParseGeometry();
        }

        Geometry ParseGeometry()
        {
            var type = ParseIdentifier();
            var res = new Geometry()
            {
                Name = type
            };
            ParseZMSpec(res);
            JumpWhite();
            // A letter after the type name and any Z/M flags can only be EMPTY: "POINT EMPTY"
            // returns a geometry with no figure and no children.
            if (Char.IsLetter(Current))
            {
                SkipIdentifier("empty");
                return res;
            }
            if (res.IsType("geometrycollection"))
            {
                // Members are full geometries separated by commas: "GEOMETRYCOLLECTION(POINT(1
                // 2),LINESTRING(0 0,1 1))" gives two children.
                SkipChar('(');
                while (true)
                {
                    res.Geometries.Add(ParseGeometry());
                    JumpWhite();
                    if (Current == ')')
                        break;
                    SkipChar(',');
                }
                SkipChar(')');
            }
            else
            {
                JumpWhite();
                if (Current == '(')
                    res.Figure = ParseFigure();
                else
                    SkipIdentifier("empty");
            }
            return res;
        }

        Figure ParseFigure()
        {
            var res = new Figure();
            JumpWhite();
            // A '(' opens a list of child figures, and the geometry's own opening parenthesis is
            // consumed here too. "POINT(1 2)" yields a figure whose one child holds the point;
            // "POLYGON((0 0,1 0,0 0))" nests two levels before the points.
            if (Current == '(')
            {
                Next();
                while (true)
                {
                    res.Figures.Add(ParseFigure());
                    JumpWhite();
                    if (Current == ')')
                        break;
                    SkipChar(',');
                }
                SkipChar(')');
            }
            else
            {
                // Points are comma separated, and the closing ')' is left for the caller to
                // consume. After ParsePoint, IsNumber has already skipped whitespace, so Current
                // is the next significant character.
                while (true)
                {
                    res.Points.Add(ParsePoint());
                    if (Current == ')')
                        break;
                    SkipChar(',');
                }
            }
            return res;
        }

        Point ParsePoint()
        {
            var x = ParseNumber();
            var y = ParseNumber();
            var res = new Point()
            {
                X = x,
                Y = y
            };
            // A third number is stored as Z and a fourth as M, whatever flags were declared: "1 2
            // 3" gives Z = 3 and no M, even under "POINT M".
            if (IsNumber)
                res.Z = ParseNumber();
            if (IsNumber)
                res.M = ParseNumber();
            return res;
        }

        bool IsNumber
        {
            get
            {
                JumpWhite();
                // A number can start only with a minus sign or a digit; a leading '+' or '.' is
                // not recognised.
                return Current == '-' || Char.IsDigit(Current);
            }
        }

        /// <summary>
        /// Collects an optional minus sign, digits, an optional fraction and an optional exponent,
        /// then parses with the invariant culture so '.' is the decimal separator in every locale.
        /// For example "-1.5e3" gives -1500. Text with no digits reaches double.Parse and throws
        /// its FormatException rather than a parse error.
        /// </summary>
        double ParseNumber()
        {
            JumpWhite();
            var sb = new StringBuilder();
            if (Current == '-')
            {
                sb.Append(Current);
                Next();
            }
            while (Char.IsDigit(Current))
            {
                sb.Append(Current);
                Next();
            }
            if (Current == '.')
            {
                sb.Append(Current);
                Next();
                while (Char.IsDigit(Current))
                {
                    sb.Append(Current);
                    Next();
                }
            }
            if (Current == 'e' || Current == 'E')
            {
                sb.Append(Current);
                Next();
                if (Current == '-' || Current == '+')
                {
                    sb.Append(Current);
                    Next();
                }
                while (Char.IsDigit(Current))
                {
                    sb.Append(Current);
                    Next();
                }
            }
            return double.Parse(sb.ToString(), CultureInfo.InvariantCulture);
        }

        void SkipChar(char c)
        {
            JumpWhite();
            if (Current != c)
                ParseError(c + " expected");
            Next();
        }

        void SkipIdentifier(string id)
        {
            JumpWhite();
            string ident = ParseIdentifier();
            if (String.Compare(ident, id, StringComparison.OrdinalIgnoreCase) != 0)
                ParseError(id + " expected");
        }

        void ParseError(string message)
        {
            // The input is split at the cursor by "^^^". For example, "POINT(1 2" fails when a
            // comma is expected at the end, giving "Parse error: , expected; POINT(1 2^^^".
            throw new Exception(String.Format("Parse error: {0}; {1}^^^{2}", message, _wdt.Substring(0, _index), _wdt.Substring(_index)));
        }

        void ParseZMSpec(Geometry geom)
        {
            JumpWhite();
            // Any run of Z and M letters is accepted, so "ZM" sets both flags. The flags are only
            // recorded; they do not affect how many numbers a point reads.
            while (Current == 'z' || Current == 'Z'
                   || Current == 'm' || Current == 'M')
            {
                if (Current == 'z' || Current == 'Z')
                    geom.IsZ = true;
                if (Current == 'm' || Current == 'M')
                    geom.IsM = true;
                Next();
            }
        }
    }
}
