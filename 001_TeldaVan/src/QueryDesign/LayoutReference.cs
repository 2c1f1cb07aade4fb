/*
 * Routes the drawn connection for one link between two layout tables in a query designer. Fks
 * groups one or more QueryDesignReference objects, and the first, Fk1, decides FromTable and
 * ToTable through the LayoutEngine and receives the computed points. GeneratePoints picks a
 * routing by the engine's Algorithm. The polygonal route attaches to the tables' side edges and
 * branches to each joined column, while the rectangular route bends between Start and End along
 * StartVec and EndVec, which must be set beforehand.
 */
using System;
using TeldaVan.Core.QueryDesign;
using System.Linq;
using DbShell.Driver.Common.Utility;
using TeldaVan.Core.Utility;
using System.Collections.Generic;
using System.Windows;

namespace TeldaVan.QueryDesign
{
    public class LayoutReference
    {
        public LayoutReference(LayoutEngine analyser)
        {
            _analyser = analyser;
        }

        /// <summary>
        /// First() throws on an empty list, so Fks must hold at least one reference before any
        /// table lookup or routing.
        /// </summary>
        public QueryDesignReference Fk1
        {
            get
            {
                return Fks.First();
            }
        }

        LayoutEngine _analyser;

        public Point2D Start;
        public Point2D End;
        public Vector2D StartVec;
        public Vector2D EndVec;

        public List<QueryDesignReference> Fks = new List<QueryDesignReference>();


        /// <summary>
        /// Any table that is not FromTable, including one outside this reference, yields FromTable.
        /// </summary>
        public LayoutTable OtherTable(LayoutTable table)
        {
            var from = FromTable;
            var to = ToTable;
            if (table == from)
                return to;
            return from;

        }

        public LayoutTable FromTable
        {
            get
            {
                return _analyser.FindTable(Fk1.Table1);
            }
        }

        public LayoutTable ToTable
        {
            get
            {
                return _analyser.FindTable(Fk1.Table2);
            }
        }

        System.Windows.Point Convert(Point2D pt)
        {
            return new System.Windows.Point(pt.X, pt.Y);
        }

        public void GeneratePoints()
        {
            if (_analyser.Algorithm == LayoutEngine.LayoutAlgorithm.Rectangular)
                GeneratePointsRectangular();
            if (_analyser.Algorithm == LayoutEngine.LayoutAlgorithm.Polygonal)
                GeneratePointsPolygonal();
        }

        /// <summary>
        /// One routing candidate: the x at which the line leaves each table and the direction (-1
        /// left, +1 right) it steps away from that table's edge.
        /// </summary>
        class _Tmp
        {
            public double xsrc;
            public double dirsrc;

            public double xdst;
            public double dirdst;
        }

