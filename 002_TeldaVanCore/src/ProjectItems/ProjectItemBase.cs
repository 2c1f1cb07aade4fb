/*
 * Base classes for project items. ProjectItemBase reads and writes an item's XmlElem properties as
 * an XML file at PropertiesFilePath. ContentBasedProjectItem turns that off and keeps the item's
 * file as plain text in Content instead. Subclasses choose the paths by overriding them.
 */
using System.IO;
using System.Xml;
using DbShell.Driver.Common.Utility;
using TeldaVan.Core.Project;

namespace TeldaVan.Core.ProjectItems
{
    public abstract class ProjectItemBase
    {
        protected ProjectItemBase(DatabaseProject project)
        {
            Project = project;
        }

        public DatabaseProject Project { get; private set; }

        public string Name { get; set; }

        public virtual string Extension => null;

        /// <summary>
        /// Name is a path relative to the project folder, so items in subfolders resolve as well.
        /// </summary>
        public string FullPath => Path.Combine(Project.ProjectFolder, Name);

        public virtual string PropertiesFilePath => FullPath;

        public virtual void Load()
        {
            // A missing file leaves the properties at their defaults instead of failing.
            if (PropertiesFilePath == null || !File.Exists(PropertiesFilePath))
                return;
            var doc = new XmlDocument();
            // With no resolver, DTDs or external entities named in the file are not fetched during
            // loading.
            doc.XmlResolver = null;
            doc.Load(PropertiesFilePath);
            XmlTool.LoadProperties(this, doc.DocumentElement);
        }

        public virtual void Save()
        {
            if (PropertiesFilePath == null)
                return;
            var doc = XmlTool.CreateDocument("ProjectItem");
            XmlTool.SaveProperties(this, doc.DocumentElement);
            doc.Save(PropertiesFilePath);
        }
    }

    public abstract class ContentBasedProjectItem : ProjectItemBase
    {
        protected ContentBasedProjectItem(DatabaseProject project)
            : base(project)
        {
        }

        public virtual string Content { get; set; }

        public virtual string ContentPath => FullPath;

        /// <summary>
        /// Null here makes the base Load and Save do nothing, so the file holds only the content.
        /// </summary>
        public override string PropertiesFilePath => null;

        public override void Load()
        {
            base.Load();
            if (File.Exists(ContentPath))
                Content = File.ReadAllText(ContentPath);
        }

        public override void Save()
        {
            base.Save();
            // Null content is written as an empty file, so a saved item always has a file.
            File.WriteAllText(ContentPath, Content ?? "");
        }

        protected virtual void RenameProjectItemFile(string oldFile, string newFile)
        {
            File.Move(oldFile, newFile);
        }
    }
}
