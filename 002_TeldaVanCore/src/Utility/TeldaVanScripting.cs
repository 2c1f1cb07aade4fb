/*
 * Fills a DbShell script context with application state: the modules path, the current database
 * structure, the module manager and a settings pack. When a current connection with stored
 * settings exists, it also adds that connection's database and server names and caches the
 * analysed structure of every opened connection. It then registers the modules folder and, if a
 * project is open, the project folder for file lookup. Finally it sets the default connection and
 * output folder. CreateShellContext builds a new ShellContext and runs this setup on it.
 */
using System.Linq;
using DbShell.Common;
using DbShell.Core.Runtime;
using TeldaVan.Core.Project;
using System.Windows;
using DbShell.Driver.Common;

namespace TeldaVan.Core.Utility
{
    /// <summary>
    /// Конфигурация скриптовой среды DBshell
    /// </summary>
    public static class TeldaVanScripting
    {
        /// <summary>
        /// Настройка контекста скриптования DbShell
        /// </summary>
        /// <param name="ctx">Контекст DbShell</param>
        public static void InitializeContext(DbShell.Common.IShellContext ctx)
        {
            ctx.SetVariable("ModulesPath", ModuleManager.BaseModulesPath);
            ctx.SetVariable("Database", DatabaseConnection.CurrentStructure);
            ctx.SetVariable("Modules", ModuleManager.Instance);
            ctx.SetVariable("Settings", new TeldaVanSettingsPack());
            // Without a current connection that has stored settings, scripts get neither the name
            // variables nor any cached database info.
            if (DatabaseConnection.Current != null && DatabaseConnection.Current.Stored != null)
            {
                ctx.SetVariable("DatabaseName", DatabaseConnection.Current.Stored.Database);
                ctx.SetVariable("ServerName", DatabaseConnection.Current.Stored.Server);

                foreach (DatabaseConnection c in DatabaseConnection.GetOpenedConnections())
                {
                    ctx.PutDatabaseInfoCache(
                        "sqlserver://" + c.FullConnectionString,
                        c.Analysed);
                }
            }

            // The modules folder is searched in ThisContext and All modes; the project folder
            // below is additionally searched in ThisFolder mode.
            ctx.AddSearchFolder(ResolveFileMode.ThisContext, ModuleManager.BaseModulesPath);
            ctx.AddSearchFolder(ResolveFileMode.All, ModuleManager.BaseModulesPath);
            ctx.SetDefaultConnection(DatabaseConnection.CurrentProvider);
            // With no open project, no default output folder is set and only the modules folder is
            // searched.
            if (DatabaseProject.Instance != null)
            {
                ctx.SetDefaultOutputFolder(DatabaseProject.Instance.ProjectFolder);
                ctx.AddSearchFolder(ResolveFileMode.ThisContext, DatabaseProject.Instance.ProjectFolder);
                ctx.AddSearchFolder(ResolveFileMode.ThisFolder, DatabaseProject.Instance.ProjectFolder);
                ctx.AddSearchFolder(ResolveFileMode.All, DatabaseProject.Instance.ProjectFolder);
            }
        }

        /// <summary>
        /// Дополнительные настройки для шаблона, например, подключение библиотек
        /// </summary>
        /// <param name="template">Экземпляр шаблона</param>
        public static void InitializeRazorTemplate(IRazorTemplate template)
        {
        }

       
        /// <summary>
        /// Создать контекст выполнения скриптов
        /// </summary>
        /// <returns></returns>
        public static IShellContext CreateShellContext()
        {
            // The context is created with a null argument and gets all its variables and folders
            // from InitializeContext.
            ShellContext ctx = new ShellContext(null);
            InitializeContext(ctx);

            return ctx;
        }
    }
}
