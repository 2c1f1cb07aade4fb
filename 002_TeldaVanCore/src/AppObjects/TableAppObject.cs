/*
 * Represents a database table tied to a project connection, which defaults to the current
 * connection at creation. It offers opening the table's data, editing its structure, exporting all
 * rows and adding the table to a query design. TableColumnAppObject wraps a single column, shown
 * under its name.
 */
using DbShell.Driver.Common.Sql;
using DbShell.Driver.Common.Structure;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.GridView;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Project;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.QueryDesign;
using TeldaVan.Core.TableEditor;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.AppObjects
{
    public class TableAppObject : AppObject
    {
        readonly DatabaseProjectItem _connection;

        public TableAppObject(TableInfo table, DatabaseProjectItem connection = null)
        {
            Structure = table;
            // Captured once, so the object keeps this connection even after the current connection
            // changes.
            _connection = connection ?? DatabaseConnection.CurrentItem;
        }

        DatabaseConnection Connection => DatabaseConnection.Of(_connection);

        public TableInfo Structure { get; private set; }

        public NameWithSchema FullName => Structure.FullName;

        public override string DisplayName => FullName.ToString();

        public override string Image => "/Images/tablesmall.png";

        public override string GetCoveringObjectKey() => "table:" + FullName;

        /// <summary>
        /// Compares full connection strings. A document without a bound connection counts as being
        /// on the current one, and both sides null also compare equal.
        /// </summary>
        public bool IsOnSameConnection(DocumentViewModel document) => (document.RelatedConnection ?? DatabaseConnection.CurrentItem)?.FullConnectionString == _connection?.FullConnectionString;

        public override void DefaultAction()
        {
            MainWindowModel.Instance.AddDocument(new TableViewModel(Structure, Connection));
        }

        [PopupMenu("Edit structure", Weight = MenuWeights.Edit1)]
        public void EditStructure() => MainWindowModel.Instance.AddDocument(new TableEditorViewModel(Structure, Connection));

        [PopupMenu("Export data", Weight = MenuWeights.ExportData)]
        public void ExportData()
        {
            var exporter = new TableDataExporter(FullName.Name, GetCoveringObjectKey());
            if (exporter.ShowDialog())
                exporter.Format.SaveData(new TableDataSource(Connection, SqlDumper.Format(Connection.Factory, "^select * ^from %f", FullName)), exporter.FileName);
        }

        [PopupMenu("Add to query design")]
        public void AddToQueryDesign()
        {
            // Reuses the active query design when there is one; otherwise a new one is opened and
            // the table is added to it.
            var design = MainWindowModel.Instance.ActiveDocument as QueryDesignViewModel;
            if (design == null)
                MainWindowModel.Instance.AddDocument(design = new QueryDesignViewModel());
            design.Query.AddTable(Structure);
        }
    }

    public abstract class ColumnAppObject : AppObject
    {
        public override string Image => "/Images/columnsmall.png";
    }

    public class TableColumnAppObject : ColumnAppObject
    {
        public TableColumnAppObject(ColumnInfo column)
        {
            Column = column;
        }

        public ColumnInfo Column { get; private set; }

        public override string DisplayName => Column.Name;
    }
}
