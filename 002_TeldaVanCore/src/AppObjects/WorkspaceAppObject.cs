using System.IO;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Project;
using TeldaVan.Core.ProjectItems;

namespace TeldaVan.Core.AppObjects
{
    public class WorkspaceAppObject : AppObject
    {
        readonly WorkspaceProjectItem _item;

        public WorkspaceAppObject(WorkspaceProjectItem item)
        {
            _item = item;
        }

        public override string DisplayName => _item.DisplayName;

        public override string GetCoveringObjectKey() => "workspace:" + _item.Name;

        public void RemoveWorkspace()
        {
            foreach (var file in new[] { _item.FullPath, _item.LayoutFileName, _item.DocumentsFileName })
            {
                if (File.Exists(file))
                    File.Delete(file);
            }
            DatabaseProject.Instance.UpdateProject();
        }

        public void AddToFavorites()
        {
            DatabaseProject.Instance.AddProjectItem(new FavoriteProjectItem(DatabaseProject.Instance)
            {
                DisplayName = DisplayName,
                GroupName = "Workspaces",
                ObjectKey = GetCoveringObjectKey(),
            });
            MainWindowModel.Instance.ReloadFavorites();
        }
    }
}
