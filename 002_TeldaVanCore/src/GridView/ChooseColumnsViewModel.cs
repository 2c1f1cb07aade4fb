/*
 * Edits the list of column paths a grid shows, starting from the display's current columns.
 * GetLayout packs the list with the model, and ColumnLayout.Apply passes it to SetColumnLayout;
 * the grid is unchanged until then.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TeldaVan.Core.GridView
{
    // The shown columns of a grid in their order; the result is applied by ColumnLayout.Apply.
    public class ChooseColumnsViewModel
    {
        readonly TableDataDisplay _display;

        public class ActiveColumnItem
        {
            public string Path { get; set; }
        }

        public ChooseColumnsViewModel(TableDataDisplay display)
        {
            _display = display;
            // The list starts from the columns shown now, in their current order.
            ActiveColumns = new ObservableCollection<ActiveColumnItem>(display.Columns.Select(x => new ActiveColumnItem { Path = x.UniquePath }));
        }

        public ObservableCollection<ActiveColumnItem> ActiveColumns { get; }

        public void SetActive(string path, bool active)
        {
            var item = ActiveColumns.FirstOrDefault(x => x.Path == path);
            // Adding puts the path at the end; a path already in the list is not added twice.
            if (!active && item != null) ActiveColumns.Remove(item);
            if (active && item == null) ActiveColumns.Add(new ActiveColumnItem { Path = path });
        }

        public void Move(ActiveColumnItem item, int delta)
        {
            int index = ActiveColumns.IndexOf(item);
            // The item must be in the list, and index plus delta must be a valid position, for
            // example -1 to move up.
            ActiveColumns.Move(index, index + delta);
        }

        public void Reset()
        {
            ActiveColumns.Clear();
            // Reset brings back every column of the model, in the model's order.
            foreach (var col in _display.Model.AllColumns)
                ActiveColumns.Add(new ActiveColumnItem { Path = col.UniquePath });
        }

        public void SortColumns()
        {
            // Sorts by path with the default string comparer.
            var sorted = ActiveColumns.OrderBy(x => x.Path).ToList();
            ActiveColumns.Clear();
            sorted.ForEach(ActiveColumns.Add);
        }

        public ColumnLayout GetLayout() => new ColumnLayout { Model = _display.Model, Columns = ActiveColumns.Select(x => x.Path).ToList() };
    }

    public class ColumnLayout
    {
        public TableDataViewModelBase Model { get; set; }
        public List<string> Columns { get; set; }

        public void Apply() => Model.SetColumnLayout(Columns);
    }
}
