using System;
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
            Name = Guid.NewGuid().ToString("N") + ".fav";
        }

        public override string Extension => "fav";

        [XmlElem]
        public string DisplayName { get; set; }
        [XmlElem]
        public string GroupName { get; set; }
        [XmlElem]
        public string ObjectKey { get; set; }

        public AppObject AppObject => AppObject.DeserializeFromObjectKey(ObjectKey);
    }
}
