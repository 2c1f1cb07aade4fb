/*
 * Registers itself with ModuleManager when its script runs, and later supplies its text content,
 * tagged by AddonId and FileType, through LoadDefinition.
 */
using TeldaVan.Core.DbShellApi.Utility;
using TeldaVan.Core.Project;
using TeldaVan.Core.Utility;
using DbShell.Common;
using DbShell.Core.Utility;

namespace TeldaVan.Core.DbShellApi
{
    public class Highlighter : TextHolderBase, IAddonHolder
    {
        protected override void DoRun(IShellContext context)
        {
            ModuleManager.Instance.Add(this);
        }

        [XamlProperty]
        public string AddonId { get; set; }

        [XamlProperty]
        public string FileType { get; set; }

        public string LoadDefinition()
        {
            var vars = new GlobalModel();
            // Uses a freshly created shell context rather than one from a run, so it can be called
            // outside a script run.
            return LoadTextContent(vars, context: TeldaVanScripting.CreateShellContext());
        }
    }
}
