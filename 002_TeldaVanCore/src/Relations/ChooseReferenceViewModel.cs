/*
 * Lists a table's links in two groups: the foreign keys it owns, each shown with the table it
 * points to, and the foreign keys of other tables that point to it, each shown with its owner
 * table. SelectedValue holds the row that was picked.
 */
using System.Collections.Generic;
using System.Linq;
using DbShell.Driver.Common.Structure;

namespace TeldaVan.Core.Relations
{
    // The tables a table references and the tables that reference it, to pick one to follow.
    public class ChooseReferenceViewModel
    {
        public class TableDataItem
        {
            public TableInfo Table { get; set; }
            public ForeignKeyInfo ForeignKey { get; set; }
            /// <summary>
            /// A null Table leaves only the key name in parentheses, but ForeignKey must be set.
            /// </summary>
            public string Title => Table?.FullName + " (" + ForeignKey.Name + ")";
        }

        public class ReferenceGroup
        {
            public string Title { get; set; }
            public List<TableDataItem> Items { get; set; }
        }

        public ChooseReferenceViewModel(TableInfo table)
        {
            Groups = new List<ReferenceGroup>
            {
                new ReferenceGroup { Title = "References", Items = table.ForeignKeys.Select(fk => new TableDataItem { Table = fk.RefTable, ForeignKey = fk }).ToList() },
                new ReferenceGroup { Title = "Referenced by", Items = table.GetReferences().Select(fk => new TableDataItem { Table = fk.OwnerTable, ForeignKey = fk }).ToList() },
            };
        }

        public List<ReferenceGroup> Groups { get; }
        public TableDataItem SelectedValue { get; set; }
    }
}
