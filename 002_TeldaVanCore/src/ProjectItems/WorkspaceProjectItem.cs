/*
 * A workspace is a set of XmlElem flags plus the connection and database names it is tied to.
 * Workspaces come from two places: predefined ones in the Workspaces folder next to the
 * application, and the project's own items. GetWorkspaces merges both, with the predefined ones
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DbShell.Driver.Common.Utility;
using TeldaVan.Core.Project;

namespace TeldaVan.Core.ProjectItems
{
    public class WorkspaceProjectItem : ProjectItemBase
    {
        static string PredefinedFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Workspaces");

        public WorkspaceProjectItem(DatabaseProject project)
            : base(project)
        {
        }

        public override string Extension => "wspace";

        public bool IsPredefinedWorkspace { get; private set; }

        /// <summary>
        /// Predefined items are looked up by name in the application folder; all others under the
        /// project folder.
        /// </summary>
        public override string PropertiesFilePath => IsPredefinedWorkspace ? Path.Combine(PredefinedFolder, Name) : FullPath;

        public string DisplayName => Path.GetFileNameWithoutExtension(Name);

        /// <summary>
        /// Sibling files named after the properties file, e.g. "Dev.wspace" gives
        /// "Dev.wspace.layout" and "Dev.wspace.documents".
        /// </summary>
        public string LayoutFileName => PropertiesFilePath + ".layout";

        public string DocumentsFileName => PropertiesFilePath + ".documents";

        [XmlElem]
        public bool SaveCurrentConnection { get; set; }
        [XmlElem]
        public bool SaveToolLayout { get; set; }
        [XmlElem]
        public bool CloseAllDocuments { get; set; }
        [XmlElem]
        public bool HideAllDocuments { get; set; }
        [XmlElem]
        public bool TemporaryWorkspace { get; set; }
        [XmlElem]
        public bool SwitchOnDocumentOpen { get; set; }
        [XmlElem]
        public bool SwitchOnConnectionChange { get; set; }
        [XmlElem]
        public string ConnectionName { get; set; }
        [XmlElem]
        public string DatabaseName { get; set; }

        public static IEnumerable<WorkspaceProjectItem> GetWorkspaces()
        {
            var res = new List<WorkspaceProjectItem>();
            if (Directory.Exists(PredefinedFolder))
            {
                // Only top-level files are read; subfolders of the predefined folder are not
                // searched.
                foreach (var file in Directory.GetFiles(PredefinedFolder, "*.wspace"))
                {
                    // Project may be null here, but Load still works because a predefined item's
                    // path does not use the project.
                    var item = new WorkspaceProjectItem(DatabaseProject.Instance) { Name = Path.GetFileName(file), IsPredefinedWorkspace = true };
                    item.Load();
                    res.Add(item);
                }
            }
            // With no open project, only the predefined workspaces are returned.
            if (DatabaseProject.Instance != null)
                res.AddRange(DatabaseProject.Instance.GetItems<WorkspaceProjectItem>());
            return res;
        }
    }
}
