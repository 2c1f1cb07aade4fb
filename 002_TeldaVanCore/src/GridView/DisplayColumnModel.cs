/*
 * Holds the header and column-manager state of one display column. Changes to visibility and
 * freezing are copied into the model's HiddenColumnsInColumnManager and FrozenColumns by
 * UniquePath and are announced through events for the view. HideOnCreate and FreezeOnCreate set
 * the starting state directly, without those collections or events. The filter object comes from
 * the model.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using TeldaVan.Core.Filtering;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.GridView
{
    // Header and column-manager state of one display column.
    public class DisplayColumnModel : ViewModelBase
    {
        readonly TableDataViewModelBase _model;
        bool _isColumnVisible = true, _isFrozenColumn, _unlimitedWidth;

        public DisplayColumnModel(DisplayColumn column, TableDataViewModelBase model)
        {
            Column = column;
            _model = model;
            Filter = model.GetFilter(column);
            // The second argument of SetSort is true for descending order.
            SortAscendingCommand = new RelayCommand(x => model.SetSort(column, false));
            SortDescendingCommand = new RelayCommand(x => model.SetSort(column, true));
        }

        public event Action<DisplayColumnModel, bool> ColumnVisibilityChanged;
        public event Action<DisplayColumnModel, bool> ColumnFrozenChanged;

        public DisplayColumn Column { get; }
        public string Title => Column.Name;
        public ColumnFilterModel Filter { get; }
        public bool IsFiltered => !string.IsNullOrEmpty(Filter.Key);
        public Action<DisplayColumnModel> SetLimitedWidth { get; set; }
        public DataGridColumn RealColumn { get; set; }
        public ICommand SortAscendingCommand { get; }
        public ICommand SortDescendingCommand { get; }

        public bool IsColumnVisible
        {
            get { return _isColumnVisible; }
            set
            {
                // Setting the same value does nothing, so the collections and the event change
                // only on a real change.
                if (_isColumnVisible == value) return;
                _isColumnVisible = value;
                // The path is removed first and then added back only when hidden, so the
                // collection holds it at most once.
                _model.HiddenColumnsInColumnManager.Remove(Column.UniquePath);
                if (!value) _model.HiddenColumnsInColumnManager.Add(Column.UniquePath);
                NotifyChanged("IsColumnVisible");
                ColumnVisibilityChanged?.Invoke(this, value);
            }
        }

        public bool IsFrozenColumn
        {
            get { return _isFrozenColumn; }
            set
            {
                if (_isFrozenColumn == value) return;
                _isFrozenColumn = value;
                _model.FrozenColumns.Remove(Column.UniquePath);
                if (value) _model.FrozenColumns.Add(Column.UniquePath);
                NotifyChanged("IsFrozenColumn");
                ColumnFrozenChanged?.Invoke(this, value);
            }
        }

        public bool ColumnIsUnlimitedWidth
        {
            get { return _unlimitedWidth; }
            set
            {
                _unlimitedWidth = value;
                NotifyChanged("ColumnIsUnlimitedWidth");
                // The width callback runs on every set, even when the value is unchanged.
                SetLimitedWidth?.Invoke(this);
            }
        }

        /// <summary>
        /// Only the field changes: no notice, no model collection update and no event, so the
        /// caller must keep the model's collections in step.
        /// </summary>
        public void HideOnCreate() => _isColumnVisible = false;

        public void FreezeOnCreate() => _isFrozenColumn = true;

        public void ChangeFilterIcons() => NotifyChanged("IsFiltered");
    }
}
