using DbShell.Driver.Common.Sql;
using DbShell.Driver.Common.Structure;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Project;
using TeldaVan.Core.ProjectItems;

namespace TeldaVan.Core.AppObjects
{
    public class TableAppObject : AppObject
    {
        readonly DatabaseProjectItem _connection = DatabaseConnection.CurrentItem;

        public TableAppObject(TableInfo table)
        {
            Structure = table;
        }

        public TableInfo Structure { get; private set; }

        public NameWithSchema FullName => Structure.FullName;

        public override string DisplayName => FullName.ToString();

        public override string Image => "/Images/tablesmall.png";

        public override string GetCoveringObjectKey() => "table:" + FullName;

        public bool IsOnSameConnection(DocumentViewModel document) => (document.RelatedConnection ?? DatabaseConnection.CurrentItem)?.FullConnectionString == _connection?.FullConnectionString;

        public override void DefaultAction()
        {
            MainWindowModel.Instance.NewSqlWindow(SqlDumper.Format(DatabaseConnection.CurrentFactory, "^select * ^from %f", FullName));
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
