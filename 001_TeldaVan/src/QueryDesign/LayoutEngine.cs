/*
 * Builds a layout model from a query design. It creates one LayoutTable per table, sized from the
 * constants and holding the vertical centre of each column row. It also creates one
 * LayoutReference per ordered pair of tables, collecting all foreign keys between them. Each
 * static handler creates an engine for one message. PlaceTables puts the tables marked as new in
 * rows after the existing ones. PlaceReferences gives each reference a side of both tables from
 * their relative position and then has each reference generate its line points.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TeldaVan.Core.Diagrams;
using TeldaVan.Core.QueryDesign;

namespace TeldaVan.QueryDesign
{
    /// <summary>
    /// Places new query-design tables in rows and routes the join lines between them. Table sizes
    /// follow the table template of QueryDesignControl.xaml (TableWidth, HeaderHeight, RowHeight).
    /// References between the same two tables share one line.
    /// </summary>
    public class LayoutEngine
    {
        public enum LayoutAlgorithm { Rectangular, Polygonal }

        public enum ItemSide { Bottom, Left, Right, Top }

        public const double TableWidth = 150, HeaderHeight = 20, RowHeight = 16;

        readonly List<LayoutTable> _tables = new List<LayoutTable>();
        readonly List<LayoutReference> _refs = new List<LayoutReference>();

        public LayoutEngine(QueryDesignSubqueryModel query, ICollection<QueryDesignTable> newTables)
        {
            foreach (var table in query.Tables)
            {
                // Height grows with the column count, e.g. three columns give 20 + 16 × 3 = 68.
                var res = new LayoutTable(table, new Rect(table.Left, table.Top, TableWidth, HeaderHeight + RowHeight * table.Columns.Count)) { MustBePlaced = newTables.Contains(table) };
                for (int i = 0; i < table.Columns.Count; i++)
                    res.AddColumnY(HeaderHeight + RowHeight * i + RowHeight / 2);
                _tables.Add(res);
            }
            foreach (var fk in query.References)
            {
                // Keys are grouped by the ordered pair (Table1, Table2), so keys from A to B and
                // from B to A make two separate references.
                var res = _refs.FirstOrDefault(r => r.Fk1.Table1 == fk.Table1 && r.Fk1.Table2 == fk.Table2);
                if (res == null)
                {
                    res = new LayoutReference(this);
                    _refs.Add(res);
                }
                res.Fks.Add(fk);
            }
        }

        /// <summary>
        /// Only initialised here and never assigned, so PlaceReferences always runs the rectangular
        /// side assignment.
        /// </summary>
        public LayoutAlgorithm Algorithm { get; } = LayoutAlgorithm.Rectangular;

        public LayoutTable FindTable(QueryDesignTable table)
        {
            return _tables.FirstOrDefault(t => t.Table == table);
        }

        public static void HandlePlaceTables(PlaceQueryDesignTablesMessage msg)
        {
            new LayoutEngine(msg.QueryDesign, msg.Tables).PlaceTables();
        }

        public static void HandlePlaceReferences(QueryDesignPlaceReferencesMessage msg)
        {
            // No table counts as new, so only the reference lines are recomputed from the current
            // positions.
            new LayoutEngine(msg.Diagram, new QueryDesignTable[0]).PlaceReferences();
        }

        void PlaceTables()
        {
            // Tables not marked as new keep their positions and act as anchors for the ones being
            // placed.
            var placed = _tables.Where(t => !t.MustBePlaced).ToList();
            foreach (var table in _tables.Where(t => t.MustBePlaced))
            {
                // Each new table goes to the right of the last table in the placed list, at its
                // top and the minimum horizontal gap away; in a diagram with no placed tables the
                // first new one lands at (0,0).
                var last = placed.LastOrDefault();
                double left = last == null ? 0 : last.Right + LayoutConstants.MinHorizontalDistance;
                double top = last == null ? 0 : last.Top;
                // If that would pass the maximum diagram width, a new row starts at left 0, below
                // the lowest bottom of all placed tables plus the minimum vertical gap; a table
                // wider than the maximum still goes into its new row.
                if (last != null && left + table.Width > LayoutConstants.MaxDiagramWidth)
                {
                    left = 0;
                    top = placed.Max(t => t.Bottom) + LayoutConstants.MinVerticalDistance;
                }
                table.Left = left;
                table.Top = top;
                table.MustBePlaced = false;
                placed.Add(table);
            }
        }

        void PlaceReferences()
        {
            if (Algorithm == LayoutAlgorithm.Rectangular)
            {
                foreach (var r in _refs)
                {
                    // Horizontal separation is tested before vertical: a target whose left edge
                    // lies right of the source's right edge uses the source's Right and the
                    // target's Left side; rectangles that overlap on both axes fall to the last
                    // branch, the source's Top.
                    LayoutTable from = r.FromTable, to = r.ToTable;
                    if (to.Left > from.Right) { from.AddReference(ItemSide.Right, r); to.AddReference(ItemSide.Left, r); }
                    else if (to.Right < from.Left) { from.AddReference(ItemSide.Left, r); to.AddReference(ItemSide.Right, r); }
                    else if (to.Top > from.Bottom) { from.AddReference(ItemSide.Bottom, r); to.AddReference(ItemSide.Top, r); }
                    else { from.AddReference(ItemSide.Top, r); to.AddReference(ItemSide.Bottom, r); }
                }
                // All sides are assigned before any table spaces its reference positions, which is
                // why this is a separate loop.
                foreach (var t in _tables)
                    t.SetRectangularReferencePositions();
            }
            // Points are generated after positions are set, whatever the algorithm.
            foreach (var r in _refs)
                r.GeneratePoints();
        }
    }
}
