/*
 * Base for documents edited as text and kept in files. An unsaved document shows a numbered name
 * built from a prefix; LoadFile reads a file into the editor. SaveToFile asks for a path when
 * there is none, then stores the text as a project item inside the project folder or as a
 * standalone file outside it. Subclasses supply the extension, prefix, dialog filter, item kind
 * and access to the editor text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.Project;
using TeldaVan.Core.ProjectItems;

namespace TeldaVan.Core
{
    public abstract class TextFileViewModel : DocumentViewModel
    {
        /// <summary>
        /// The counts are static, one per prefix and shared by every document. With prefix P, the
        /// first document to ask for a name gets P1 and the next gets P2.
        /// </summary>
        static readonly Dictionary<string, int> _generatedCounts = new Dictionary<string, int>();
        string _generatedName;

        public string FileName { get; private set; }

        public abstract string Extension { get; }
        public abstract string GeneratedPrefix { get; }
        protected abstract string DialogFilter { get; }
        protected abstract ContentBasedProjectItem CreateProjectItem();
        public abstract string GetEditorText();
        public abstract void SetEditorText(string value);

        public virtual void ReloadProjectItemsViewModel()
        {
        }

        string GeneratedName
        {
            get
            {
                // A document takes its number on first use and keeps it, so its header and the
                // save dialog's default name agree.
                if (_generatedName == null)
                {
                    int count;
                    _generatedCounts.TryGetValue(GeneratedPrefix, out count);
                    _generatedCounts[GeneratedPrefix] = ++count;
                    _generatedName = GeneratedPrefix + count;
                }
                return _generatedName;
            }
        }

        public override string HeaderText => (FileName != null ? Path.GetFileName(FileName) : GeneratedName) + (IsModified ? " *" : "");

        // A saved document is known by its kind and file, which workspaces and layouts keep; an unsaved one has no key.
        public override string GetContentKey(bool includeConnection) => FileName != null ? CreateContentKey(includeConnection, Extension, "file", FileName) : null;

        public void LoadFile(string fileName)
        {
            FileName = fileName;
            SetEditorText(File.ReadAllText(fileName));
            NotifyChanged("HeaderText");
        }

        public override bool SaveToFile()
        {
            var project = DatabaseProject.Instance;
            if (FileName == null)
            {
                var dialog = new SaveFileDialog { Filter = DialogFilter, DefaultExt = "." + Extension, FileName = GeneratedName };
                if (project != null)
                    dialog.InitialDirectory = project.ProjectFolder;
                // ShowDialog returns a nullable bool; both cancel and null leave the document
                // unsaved and return false.
                if (dialog.ShowDialog() != true)
                    return false;
                FileName = dialog.FileName;
            }
            var item = CreateProjectItem();
            item.Content = GetEditorText();
            // The separator is part of the test, so a folder such as C:\Proj2 does not count as
            // inside C:\Proj. A file at C:\Proj\q\a.sql becomes the item "q\a.sql" in the project.
            if (project != null && FileName.StartsWith(project.ProjectFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                item.Name = FileName.Substring(project.ProjectFolder.Length + 1);
                project.AddProjectItem(item);
                project.UpdateProject();
                ReloadProjectItemsViewModel();
            }
            else
            {
                // Outside the project, the item is named by the full path and saves itself.
                item.Name = FileName;
                item.Save();
            }
            Unmodify();
            return true;
        }
    }
}
