/*
 * Code-behind for a favorites panel that rebuilds a favorite entry's context menu each time it
 * opens and accepts app objects dropped onto a group expander. The menu handler first clears
 * entries after the separator and relabels the filtering toggle from the static flag on
 * FavoriteProjectItem. It then appends commands built from the entry's app object. The drop
 * handler turns each dropped object into a favorite item in the expander's group, adds it to the
 * shared DatabaseProject instance, and then reloads favorites through the main window model.
 */
using System.Windows.Controls;
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.ListModels;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.Project;
using TeldaVan.Core.Utility;

namespace TeldaVan.Controls
{
    public partial class FavoritesControl : UserControl
    {
        public FavoritesControl()
        {
            InitializeComponent();
        }

        private void mnuOpening(object sender, ContextMenuEventArgs e)
        {
            var parent = (Grid)sender;
            parent.ContextMenu.Items.DeleteMenuItemsAfterSeparator();

            foreach (var item in parent.ContextMenu.Items)
            {
                var mnu = item as MenuItem;
                if (mnu != null && mnu.Name == "mnuSetFiltering")
                {
                    // The label is read from the static flag on every opening, so it names the
                    // action opposite to the current filtering state.
                    mnu.Header = FavoriteProjectItem.IsFilteringFavorites ? "Disable filtering" : "Enable filtering";
                }
            }

            var vm = (FavoriteItemViewModel)parent.DataContext;
            var obj = vm.Item.AppObject;
            
            // Entries without an app object get only the fixed menu items.
            if (obj != null)
            {
                var builder = new MenuBuilder();
                builder.AddObject(obj, false);
                builder.GetMenuItems(parent.ContextMenu.Items);
            }

        }

        private void expanderDragOver(object sender, System.Windows.DragEventArgs e)
        {
            // Only drags that carry the "ArrayOfAppObjects" format are accepted, as copies; any
            // other drag shows the no-drop effect.
            if (e.Data.GetDataPresent("ArrayOfAppObjects"))
            {
                e.Effects = System.Windows.DragDropEffects.Copy;
                e.Handled = true;
            }
            else
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
        }

        private void expanderDrop(object sender, System.Windows.DragEventArgs e)
        {
            var arr = (AppObject[]) e.Data.GetData("ArrayOfAppObjects");
            if (arr == null) return;

            var expander = (Expander) sender;
            // The target group comes from the expander's data context, so every dropped object
            // lands in the group it was dropped on.
            var group = (FavoriteGroup) expander.DataContext;
            
            foreach (var appObject in arr)
            {
                var item = new FavoriteProjectItem(DatabaseProject.Instance)
                {
                    DisplayName = appObject.DisplayName,
                    GroupName = group.DisplayName,
                    ObjectKey = appObject.GetCoveringObjectKey(),
                };
                
                DatabaseProject.Instance.AddProjectItem(item);
            }
            
            // The reload runs once, after all dropped items have been added, rather than once per
            // item.
            MainWindowModel.Instance.ReloadFavorites();
            e.Handled = true;
        }
    }
}
