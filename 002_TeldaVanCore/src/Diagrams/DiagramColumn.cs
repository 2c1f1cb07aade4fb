/*
 * Wraps a ColumnInfo for diagram display, exposing its name, not-null flag and the image of a
 * TableColumnAppObject built from it. Both fields stay null with the parameterless constructor.
 */
using TeldaVan.Core.Utility;
using DbShell.Driver.Common.Structure;
using TeldaVan.Core.AppObjects;

namespace TeldaVan.Core.Diagrams
{
	public class DiagramColumn : ViewModelBase
	{
		public DiagramColumn()
		{
		}

		ColumnInfo _column;
		ColumnAppObject _appobj;
		public DiagramColumn(ColumnInfo column)
		{
			this._column = column;
			_appobj = new TableColumnAppObject(_column);
		}

		public string ColumnName => _column.Name;
		public bool NotNull => _column.NotNull;

		public string Image => _appobj.Image;
	}
}
