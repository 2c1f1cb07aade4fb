/*
 * A favourite kept as a .fav file: a display name, a group, an object key, an action, and the
 * connections and workspaces it belongs to. The last two are stored as '|'-joined strings and
 * exposed as lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DbShell.Driver.Common.Utility;
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.Project;

namespace TeldaVan.Core.ProjectItems
{
    public class FavoriteProjectItem : ProjectItemBase
    {
        public static bool IsFilteringFavorites { get; set; }

        public FavoriteProjectItem(DatabaseProject project)
            : base(project)
        {
            // A new favourite gets a unique file name; when the project is loaded, UpdateProject
            // overwrites it with the file's relative path.
            Name = Guid.NewGuid().ToString("N") + ".fav";
        }

        public override string Extension => "fav";

        [XmlElem]
        public string DisplayName { get; set; }
        [XmlElem]
        public string GroupName { get; set; }
        [XmlElem]
        public string ObjectKey { get; set; }
        [XmlElem]
        public string Action { get; set; }
        [XmlElem]
        public string ConnectionNames { get; set; }
        [XmlElem]
        public string WorkspaceNames { get; set; }

        public List<string> Connections
        {
            // Null stays null, but an empty string gives a list with one empty name, and a name
            // containing '|' comes back split in two.
            get { return ConnectionNames?.Split('|').ToList(); }
            set { ConnectionNames = value == null ? null : string.Join("|", value); }
        }

        public List<string> Workspaces
        {
            get { return WorkspaceNames?.Split('|').ToList(); }
            set { WorkspaceNames = value == null ? null : string.Join("|", value); }
        }

        /// <summary>
        /// Deserialized again on each read.
        /// </summary>
        public AppObject AppObject => AppObject.DeserializeFromObjectKey(ObjectKey);
    }
}
