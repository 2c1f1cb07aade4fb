/*
 * Wraps one grid row by index and gets its data from the model through GetRowData on each Row
 * read. Cells are created lazily, one per display column. Edits are kept in Changes by
 * result-column index and take precedence over the row data when a cell is read.
 * NotifyCellsChanged refreshes the cells that exist and calls the optional callback with its
 * argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.GridView
{
    // A grid row; its values are read from the model's page on first use.
    public class CdlRowWrapper : ViewModelBase
    {
        readonly TableDataViewModelBase _model;
        List<CdlCellWrapper> _cells;
        bool _isCurrent;

        public CdlRowWrapper(TableDataViewModelBase model, int rowIndex)
        {
            _model = model;
            RowIndex = rowIndex;
        }

        public int RowIndex { get; }
        internal object[] Data { get; set; }
        internal object[] Stored { get; set; }
        /// <summary>
        /// Keys are result-column indexes (ResultIndex), not display-column positions.
        /// </summary>
        public Dictionary<int, object> Changes { get; } = new Dictionary<int, object>();
        public Action<object> CellsChangedAction { get; set; }
        public object CellsChangedActionArg { get; set; }
        public TableDataViewModelBase Model => _model;

        public object[] Row => _model.GetRowData(this);

        /// <summary>
        /// The cell list is built once, so its count is fixed by the number of display columns at
        /// first use.
        /// </summary>
        public List<CdlCellWrapper> Cells => _cells ?? (_cells = Enumerable.Range(0, _model.Display.Columns.Count).Select(i => new CdlCellWrapper(this, i)).ToList());

        public bool IsCurrent
        {
            get { return _isCurrent; }
            set
            {
                _isCurrent = value;
                NotifyChanged("IsCurrent");
            }
        }

        public void NotifyCellsChanged()
        {
            // Cells that were never created have nothing to refresh, so only the callback runs.
            _cells?.ForEach(c => c.Refresh());
            CellsChangedAction?.Invoke(CellsChangedActionArg);
        }
    }

    // One grid cell; Index is the position in the model's Display.Columns.
    public class CdlCellWrapper : ViewModelBase
    {
        public CdlCellWrapper(CdlRowWrapper row, int index)
        {
            RowWrapper = row;
            Index = index;
        }

        public CdlRowWrapper RowWrapper { get; }
        public int Index { get; }
        /// <summary>
        /// Null for a display column with no backing result column; such a cell has a null value
        /// and is never marked changed.
        /// </summary>
        int? ResultIndex => RowWrapper.Model.Display.Columns[Index].ResultIndex;

        public object Value
        {
            get
            {
                if (ResultIndex == null) return null;
                object changed;
                // A pending change is shown instead of the loaded value.
                return RowWrapper.Changes.TryGetValue(ResultIndex.Value, out changed) ? changed : RowWrapper.Row[ResultIndex.Value];
            }
            // Entering "" into a cell whose value is null stores null, so leaving an empty cell
            // does not turn null into an empty string. The model gets the display index.
            set { RowWrapper.Model.SetCellValue(RowWrapper, Index, value as string == "" && Value == null ? null : value); }
        }

        public bool IsChanged => ResultIndex.HasValue && RowWrapper.Changes.ContainsKey(ResultIndex.Value);

        public bool IsHighlighted => RowWrapper.Model.HighlightCondition != null && RowWrapper.Model.Matches(RowWrapper.Model.HighlightCondition, RowWrapper, ResultIndex);

        /// <summary>
        /// The reference commands cast the model to TableViewModel, so they fit only rows of such
        /// models, which IsReference reports.
        /// </summary>
        public bool IsReference => (RowWrapper.Model as TableViewModel)?.HasReferences == true;
        public ICommand OpenReferenceCommand => new RelayCommand(x => ((TableViewModel)RowWrapper.Model).OpenReference(RowWrapper, false));
        public ICommand MasterDetailCommand => new RelayCommand(x => ((TableViewModel)RowWrapper.Model).OpenReference(RowWrapper, true));

        /// <summary>
        /// Raises change notices for the three bound properties that depend on Changes, the row
        /// data and the highlight condition.
        /// </summary>
        internal void Refresh()
        {
            NotifyChanged("Value");
            NotifyChanged("IsChanged");
            NotifyChanged("IsHighlighted");
        }
    }
}
