/*
 * Project item type for content files with the extension "dia".
 */
using TeldaVan.Core.Project;
using TeldaVan.Core.ProjectItems;

namespace TeldaVan.Core.Diagrams.UI
{
}

namespace TeldaVan.Core.Diagrams
{
	public class DiagramProjectItem : ContentBasedProjectItem
	{
		public DiagramProjectItem(DatabaseProject project)
			: base(project)
		{
		}

		public override string Extension => "dia";
	}
}
