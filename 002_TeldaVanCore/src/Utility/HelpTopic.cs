/*
 * Enumerates help topics, each with an explicit numeric value; None is zero.
 */
namespace TeldaVan.Core.Utility {
    public enum HelpTopic {
        None = 0,
        Filters = 1,
        GeoSQL = 2,
        ColumnFilter = 3,
        FilteringRowByExpression = 4
    }
}
