using System;
using System.IO;
using System.Threading.Tasks;

namespace TeldaVan.Core.Project
{
    /// <summary>
    /// Packages are module folders placed in the user's Packages folder; upgrading copies the
    /// newer files of each into the modules folder, used from the next start.
    /// </summary>
    public class PackageManager
    {
        public static PackageManager Instance { get; } = new PackageManager();

        static string PackagesPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TeldaVan", "Packages");

        public void StartUpgradeTask()
        {
            Task.Run(() =>
            {
                if (!Directory.Exists(PackagesPath))
                    return;
                foreach (var file in Directory.GetFiles(PackagesPath, "*", SearchOption.AllDirectories))
                {
                    var target = Path.Combine(ModuleManager.BaseModulesPath, file.Substring(PackagesPath.Length + 1));
                    if (File.Exists(target) && File.GetLastWriteTimeUtc(target) >= File.GetLastWriteTimeUtc(file))
                        continue;
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target, true);
                }
            });
        }
    }
}
