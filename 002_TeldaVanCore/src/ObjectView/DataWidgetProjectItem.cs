/*
 * Wraps a DataWidgetDefinition as a project item stored on disk. The definition's properties live
 * in the item's own file, and its SQL query lives in a sidecar file with ".sql" appended, which a
 * rename moves along. Besides the items loaded from the project, two built-in widgets are made in
 * code and marked by a predefined name, which then replaces the file name in the display
 * properties. GetWidgetsFor gathers the built-ins and the matching project widgets for a target
 * and keeps those whose definition allows the requested usage.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using TeldaVan.Core.Project;
using System.IO;
using DbShell.Driver.Common.Utility;
using TeldaVan.Core.RecordHandler;
using System.Data.Common;
using TeldaVan.Core.ProjectItems;

#endregion

namespace TeldaVan.Core.ObjectView
{
    public class DataWidgetProjectItem : ContentBasedProjectItem
    {
        [XmlThis]
        public DataWidgetDefinition Definition { get; set; }
        public ObjectViewTarget Target { get { return Definition.Target; } }


        /// <summary>
        /// Editing Content edits the query inside Definition; ContentPath sends that content to the
        /// .sql sidecar instead of the properties file.
        /// </summary>
        public override string Content
        {
            get { return Definition.Query; }
            set { Definition.Query = value; }
        }


        public DataWidgetProjectItem(DatabaseProject project)
            : base(project)
        {
            Definition = new DataWidgetDefinition();
        }

        public override string Extension
        {
            get { return "dawi"; }
        }

        public string SqlFileName
        {
            get { return FullPath + ".sql"; }
        }

        public override string ContentPath
        {
            get { return SqlFileName; }
        }

        protected override void RenameProjectItemFile(string oldFile, string newFile)
        {
            base.RenameProjectItemFile(oldFile, newFile);
            // The base renames only the main file; without this the query file would keep the old
            // name. Example: renaming "a" to "b" also moves "a.sql" to "b.sql".
            File.Move(oldFile + ".sql", newFile + ".sql");
        }

        /// <summary>
        /// Set only by CreateColumnsWidget and CreateRowsWidget; null for every widget read from
        /// the project, so IsPredefinedWidget is false for those.
        /// </summary>
        string _predefinedName;
        public string PaneName { get { return _predefinedName??Name; } }

        public bool IsPredefinedWidget
        {
            get { return _predefinedName != null; }
        }

        public string PredefinedName
        {
            get { return _predefinedName; }
        }

        public string NameOrPredefined
        {
            get { return PredefinedName ?? Name; }
        }

        public string DisplayName
        {
            get
            {
                if (PredefinedName != null)
                {
                    return PredefinedName;
                }
                if (Name != null)
                {
                    // Strips the extension, so a name such as "Orders.x" shows as "Orders".
                    return Path.GetFileNameWithoutExtension(Name);
                }
                return null;
            }
        }

        public string Description { get { return Definition.Description; } }
        public bool IsDescription { get { return !string.IsNullOrEmpty(Description); } }

        public string WidgetImage { get { return Definition.Image; } }



        public static DataWidgetProjectItem CreateColumnsWidget()
        {
            var res = new DataWidgetProjectItem(DatabaseProject.Instance) { Definition = DataWidgetDefinition.CreateColumnsWidget(), 
                                            _predefinedName = "(Columns)" };
            return res;
        }

        public static DataWidgetProjectItem CreateRowsWidget()
        {
            var res = new DataWidgetProjectItem(DatabaseProject.Instance) { Definition = DataWidgetDefinition.CreateRowsWidget(),
                                                _predefinedName = "(Rows)" };
            return res;
        }

        public static List<DataWidgetProjectItem> GetWidgetsFor(ObjectViewTarget target, 
            WidgetUsage usage)
        {
            var res = new List<DataWidgetProjectItem>();
            // Built-in widgets come first and only for table targets; project widgets follow in
            // the order GetItems yields them when their target's ContentId equals the requested
            // one.
            if (target.IsTable)
            {
                res.Add(CreateColumnsWidget());
                res.Add(CreateRowsWidget());
            }
            foreach (var w in DatabaseProject.Instance.GetItems<DataWidgetProjectItem>())
            {
                if (w.Target != null && w.Target.ContentId == target.ContentId)
                {
                    res.Add(w);
                }
            }
            // The usage filter also applies to the built-ins, so either of them can drop out.
            res = res.Where(x => x.Definition.CanBeUsedFor(usage)).ToList();
            return res;
        }

        public override string PropertiesFilePath
        {
            get
            {
                return FullPath;
            }
        }


        public string NameWithDescription
        {
            get
            {
                if (String.IsNullOrEmpty(Description))
                {
                    return NameOrPredefined;
                }
                else
                {
                    // Example: name "Stats" with description "Totals per day" gives "Stats -
                    // Totals per day".
                    return NameOrPredefined + " - " + Description;
                }
            }
        }



    }
}
