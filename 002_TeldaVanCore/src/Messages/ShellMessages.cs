/*
 * Signal types for shell events; only RowCountsLoaded carries data, the database project item it
 * concerns.
 */
namespace TeldaVan.Core.Messages
{
    public class NotifyTreeSearchStart
    {
    }

    public class NotifyTreeSearchEnd
    {
    }

    public class SettingsChanged
    {
    }

    public class CurrentStructureLoaded
    {
    }

    public class RowCountsLoaded
    {
        public TeldaVan.Core.ProjectItems.DatabaseProjectItem ProjectItem;
    }
}
