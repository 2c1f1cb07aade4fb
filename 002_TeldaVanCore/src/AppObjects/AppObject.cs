/*
 * Models things the UI can list and act on, such as tables, views, functions, project files,
 * widgets, browsers and workspaces. Each has a display name, an image, a default action and an
 * optional key of the form "prefix:name". DeserializeFromObjectKey turns such a key back into an
 * object by looking the name up in the current database structure or in the project. Equality and
 * hashing go by that key, so two objects for the same item compare equal. FileAppObject builds its
 * key from a prefix and the project item's name, and its subclasses change the name, image or
 * action.
 */
using System;
using System.IO;
using System.Linq;
using DbShell.Common;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.ObjectView;
using TeldaVan.Core.Project;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.AppObjects
{
    public abstract class AppObject
    {
        public abstract string DisplayName { get; }

        public virtual string Image => null;

        /// <summary>
        /// Key that DeserializeFromObjectKey can resolve. Null means the object has no key, and
        /// Equals then falls back to reference identity.
        /// </summary>
        public virtual string GetCoveringObjectKey() => null;

        public virtual void DefaultAction()
        {
        }

        [PopupMenu("Add to favorites")]
        public void AddToFavoritesWithDialog() => ListModels.FavoriteItemViewModel.ShowDialog(new FavoriteProjectItem(DatabaseProject.Instance) { DisplayName = DisplayName, ObjectKey = GetCoveringObjectKey() }, false);

        public virtual void InitializeTemplate(IRazorTemplate template)
        {
        }

        /// <summary>
        /// Case-insensitive substring match. An object without a display name never matches, and an
        /// empty text matches every named object because IndexOf returns 0.
        /// </summary>
        public bool QuickSearchTest(string text) => DisplayName != null && DisplayName.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;

        public static AppObject DeserializeFromObjectKey(string key)
        {
            // Splits at the first colon, so the name may itself contain colons: "table:dbo.a:b"
            // gives prefix "table" and name "dbo.a:b". A null key or a key without a colon yields
            // null.
            int pos = key == null ? -1 : key.IndexOf(':');
            if (pos < 0)
                return null;
            string name = key.Substring(pos + 1);
            var project = DatabaseProject.Instance;
            switch (key.Substring(0, pos))
            {
                case "table":
                    // Compares against FullName.ToString(), the same text TableAppObject writes
                    // after "table:". Yields null when no structure is loaded or no table matches.
                    var table = DatabaseConnection.CurrentStructure?.Tables.FirstOrDefault(t => t.FullName.ToString() == name);
                    return table == null ? null : new TableAppObject(table);
                case "view":
                case "function":
                    var obj = (key.StartsWith("view") ? DatabaseConnection.CurrentStructure?.Views : DatabaseConnection.CurrentStructure?.Functions)?.FirstOrDefault(o => o.FullName.ToString() == name);
                    // The prefix is passed on, so the new object's key comes back out as
                    // "view:..." or "function:...".
                    return obj == null ? null : new SqlObjectAppObject(obj, key.Substring(0, pos));
                case "widget":
                    // With no open project, project is null and the lookup yields null.
                    var widget = project?.GetItems<DataWidgetProjectItem>().FirstOrDefault(i => i.Name == name);
                    return widget == null ? null : new WidgetAppObject(widget);
                case "browser":
                    var browser = project?.GetItems<ObjectBrowserProjectItem>().FirstOrDefault(i => i.Name == name);
                    return browser == null ? null : new BrowserAppObject(browser);
                case "file":
                    var file = project?.GetItems<ContentBasedProjectItem>().FirstOrDefault(i => i.Name == name);
                    return file == null ? null : new ListModels.ProjectFileAppObject(file);
                case "workspace":
                    var workspace = WorkspaceProjectItem.GetWorkspaces().FirstOrDefault(i => i.Name == name);
                    return workspace == null ? null : new WorkspaceAppObject(workspace);
            }
            // An unknown prefix yields null.
            return null;
        }

        public override bool Equals(object obj)
        {
            var other = obj as AppObject;
            // Objects of different concrete types are never equal, even if their keys match.
            if (other == null || other.GetType() != GetType())
                return false;
            string key = GetCoveringObjectKey();
            return key != null ? key == other.GetCoveringObjectKey() : ReferenceEquals(this, other);
        }

        /// <summary>
        /// Matches Equals: equal keys give equal hashes, and keyless objects hash by identity.
        /// </summary>
        public override int GetHashCode() => GetCoveringObjectKey()?.GetHashCode() ?? base.GetHashCode();

        /// <summary>
        /// ReferenceEquals keeps this operator from calling itself. null == null is true, and a
        /// null left side with a non-null right side is false.
        /// </summary>
        public static bool operator ==(AppObject a, AppObject b) => ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));

        public static bool operator !=(AppObject a, AppObject b) => !(a == b);
    }

    public abstract class FileAppObject : AppObject
    {
        readonly string _keyPrefix;

        protected FileAppObject(ProjectItemBase item, string keyPrefix)
        {
            Item = item;
            _keyPrefix = keyPrefix;
        }

        public ProjectItemBase Item { get; private set; }

        /// <summary>
        /// Drops the extension, so an item named "report.sql" shows as "report".
        /// </summary>
        public override string DisplayName => Path.GetFileNameWithoutExtension(Item.Name);

        public override string Image => "/Images/filesmall.png";

        /// <summary>
        /// For example, prefix "widget" and item name "sales.wdg" give "widget:sales.wdg", which
        /// DeserializeFromObjectKey matches against the item's Name.
        /// </summary>
        public override string GetCoveringObjectKey() => _keyPrefix + ":" + Item.Name;

        public override void DefaultAction() => MainWindowModel.Instance.OpenFile(Item.FullPath);
    }

    public class WidgetAppObject : FileAppObject
    {
        public WidgetAppObject(DataWidgetProjectItem item)
            : base(item, "widget")
        {
        }

        public override string DisplayName => ((DataWidgetProjectItem)Item).DisplayName;

        public override string Image => "/Images/widget_small.png";
    }

    public class BrowserAppObject : FileAppObject
    {
        public BrowserAppObject(ObjectBrowserProjectItem item)
            : base(item, "browser")
        {
        }

        public override void DefaultAction()
        {
            var item = (ObjectBrowserProjectItem)Item;
            MainWindowModel.Instance.OpenContentFile(new ObjectBrowserModel(item.Definition.Target, null), item.FullPath);
        }
    }
}
