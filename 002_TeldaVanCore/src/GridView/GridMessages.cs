/*
 * Message types that grid models and views exchange through the messenger. Each one carries Model,
 * so receivers can tell which grid it concerns.
 */
using System.Collections.Generic;

namespace TeldaVan.Core.GridView
{
    public class GoToRowMessage
    {
        public TableDataViewModelBase Model;
        public int Row;
    }

    public class ResetFilterIconsMessage
    {
        public TableDataViewModelBase Model;
    }

    // Filled in by the view that shows Model.
    public class GetCurrentCellMessage
    {
        public TableDataViewModelBase Model;
        public CdlRowWrapper Row;
        /// <summary>
        /// Display-column index; CellDataViewModel uses it to index the row's Cells.
        /// </summary>
        public int Column;
    }

    public class ColumnVisibilityBatchFinished
    {
        public TableDataViewModelBase Model;
    }

    public class DeterminePageVisibilityMessage
    {
        public TableDataViewModelBase Model;
        public IEnumerable<CdlRowWrapper> Rows;
        public bool IsPageVisible;
    }

    public class ClosedSearchMessage
    {
        public TableDataViewModelBase Model;
    }
}
