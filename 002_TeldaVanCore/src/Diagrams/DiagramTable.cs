/*
 * Holds one table placed on a diagram. Its position, header color and qualified name are saved
 * through XmlElem properties, while its columns, structure and reference lists are rebuilt at run
 * time. FillFromDatabase looks the name up in the current database structure and wraps each column
 * in a DiagramColumn, and ClearContent drops all of that again. Changing the position or color
 * notifies bindings and marks the parent diagram modified.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.Diagrams.UI;
using TeldaVan.Core.Interfaces;
using DbShell.Driver.Common.StructureProviders;
using TeldaVan.Core.Project;
using DbShell.Driver.Common.Structure;
using DbShell.Driver.Common.Utility;

namespace TeldaVan.Core.Diagrams
{
    public class DiagramTable : DiagramSelectableItem
    {
        private double _left;
        private double _top;

        /// <summary>
        /// Null until FillFromDatabase finds the table, and null again after ClearContent; Exists
        /// and AppObject both derive from it.
        /// </summary>
        public TableInfo Structure;

        [XmlElem]
        public double Left
        {
            get { return _left; }
            // There is no equality check, so assigning the same value still notifies and marks the
            // diagram modified, unlike IsHighlighted below.
            set
            {
                _left = value;
                NotifyChanged("Left");
                Parent.Modify();
            }
        }

        [XmlElem]
        public double Top
        {
            get { return _top; }
            set
            {
                _top = value;
                NotifyChanged("Top");
                Parent.Modify();
            }
        }
        
        [XmlElem]
        public NameWithSchema FullName { get; set; }

        public ObservableCollection<DiagramColumn> Columns { get; private set; }

        /// <summary>
        /// References where this table is the from side and the to side respectively; ClearContent
        /// empties both.
        /// </summary>
        public List<DiagramReference> RefsAsFrom = new List<DiagramReference>();
        public List<DiagramReference> RefsAsTo = new List<DiagramReference>();

        private string _headerColor = "Cyan";

        private bool _isHighlighted;

        public DiagramTable(DiagramViewModel parent)
            : base(parent)
        {
            Columns = new ObservableCollection<DiagramColumn>();
        }

        public void FillFromDatabase()
        {
            // Clearing first means a table that is no longer in the database ends with no columns
            // and Exists false, not with the old columns.
            Columns.Clear();
            Structure = DatabaseConnection.CurrentStructure.GetTable(FullName);
            if (Structure != null)
            {
                foreach (ColumnInfo column in Structure.Columns)
                {
                    Columns.Add(new DiagramColumn(column));
                }
            }
            // Exists is computed from Structure, so its notification is raised by name after
            // Structure is replaced.
            NotifyChanged("Exists");
        }

        public bool Exists { get { return Structure != null; } }

        public string TableName { get { return FullName.ToString(); } }

        public List<DiagramTable> SelectedItems { get { return Parent.SelectedItems; } }

        public TableAppObject AppObject
        {
            get
            {
                // Each read wraps Structure in a new TableAppObject, and returns null when the
                // table was not found.
                var tbl = Structure;
                if (tbl!=null)
                    return new TableAppObject(tbl);                
                return null;
            }
        }

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                if (_isHighlighted != value)
                {
                    _isHighlighted = value;
                    NotifyChanged("IsHighlighted");                    
                }
            }
        }

        public void ClearContent()
        {
            Structure = null;
            RefsAsFrom.Clear();
            RefsAsTo.Clear();
            Columns.Clear();
        }

        [XmlElem]
        public string HeaderColor
        {
            get { return _headerColor; }
            set
            {
                _headerColor = value;
                NotifyChanged("HeaderColor");
                Parent.Modify();
            }
        }

        public override string ToString()
        {
            return TableName;
        }
    }
}
