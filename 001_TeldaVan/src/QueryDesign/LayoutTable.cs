/*
 * Wraps a query design table with its rectangle so that connection lines can be routed around it.
 * Moving the table through Left or Top updates both the wrapped table and the cached rectangle.
 * References are grouped by side through AddReference. SetRectangularReferencePositions should run
 * after all references are added and the other tables are placed, because it sorts by their
 * positions and then spreads the endpoints evenly along each side. Column join heights are stored
 * in the order AddColumnY is called and are read back by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TeldaVan.Core.QueryDesign;
using TeldaVan.Core.Utility;
using DbShell.Driver.Common.Utility;

namespace TeldaVan.QueryDesign
{
    public class LayoutConstants
    {
        public const int MinVerticalDistance = 32;
        public const int MinHorizontalDistance = 40;
        public const int MaxDiagramWidth = 1000;
        public const int PolygonExtensionWidth = 25;
        public const int PolygonBusWidth = 10;
    }

    public class LayoutTable
    {
        public readonly QueryDesignTable Table;
        public bool MustBePlaced;
        public List<LayoutReference> TopRefs = new List<LayoutReference>();
        public List<LayoutReference> RefsBottom = new List<LayoutReference>();
        public List<LayoutReference> LeftRefs = new List<LayoutReference>();
        public List<LayoutReference> RightRefs = new List<LayoutReference>();
        /// <summary>
        /// Rect is a struct, so this copy is the only one changed here. Width and height stay as
        /// they were given to the constructor.
        /// </summary>
        private Rect Bounds;

        public LayoutTable(QueryDesignTable table, Rect bounds)
        {
            Table = table;
            Bounds = bounds;
        }

        public DbShell.Driver.Common.Structure.NameWithSchema FullName { get { return Table.FullName; } }
        /// <summary>
        /// Writing through to both Table and Bounds keeps the model and the layout coordinates in
        /// step.
        /// </summary>
        public double Left { get { return Bounds.X; } set { Table.Left = value; Bounds.X = value; } }
        public double Top { get { return Bounds.Y; } set { Table.Top = value; Bounds.Y = value; } }
        public double Width { get { return Bounds.Width; } }
        public double Height { get { return Bounds.Height; } }
        public double Right { get { return Left + Width; } }
        public double Bottom { get { return Top + Height; } }
        public Interval HorInterv { get { return new Interval(Left, Left + Width); } }
        public Interval VerInterv { get { return new Interval(Top, Top + Height); } }

        public Point2D TopLeft { get { return new Point2D(Left, Top); } }
        public Point2D TopRight { get { return new Point2D(Left + Width, Top); } }
        public Point2D BottomLeft { get { return new Point2D(Left, Top + Height); } }
        public Point2D BottomRight { get { return new Point2D(Left + Width, Top + Height); } }

        /// <summary>
        /// A side not listed in the switch is ignored, and the reference is not stored.
        /// </summary>
        public void AddReference(LayoutEngine.ItemSide src, LayoutReference newref)
        {
            switch(src)
            {
                case LayoutEngine.ItemSide.Bottom: RefsBottom.Add(newref); break;
                case LayoutEngine.ItemSide.Left: LeftRefs.Add(newref); break;
                case LayoutEngine.ItemSide.Right: RightRefs.Add(newref); break;
                case LayoutEngine.ItemSide.Top: TopRefs.Add(newref); break;
            }
        }

        public void SetRectangularReferencePositions()
        {
            // Sorting by the other table's position makes the endpoints along a side follow the
            // order of the tables they lead to.
            RefsBottom.SortByKey(r=>r.OtherTable(this).Left);
            TopRefs.SortByKey(r => r.OtherTable(this).Left);
            LeftRefs.SortByKey(r => r.OtherTable(this).Top);
            RightRefs.SortByKey(r => r.OtherTable(this).Top);

            // Each side runs from its top or left corner, and the vector points outward from the
            // table.
            ProcessReferences(TopRefs, TopLeft, TopRight, new Vector2D(0, -1));
            ProcessReferences(LeftRefs, TopLeft, BottomLeft, new Vector2D(-1, 0));
            ProcessReferences(RefsBottom, BottomLeft, BottomRight, new Vector2D(0, 1));
            ProcessReferences(RightRefs, TopRight, BottomRight, new Vector2D(1, 0));
        }

        private void ProcessReferences(List<LayoutReference> refs, Point2D intbeg, Point2D intend, Vector2D linedir)
        {
            if (refs.Count == 0)
                return;

            // For example, 3 references give a spacing of 0.25, so the points fall at 25%, 50% and
            // 75% of the side.
            float refIntervalSpace = 1.0f / (refs.Count + 1);
            float curDist = refIntervalSpace;
            Point2D curPt;

            foreach(LayoutReference r in refs)
            {
                curPt = intbeg + (intend - intbeg) * (double)curDist;
                // A reference from the table to itself passes both checks, so its start and end
                // land on the same point.
                if (r.FromTable == this)
                {
                    r.Start = curPt;
                    r.StartVec = linedir;
                }
                if (r.ToTable == this)
                {
                    r.End = curPt;
                    r.EndVec = linedir;
                }
                curDist += refIntervalSpace;
            }
        }

        List<double> _columnY = new List<double>();

        /// <summary>
        /// An index outside the recorded range, including a negative one, returns 0 instead of
        /// throwing.
        /// </summary>
        public double GetColumnJoinY(int columnIndex)
        {
            if (columnIndex >= 0 && columnIndex < _columnY.Count)
                return _columnY[columnIndex];
            else
                return 0;
        }

        /// <summary>
        /// adds vertical linking point for left-to-right connection
        /// </summary>
        /// <param name="y">vertical coordinate</param>
        public void AddColumnY(double y)
        {
            _columnY.Add(y);
        }
    }
}
