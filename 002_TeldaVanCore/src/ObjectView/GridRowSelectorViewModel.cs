/*
 * Read-only, single-selection grid over stored rows that turns the selected row into the one
 * checked key. When a key column index has been set, each selection change replaces the checked
 * keys with that column's value from the first selected row, converted to text.
 */
#region Using Directives

using System.Linq;
using DbShell.Driver.Common.Structure;
using DbShell.Driver.Common.CommonDataLayer;
using DbShell.Excel;
using System.Data.SqlClient;
using System.Data.Common;
using TeldaVan.Core.Dialogs;
using DbShell.Common.Logging;
using DbShell.Driver.Common.Sql;
using TeldaVan.Core.Project;
using TeldaVan.Core.GridView;
using TeldaVan.Core.Maps;
using TeldaVan.Core.Widgets.Editor;
using DbShell.Driver.Sqlite;
using TeldaVan.Core.DialogModels;
using DbShell.Driver.Common.Utility;

#endregion

namespace TeldaVan.Core.ObjectView
{
    public class GridRowSelectorViewModel : SqliteStoragePagingModel
    {
        public GridRowSelectorViewModel(SqliteStorage fileData) : base(fileData)
        {
        }

        public override bool IsReadOnly
        {
            get { return true; }
        }

        public override bool AllowMultiSelect
        {
            get { return false; }
        }

        protected override void AfterSetSelection()
        {
            // Nothing happens while no key column index is set or no row is selected.
            if (_checkedKeyIndex != null && Selection.Rows.Any())
            {
                var v = Selection.CdlRows.First().Row[_checkedKeyIndex.Value].SafeToString();
                SetCheckedKeys(new[] { v });
            }
        }        
    }
}
