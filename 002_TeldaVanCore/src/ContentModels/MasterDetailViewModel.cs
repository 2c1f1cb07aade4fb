/*
 * Pairs two table grids in one document and saves both, master first. It stays on the master's
 * connection and keeps the detail's foreign key filters in step with the master's current row
 * through messenger notifications.
 */
using System.Linq;
using DbShell.Driver.Common.Structure;
using GalaSoft.MvvmLight.Messaging;
using TeldaVan.Core.GridView;

namespace TeldaVan.Core.ContentModels
{
    // A table above the rows of a table that references it; the detail is filtered by the key of
    // the master's current row.
    public class MasterDetailViewModel : DocumentViewModel
    {
        public MasterDetailViewModel(TableDataViewModelBase master, TableDataViewModelBase detail, ForeignKeyInfo foreignKey)
        {
            Master = master;
            Detail = detail;
            RelatedConnection = master.RelatedConnection;
            // Every TableDataViewModelBase sent through the default messenger reaches this
            // handler. Only messages from the master go further, and only when it has a current
            // row and the detail's columns are loaded.
            Messenger.Default.Register<TableDataViewModelBase>(this, model =>
            {
                if (model != Master || model.CurrentRow == null || Detail.AllColumns == null) return;
                for (int i = 0; i < foreignKey.Columns.Count; i++)
                {
                    // Detail foreign key column i pairs with referenced column i of the master,
                    // whose value is read from the current row by column name.
                    var value = model.CurrentRow.Row[model.AllColumns.FindIndex(c => c.Name == foreignKey.RefColumns[i])];
                    // A null value gives NULL. Any other value gives '=' followed by its
                    // invariant-culture text in single quotes with inner quotes doubled, so O'Neil
                    // becomes ='O''Neil'.
                    Detail.GetFilter(Detail.AllColumns.First(c => c.Name == foreignKey.Columns[i])).FilterText = value == null ? "NULL" : "='" + System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture).Replace("'", "''") + "'";
                }
                Detail.UpdateIfChangedFilters();
            });
        }

        public TableDataViewModelBase Master { get; }
        public TableDataViewModelBase Detail { get; }
        public bool IsDetailActive { get; set; }
        public override string HeaderText => Master.HeaderText;
        public override DocumentConnectionMode ConnectionMode => DocumentConnectionMode.SingleConnection;

        /// <summary>
        /// Short-circuits: when the master's save fails, the detail is not saved.
        /// </summary>
        public override bool SaveToFile() => Master.SaveToFile() && Detail.SaveToFile();
    }
}
