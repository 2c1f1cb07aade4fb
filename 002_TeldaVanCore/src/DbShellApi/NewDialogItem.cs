/*
 * Describes an entry for a new-item dialog (folder, name, description, image) and registers with
 * ModuleManager when its script runs. Its child commands are not run at that point; Create runs
 * them later in a fresh runner.
 */
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.DbShellApi.Utility;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Project;
using TeldaVan.Core.Utility;
using DbShell.Common;
using DbShell.Core;
using DbShell.Core.Runtime;
using DbShell.Core.Utility;

namespace TeldaVan.Core.DbShellApi
{
    public class NewDialogItem : RunnableWrapper, IAddonHolder
    {
        [XamlProperty]
        public string Folder { get; set; }

        [XamlProperty]
        public string Name { get; set; }

        [XamlProperty]
        public string Description { get; set; }

        [XamlProperty]
        public string Image { get; set; }

        [XamlProperty]
        public bool IsDefault { get; set; }

        [XamlProperty]
        public string AddonId { get; set; }

        protected override void MakeRegistrations()
        {
            ModuleManager.Instance.Add(this);
        }

        public void Create()
        {
            // Runs the children synchronously through RunSync, in a new runner loaded with the
            // project folder.
            RunSync(new object[] {});
        }
    }
}
