/*
 * View-model types for a diagram. Tables and references form a QuikGraph bidirectional graph in
 * which each reference is an edge from its FromTable to its ToTable, and every item keeps the
 * DiagramViewModel it belongs to.
 */
namespace TeldaVan.Core.Diagrams
{
    public class DiagramItemBase : Utility.ViewModelBase
    {
        public DiagramViewModel Parent { get; private set; }

        public DiagramItemBase(DiagramViewModel parent)
        {
            this.Parent = parent;
        }
    }

    public class DiagramReference : DiagramItemBase, QuikGraph.IEdge<DiagramTable>
    {
        public DiagramTable FromTable, ToTable;

        public DiagramReference(DiagramViewModel parent, DiagramTable fromTable, DiagramTable toTable) : base(parent)
        {
            FromTable = fromTable;
            ToTable = toTable;
        }

        #region IEdge<DiagramTable> Members

        /// <summary>
        /// The edge source and target map onto FromTable and ToTable.
        /// </summary>
        public DiagramTable Source
        {
            get { return FromTable; }
        }

        public DiagramTable Target
        {
            get { return ToTable; }
        }

        #endregion
    }

    public class DiagramSelectableItem : DiagramItemBase
    {
        bool _isSelected;

        public DiagramSelectableItem(DiagramViewModel parent) : base(parent)
        {
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Only an actual change raises the property notification and tells the parent that
                // the selection changed, so setting the same value again does nothing.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyChanged("IsSelected");
                    Parent.ChangedSelection();
                }
            }
        }

    }

    public class DiagramGraph : QuikGraph.BidirectionalGraph<DiagramTable, DiagramReference>
    {
        public DiagramViewModel Model;
        public DiagramGraph(DiagramViewModel model)
        {
            Model = model;
        }
    }
}
