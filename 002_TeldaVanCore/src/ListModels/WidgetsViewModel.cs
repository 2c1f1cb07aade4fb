/*
 * Rebuilds a list of app objects from the widget and object-browser items of the database project,
 * and supplies the list's icon path and plural label.
 */
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.ProjectItems;

namespace TeldaVan.Core.ListModels
{
    public class WidgetsViewModel : ListToolViewModelBase<FileAppObject>
    {
        public void Reload()
        {
            // Clearing first stops repeated reloads from duplicating entries.
            Collection.Clear();

            // Each item is tested against both types, and items of any other type add nothing.
            foreach (var item in Project.DatabaseProject.Instance.GetItems<ProjectItemBase>())
            {
                var wi = item as ObjectView.DataWidgetProjectItem;
                if (wi != null)
                    Collection.Add(new WidgetAppObject(wi));


                var ob = item as ObjectView.ObjectBrowserProjectItem;
                if (ob != null)
                    Collection.Add(new BrowserAppObject(ob));
            }
        }

        public override string Image
        {
            get
            {
                return "/Images/widget_small.png";
            }
        }

        public override string PluralText
        {
            get
            {
                return "Widgets";
            }
        }
    }
}
