using System.IO;
using System.Linq;
using DbShell.Common;
using DbShell.Core.Runtime;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.Project
{
    public static class CoreLoader
    {
        /// <summary>
        /// Runs every module script (*.dbsh) under the modules folder, in path order, so its
        /// commands register their addons with ModuleManager.
        /// </summary>
        public static void Load()
        {
            if (!Directory.Exists(ModuleManager.BaseModulesPath))
                return;
            foreach (var file in Directory.GetFiles(ModuleManager.BaseModulesPath, "*.dbsh", SearchOption.AllDirectories).OrderBy(f => f))
            {
                using (var runner = new ShellRunner())
                {
                    runner.LoadObject((IRunnable)ShellLoader.LoadString(File.ReadAllText(file)), Path.GetDirectoryName(file));
                    TeldaVanScripting.InitializeContext(runner.Context);
                    runner.Run();
                }
            }
        }
    }
}