        void GeneratePointsPolygonal()
        {
            var fromCols = new List<int>();
            var toCols = new List<int>();

            foreach (var pair in Fk1.Computed.Columns)
            {
                // Each pair is oriented by which table its filtered column belongs to, so fromCols
                // holds FromTable indexes and toCols holds ToTable indexes.
                if (pair.ColWithFilter.BasedOn.Table == FromTable.Table)
                {
                    fromCols.Add(FromTable.Table.Columns.IndexOf(pair.ColWithFilter.BasedOn));
                    toCols.Add(ToTable.Table.Columns.IndexOf(pair.ReferencedCol.BasedOn));
                }
                else
                {
                    fromCols.Add(FromTable.Table.Columns.IndexOf(pair.ReferencedCol.BasedOn));
                    toCols.Add(ToTable.Table.Columns.IndexOf(pair.ColWithFilter.BasedOn));
                }
            }

            // A column missing from its table gives index -1; routing is then skipped and Fk1's
            // existing points are left unchanged.
            if (fromCols.Any(x => x < 0) || toCols.Any(x => x < 0))
                return;

            var del = 25;
            var sep = 10;

            var candidates = new List<_Tmp>();

            candidates.Add(new _Tmp() { xsrc = FromTable.Left - sep, dirsrc = -1, xdst = ToTable.Left - sep, dirdst = -1 });
            candidates.Add(new _Tmp() { xsrc = FromTable.Left - sep, dirsrc = -1, xdst = ToTable.Right + sep, dirdst = 1 });

            candidates.Add(new _Tmp() { xsrc = FromTable.Right + sep, dirsrc = 1, xdst = ToTable.Left - sep, dirdst = -1 });
            candidates.Add(new _Tmp() { xsrc = FromTable.Right + sep, dirsrc = 1, xdst = ToTable.Right + sep, dirdst = 1 });


            // Candidates are keyed on the horizontal gap between their endpoints. For From Left 0,
            // Right 100 and To Left 300, Right 400, the gaps are 300, 420, 180 and 300, so the
            // third, leaving From's right side and entering To's left side, has the least.
            var cand = candidates.MinKey(p => Math.Abs(p.xsrc - p.xdst));

            // The trunk meets each table at the mean join height of its columns, offset by the
            // table's Top.
            var ysrc = fromCols.Select(i => FromTable.GetColumnJoinY(i)).Average();
            var ydst = toCols.Select(i => ToTable.GetColumnJoinY(i)).Average();

            var pstart = new Point(cand.xsrc, FromTable.Top + ysrc);
            var pend = new Point(cand.xdst, ToTable.Top + ydst);

            // Trunk: out from the start by del in the source direction, across to the point del
            // out from the end, then into the end.
            var plist = new List<Point>();
            plist.Add(new Point(pstart.X, pstart.Y));
            plist.Add(new Point(pstart.X + del * cand.dirsrc, pstart.Y));

            plist.Add(new Point(pend.X + del * cand.dirdst, pend.Y));
            plist.Add(new Point(pend.X, pend.Y));

            var cols = new List<ConnectionLine>();

            for (int i = 0; i < fromCols.Count; i++)
            {
                var l1 = new ConnectionLine();
                l1.Points.Add(new Point(pstart.X, pstart.Y));
                // Each branch runs vertically from the trunk end to the column's height, then sep
                // back toward the table; since xsrc was the edge plus sep times the direction, it
                // ends on the table edge.
                l1.Points.Add(new Point(pstart.X, FromTable.Top + FromTable.GetColumnJoinY(fromCols[i])));
                l1.Points.Add(new Point(pstart.X - sep * cand.dirsrc, FromTable.Top + FromTable.GetColumnJoinY(fromCols[i])));
                cols.Add(l1);

                var l2 = new ConnectionLine();
                l2.Points.Add(new Point(pend.X, pend.Y));
                l2.Points.Add(new Point(pend.X, ToTable.Top + ToTable.GetColumnJoinY(toCols[i])));
                l2.Points.Add(new Point(pend.X - sep * cand.dirdst, ToTable.Top + ToTable.GetColumnJoinY(toCols[i])));
                cols.Add(l2);

            }

            Fk1.SetConnectioPoints(plist, cols);

        }

        void GeneratePointsRectangular()
        {
            var plist = new List<Point>();
            // When the angle between the vectors is under 0.1, the route takes two bends through
            // midpoints; otherwise it takes one corner where the start and end lines cross. A null
            // from ComPoint falls back to a default Point2D.
            if (Vector2D.AngleBetween(this.StartVec, this.EndVec) < 0.1)
            {
                Line2D line = new Line2D(Start, StartVec.NormalVector);
                Point2D com1 = line.ComPoint(new Line2D(End, EndVec)) ?? new Point2D();
                Line2D line2 = new Line2D(End, EndVec.NormalVector);
                Point2D com2 = line2.ComPoint(new Line2D(Start, StartVec)) ?? new Point2D();

                Point2D ps12 = Start + (com2 - Start) / 2.0;
                Point2D ps21 = com1 + (End - com1) / 2.0;

                plist.Add(Convert(Start));
                plist.Add(Convert(ps12));
                plist.Add(Convert(ps21));
                plist.Add(Convert(End));
            }
            else
            {
                Line2D line = new Line2D(Start, StartVec);
                Point2D com = line.ComPoint(new Line2D(End, EndVec)) ?? new Point2D();

                plist.Add(Convert(Start));
                plist.Add(Convert(com));
                plist.Add(Convert(End));
            }

            Fk1.SetConnectioPoints(plist, null);

            // Only Fk1 carries the shared route; the other references are given empty point lists.
            if (Fks.Count > 1)
            {
                for (int i = 1; i < Fks.Count; i++)
                {
                    Fks[i].SetConnectioPoints(new List<Point>(), null);
                }
            }

        }
    }
}
