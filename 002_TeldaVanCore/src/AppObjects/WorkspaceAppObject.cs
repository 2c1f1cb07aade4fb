/*
 * Lets a saved workspace be opened, removed or added to the favorites. Opening may close all
 * documents, then loads the workspace's documents file, applies the hide setting and tool layout,
 * reopens its connection and records it as the current workspace. Removal deletes the workspace's
 * three files and refreshes the project.
 */
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using TeldaVan.Core.Messages;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Project;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.Settings;

namespace TeldaVan.Core.AppObjects
{
    public class WorkspaceAppObject : AppObject
    {
        /// <summary>
        /// Static, so it is shared by every instance: a nested DefaultAction of any workspace is
        /// ignored while one is opening.
        /// </summary>
        static bool _opening;
        readonly WorkspaceProjectItem _item;

        public WorkspaceAppObject(WorkspaceProjectItem item)
        {
            _item = item;
        }

        public override string DisplayName => _item.DisplayName;

        public override string GetCoveringObjectKey() => "workspace:" + _item.Name;

        // Restores the saved documents, tool layout (or the predefined one) and connection.
        // Opening it may change the connection or open documents, which must not switch workspaces again.
        public override void DefaultAction()
        {
            if (_opening)
                return;
            _opening = true;
            try
            {
                var main = MainWindowModel.Instance;
                // Returns before anything changes if the user refuses to close the open documents.
                if (_item.CloseAllDocuments && !main.AllowCloseDocuments())
                    return;
                if (_item.CloseAllDocuments)
                    foreach (var document in main.AllDocuments.ToList())
                        main.ClosedDocument(document);
                main.LoadDocuments(_item.DocumentsFileName);
                GeneralSettings.Default.HideDocuments = _item.HideAllDocuments;
                main.HandleDocumentsSwitch();
                // Without a saved tool layout, LayoutFile is null and only the predefined classic
                // layout name is sent.
                Messenger.Default.Send(new LoadWorkspaceLayout { LayoutFile = _item.SaveToolLayout ? _item.LayoutFileName : null, PredefinedLayoutName = "TeldaVan.Data.Classic.layout" });
                if (_item.ConnectionName != null)
                    main.OpenConnection(_item.ConnectionName, _item.DatabaseName);
                if (!_item.TemporaryWorkspace)
                    main.CurrentWorkspaceName = _item.DisplayName;
            }
            finally
            {
                // Reset in finally, so an exception during opening does not block later opens.
                _opening = false;
            }
        }

        public void RemoveWorkspace()
        {
            // Deletes the workspace file, its layout file and its documents file, skipping any
            // that do not exist.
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
            // The new favorite is stored first and then the favorites list is reloaded, so it
            // shows up immediately.
            MainWindowModel.Instance.ReloadFavorites();
        }
    }
}
