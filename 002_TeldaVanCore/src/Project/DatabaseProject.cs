/*
 * Opens a project as the folder that holds its project file, and loads every file under that
 * folder whose extension matches one of the item types. Each Open replaces the static Instance,
 * and UpdateProject rebuilds the item list from disk. AddProjectItem replaces any item of the same
 * name and writes the new one out at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TeldaVan.Core.Diagrams;
using TeldaVan.Core.Jobs;
using TeldaVan.Core.ListModels;
using TeldaVan.Core.ObjectView;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.Settings;

namespace TeldaVan.Core.Project
{
    /// <summary>
    /// A project is the folder of a .dbm file; every file below it whose extension belongs to a
    /// project item type is loaded as that item.
    /// </summary>
    public class DatabaseProject
    {
        /// <summary>
        /// UpdateProject calls each factory once only to read its Extension; if two types shared an
        /// extension, the later entry would win.
        /// </summary>
        static readonly Func<DatabaseProject, ProjectItemBase>[] ItemTypes =
        {
            p => new DatabaseProjectItem(p),
            p => new FavoriteProjectItem(p),
            p => new WorkspaceProjectItem(p),
            p => new DiagramProjectItem(p),
            p => new DataWidgetProjectItem(p),
            p => new ObjectBrowserProjectItem(p),
            p => new SqlProjectItem(p),
            p => new DbshProjectItem(p),
            p => new JobProjectItem(p),
        };

        List<ProjectItemBase> _items = new List<ProjectItemBase>();

        public static DatabaseProject Instance { get; private set; }

        public static string DefaultProjectFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "TeldaVan", "Default", "Default.dbm");

        DatabaseProject(string projectFile)
        {
            ProjectFolder = Path.GetDirectoryName(Path.GetFullPath(projectFile));
        }

        public string ProjectFolder { get; }

        public GeneralSettings GeneralSettings => GeneralSettings.Default;

        public static void Open(string projectFile)
        {
            if (!File.Exists(projectFile))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(projectFile)));
                // A missing project file is created with an empty Project element, so later opens
                // find it.
                File.WriteAllText(projectFile, "<Project />");
            }
            Instance = new DatabaseProject(projectFile);
            Instance.UpdateProject();
        }

        public IEnumerable<T> GetItems<T>() => _items.OfType<T>();

        public void AddProjectItem(ProjectItemBase item)
        {
            // Names compare without case, so adding "Sub\A.sql" replaces an existing "sub\a.sql".
            _items.RemoveAll(x => string.Equals(x.Name, item.Name, StringComparison.OrdinalIgnoreCase));
            _items.Add(item);
            SaveProjectItem(item);
        }

        public void SaveProjectItem(ProjectItemBase item) => item.Save();

        public void UpdateProject()
        {
            var types = new Dictionary<string, Func<DatabaseProject, ProjectItemBase>>(StringComparer.OrdinalIgnoreCase);
            foreach (var type in ItemTypes)
                types["." + type(this).Extension] = type;
            var items = new List<ProjectItemBase>();
            foreach (var file in Directory.GetFiles(ProjectFolder, "*", SearchOption.AllDirectories))
            {
                Func<DatabaseProject, ProjectItemBase> create;
                // "x.dawi.sql" is the content file of the item "x.dawi", not an item of its own.
                if (!types.TryGetValue(Path.GetExtension(file), out create) || types.ContainsKey(Path.GetExtension(Path.GetFileNameWithoutExtension(file))))
                    continue;
                // Each file gets a fresh item. Its Name is the path relative to the project
                // folder, e.g. folder P and file P\sub\a.sql give "sub\a.sql", which FullPath
                // joins back.
                var item = create(this);
                item.Name = file.Substring(ProjectFolder.Length + 1);
                item.Load();
                items.Add(item);
            }
            // The list is swapped whole after the scan, so items whose files were deleted drop
            // out, and the old list stays in use until the scan ends.
            _items = items;
        }
    }
}
