/*
 * Holds the state that tree nodes share: the mode, the databases checked in CheckDatabases mode,
 * and the node last notified of selection. CreateServerNodes groups the project's database items
 * by server, sorted by server name.
 */
using System.Collections.Generic;
using System.Linq;
using TeldaVan.Core.Project;
using TeldaVan.Core.ProjectItems;

namespace TeldaVan.Core.TreeModel
{
    public enum TreeMode
    {
        FullTree,
        CheckDatabases
    }

    public class TreeManager
    {
        public TreeMode Mode { get; set; }

        public List<DatabaseProjectItem> CheckedDatabases { get; } = new List<DatabaseProjectItem>();

        /// <summary>
        /// DatabaseTreeNode sets this so that selecting the same database again does nothing.
        /// </summary>
        internal TreeNodeBase LastNotified { get; set; }

        internal IEnumerable<TreeNodeBase> CreateServerNodes()
        {
            if (DatabaseProject.Instance == null)
                return new TreeNodeBase[0];
            return DatabaseProject.Instance.GetItems<DatabaseProjectItem>()
                .GroupBy(i => i.Stored.Server)
                .OrderBy(g => g.Key)
                .Select(g => new ServerTreeNode(g.Key, g.Select(i => new DatabaseTreeNode(this, i))))
                .ToList();
        }
    }
}
