/*
 * View models for looking at one record through data widgets, editing a widget's query, and laying
 * out several widget panes in a browser document. An ObjectViewTarget names a table or the whole
 * database, and an ObjectViewItem pairs it with primary key values. DataWidgetDefinition turns
 * such an item into a pane model according to the widget type. ObjectLookupModel keeps the record
 * last selected in a table view, which the designer previews against. ObjectBrowserModel keeps
 * pane holders for its target and recreates panes when the record or a saved widget changes, and
 * ObjectBrowserProjectItem stores browser definitions as XML.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Xml;
using DbShell.Driver.Common.Sql;
using DbShell.Driver.Common.Structure;
using DbShell.Driver.Common.Utility;
using GalaSoft.MvvmLight.Messaging;
using ICSharpCode.AvalonEdit.Document;
using TeldaVan.Core.ContentModels;
using TeldaVan.Core.GridView;
using TeldaVan.Core.Interfaces;
using TeldaVan.Core.ListModels;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Maps;
using TeldaVan.Core.Messages;
using TeldaVan.Core.Project;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.Widgets.Editor
{
}

namespace TeldaVan.Core.Tools
{
}

namespace TeldaVan.Core.Dialogs
{
}

namespace TeldaVan.Core.SqlEditor
{
}

namespace TeldaVan.Core.RecordHandler
{
}

namespace TeldaVan.Core.ObjectView
{
    public enum WidgetUsage
    {
        ToolPane,
    }

    public enum WidgetType
    {
        Grid,
        RowSelectGrid,
        RowSelectTable,
        Map,
    }

    public enum ObjectBrowserLayoutStyle
    {
        Horizontal,
    }

    public class ObjectViewTarget
    {
        [XmlElem]
        public NameWithSchema TableName { get; set; }

        /// <summary>
        /// A target without a table name stands for the whole database.
        /// </summary>
        public bool IsTable => TableName != null;

        /// <summary>
        /// ContentId is the key browsers are matched by: "table:" plus the table name, or
        /// "database".
        /// </summary>
        public string ContentId => IsTable ? "table:" + TableName : "database";

        public static ObjectViewTarget FromDatabase() => new ObjectViewTarget();

        public ObjectViewTarget Clone() => new ObjectViewTarget { TableName = TableName };
    }

    public class ObjectViewItem
    {
        public ObjectViewItem(ObjectViewTarget target, string[] pkValues)
        {
            Target = target;
            PkValues = pkValues;
        }

        public ObjectViewTarget Target { get; private set; }
        /// <summary>
        /// The values are strings in primary key column order, and they may be null when no record
        /// applies.
        /// </summary>
        public string[] PkValues { get; private set; }
        public NameWithSchema Table => Target.TableName;
    }

    public class ObjectViewParameterDefinition
    {
        public string Name { get; set; }
        public bool Mandatory { get; set; }
    }

    public class ObjectViewParameterValue
    {
        public ObjectViewParameterDefinition Definition { get; set; }
        public string Value { get; set; }

        public string GetInitSql(string delim)
        {
            // Builds a declare and a set statement for an nvarchar(250) variable named after the
            // definition, each ended by delim, with Value formatted through %v by the current
            // factory. For example, name "id" and delim ";" give "declare @id nvarchar(250);set
            // @id=" followed by the formatted value and ";".
            return SqlDumper.Format(DatabaseConnection.CurrentFactory,
                "declare @" + Definition.Name + " nvarchar(250)" + delim + "set @" + Definition.Name + "=%v" + delim, Value);
        }
    }

    public class DataWidgetDefinition
    {
        [XmlSubElem]
        public ObjectViewTarget Target { get; set; } = ObjectViewTarget.FromDatabase();

        [XmlElem]
        public WidgetType WidgetType { get; set; }

        [XmlElem]
        public string Description { get; set; }

        [XmlElem]
        public string Image { get; set; } = "/Images/widget_small.png";

        /// <summary>
        /// The designer sets this from its editor text before each preview.
        /// </summary>
        public string Query { get; set; }

        public static DataWidgetDefinition CreateColumnsWidget() => new DataWidgetDefinition { WidgetType = WidgetType.Grid, Image = "/Images/columnsmall.png" };

        public static DataWidgetDefinition CreateRowsWidget() => new DataWidgetDefinition { WidgetType = WidgetType.RowSelectTable, Image = "/Images/tablesmall.png" };

        /// <summary>
        /// Every usage is accepted.
        /// </summary>
        public bool CanBeUsedFor(WidgetUsage usage) => true;

        /// <summary>
        /// The table's row whose primary key is @value; null when the table or its key is unknown.
        /// </summary>
        public static string CreateDefaultQuery(NameWithSchema table)
        {
            // Takes only the first primary key column, so a table with a composite key is filtered
            // on that column alone.
            var pk = DatabaseConnection.CurrentStructure?.FindTable(table)?.Columns.FirstOrDefault(c => c.PrimaryKey);
            if (pk == null) return null;
            return SqlDumper.Format(DatabaseConnection.CurrentFactory, "^select * ^from %f ^where %i = @value", table, pk.Name);
        }

        public PaneModelBase CreateViewModel(ObjectViewItem item)
        {
            // Grid, and any type not listed, falls back to GridPaneModel.
            switch (WidgetType)
            {
                case WidgetType.RowSelectGrid: return new RowSelectorGridPaneModel(item, this);
                case WidgetType.RowSelectTable: return new RowSelectorTablePaneModel(item, this);
                case WidgetType.Map: return new MapPaneModel(item, this);
                default: return new GridPaneModel(item, this);
            }
        }
    }

    public class PaneHolderModel : ViewModelBase
    {
        PaneModelBase _pane;

        /// <summary>
        /// Name serves as both the header text and the dock content id; Pane can be swapped while
        /// the holder keeps its place in the layout.
        /// </summary>
        public PaneHolderModel(PaneModelBase pane, string name, DataWidgetProjectItem widget)
        {
            _pane = pane;
            Name = name;
            Widget = widget;
        }

        public PaneModelBase Pane
        {
            get { return _pane; }
            set { _pane = value; NotifyChanged("Pane"); }
        }

        public string Name { get; private set; }
        public string HeaderText => Name;
        public string ContentId => Name;
        public DataWidgetProjectItem Widget { get; set; }
    }

    public class ObjectLookupModel : ToolViewModel
    {
        ObjectViewItem _loadedItem;

        public ObjectLookupModel()
        {
            // Only a TableViewModel with a selected row updates the item; other senders and empty
            // selections leave LoadedItem as it was.
            Messenger.Default.Register<TableDataViewModelBase>(this, m =>
            {
                var table = m as TableViewModel;
                var row = table?.Selection.CdlRows.FirstOrDefault()?.Row;
                if (row == null) return;
                // For each primary key column of the table, finds the result column of the same
                // name and takes its index in the row, so the key columns must be among the result
                // columns.
                var pk = table.Table.Columns.Where(c => c.PrimaryKey).Select(c => table.AllColumns.First(d => d.Name == c.Name).ResultIndex.Value);
                // Key values are turned into strings, in key column order.
                LoadedItem = new ObjectViewItem(new ObjectViewTarget { TableName = table.Table.FullName }, pk.Select(i => row[i].SafeToString()).ToArray());
            });
        }

        public override string HeaderText => "Object lookup";

        public ObjectViewItem LoadedItem
        {
            get { return _loadedItem; }
            set { _loadedItem = value; NotifyChanged("LoadedItem"); }
        }
    }

    public class DetachedObjectLookupModel : ObjectLookupModel
    {
    }

    /// <summary>
    /// Widget editor: the query is the editor text; saved in the project as .dawi plus .sql.
    /// </summary>
    public class WidgetDesignerModel : TextFileViewModel
    {
        public WidgetDesignerModel()
        {
            // Any edit marks the document as modified.
            Document.TextChanged += (s, e) => Modify();
            RunCommand = new RelayCommand(p => RunPreview());
            ShowCompletionCommand = new RelayCommand(p => Messenger.Default.Send(new ShowCompletionMessage { Model = this }));
        }

        public ICommand RunCommand { get; }
        public ICommand ShowCompletionCommand { get; }
        public PaneHolderModel Preview { get; private set; }
        public List<NameWithSchema> Tables => DatabaseConnection.CurrentStructure?.Tables.Select(t => t.FullName).ToList();

        // Shows the widget for the record of the object lookup tool, logging into Messages.
        void RunPreview()
        {
            // The editor text becomes the query before the pane is built, so the preview uses
            // unsaved edits.
            Definition.Query = Document.Text;
            Messages.Clear();
            var lookup = (ObjectLookupModel)MainWindowModel.Instance.ToolsByName["ObjectLookup"];
            // The looked-up record is used only when it belongs to the widget's target table;
            // otherwise the pane gets null key values.
            var pane = Definition.CreateViewModel(new ObjectViewItem(Definition.Target, lookup.LoadedItem?.Table == Definition.Target.TableName ? lookup.LoadedItem?.PkValues : null));
            pane.LoadedInEditor = this;
            // The previous preview pane is disposed before it is replaced.
            Preview?.Pane.Dispose();
            Preview = new PaneHolderModel(pane, HeaderText, null);
            NotifyChanged("Preview");
        }

        public DataWidgetDefinition Definition { get; private set; } = new DataWidgetDefinition();
        public TextDocument Document { get; } = new TextDocument();
        public ObservableCollection<string> Messages { get; } = new ObservableCollection<string>();

        public override string Extension => "dawi";
        public override string GeneratedPrefix => "Widget";
        protected override string DialogFilter => "Data widgets (*.dawi)|*.dawi";
        public override string Image => "/Images/widget_small.png";

        protected override ContentBasedProjectItem CreateProjectItem() => new DataWidgetProjectItem(DatabaseProject.Instance) { Definition = Definition };

        public override string GetEditorText() => Document.Text;

        public override void SetEditorText(string value)
        {
            // With a file name, the project item is loaded to get both the definition and its
            // query text, and the passed value is replaced by that content.
            if (FileName != null)
            {
                var item = new DataWidgetProjectItem(DatabaseProject.Instance) { Name = FileName };
                item.Load();
                Definition = item.Definition;
                value = item.Content;
            }
            Document.Text = value ?? "";
            // Loading counts as unmodified and clears the flag that the TextChanged handler has
            // just set.
            Unmodify();
        }

        public override bool SaveToFile()
        {
            if (!base.SaveToFile()) return false;
            var project = DatabaseProject.Instance;
            // Sends the file name relative to the project folder in lowercase, which browsers
            // compare with widget names; the +1 skips the separator. For example, Orders.dawi
            // directly in the project folder gives "orders.dawi".
            Messenger.Default.Send(new WidgetDefinitionChanged { ItemNameLower = (FileName.StartsWith(project.ProjectFolder) ? FileName.Substring(project.ProjectFolder.Length + 1) : FileName).ToLower() });
            return true;
        }

        public override void ReloadProjectItemsViewModel() => ReloadWidgets();

        internal static void ReloadWidgets()
        {
            DatabaseProject.Instance.UpdateProject();
            // The project is refreshed first, then the first WidgetsViewModel tool reloads its
            // list.
            MainWindowModel.Instance.ToolsByName.Values.OfType<WidgetsViewModel>().First().Reload();
        }

        // Panes log from their background load; Messages is bound to the designer's list.
        public void DispatchLogInfo(string msg) => MainWindowModel.Instance.OnUi(() => Messages.Add(msg));

        public void DispatchLogError(string msg) => DispatchLogInfo("Error: " + msg);

        /// <summary>
        /// SQL errors are logged with their message and the line number reported with them.
        /// </summary>
        public void DispatchSqlException(System.Data.SqlClient.SqlException err) => DispatchLogError(String.Format("{0} (line {1})", err.Message, err.LineNumber));
    }

    /// <summary>
    /// Browser document: widget panes for one record of the target. The definition is saved as
    /// XML and the dock layout in the sibling ".data" file.
    /// </summary>
    public class ObjectBrowserModel : TextFileViewModel, IDockViewModel
    {
        public ObjectBrowserModel(ObjectViewTarget target, string[] pkValues)
        {
            // The target is kept in the definition and the key values in LoadedItem; the
            // registration for widget changes lasts until Close.
            Definition = new ObjectBrowserDefinition { Target = target };
            LoadedItem = new ObjectViewItem(target, pkValues);
            Messenger.Default.Register<WidgetDefinitionChanged>(this, ReloadWidget);
        }

        void ReloadWidget(WidgetDefinitionChanged msg)
        {
            // A model made with no target (to read the extension, or refused by the licence) has no widgets.
            if (Target == null)
                return;
            // Finds the saved widget among the target's widgets by lowercased name; if it is no
            // longer listed, no pane changes.
            var widget = DataWidgetProjectItem.GetWidgetsFor(Target, WidgetUsage.ToolPane).FirstOrDefault(w => w.Name?.ToLower() == msg.ItemNameLower);
            foreach (var holder in Panes.Where(h => widget != null && h.Widget.Name?.ToLower() == msg.ItemNameLower))
            {
                // Each holder of that widget has its old pane disposed and gets a fresh one built
                // for the current record.
                holder.Pane.Dispose();
                holder.Widget = widget;
                holder.Pane = CreatePane(widget);
            }
        }

        public ObjectBrowserDefinition Definition { get; private set; }
        public ObjectViewTarget Target => Definition.Target;
        public ObjectViewItem LoadedItem { get; private set; }
        public bool SingleWidget { get; set; }
        /// <summary>
        /// Starts true and is cleared once panes are placed; DispatchLoadLayout builds default
        /// panes only while it is true.
        /// </summary>
        public bool IsWaiting { get; private set; } = true;
        public ObservableCollection<PaneHolderModel> Documents { get; } = new ObservableCollection<PaneHolderModel>();
        public ObservableCollection<PaneHolderModel> Tools { get; } = new ObservableCollection<PaneHolderModel>();
        /// <summary>
        /// Panes holds every holder, and Documents and Tools split those same holders by dock area
        /// for the view.
        /// </summary>
        public List<PaneHolderModel> Panes { get; } = new List<PaneHolderModel>();

        public override string Extension => ObjectBrowserProjectItem.FileExtension;
        public override string GeneratedPrefix => "Browser";
        protected override string DialogFilter => "Object browsers (*.dabr)|*.dabr";
        protected override ContentBasedProjectItem CreateProjectItem() => new ObjectBrowserProjectItem(DatabaseProject.Instance);

        public string PrimaryKeyValue
        {
            // Only the first key value is exposed, and setting it replaces LoadedItem with that
            // single value.
            get { return LoadedItem.PkValues?.FirstOrDefault(); }
            set
            {
                LoadedItem = new ObjectViewItem(Target, new[] { value });
                foreach (var holder in Panes)
                {
                    // Invariant panes are told about the new record and kept; every other pane is
                    // disposed and created again for it.
                    if (holder.Pane.IsInvariant)
                    {
                        holder.Pane.ChangedDataItem(LoadedItem);
                        continue;
                    }
                    holder.Pane.Dispose();
                    holder.Pane = CreatePane(holder.Widget);
                }
                NotifyChanged("LoadedItem");
            }
        }

        PaneModelBase CreatePane(DataWidgetProjectItem widget)
        {
            // Every pane is built for the current LoadedItem and linked back to this browser.
            var pane = widget.Definition.CreateViewModel(LoadedItem);
            pane.OwnerBrowser = this;
            return pane;
        }

        /// <summary>
        /// A saved layout is restored by the view; without one, every widget for the target opens
        /// as a tool pane, once: a view made again shows the panes already there.
        /// </summary>
        public void DispatchLoadLayout()
        {
            // A saved layout goes to the view in a message, and the default panes are not built.
            if (Definition.LayoutData != null)
            {
                Messenger.Default.Send(new LoadObjectViewLayout { Model = this, LayoutData = Definition.LayoutData });
                return;
            }
            if (!IsWaiting)
                return;
            foreach (var widget in DataWidgetProjectItem.GetWidgetsFor(Target, WidgetUsage.ToolPane))
            {
                var holder = new PaneHolderModel(CreatePane(widget), widget.NameOrPredefined, widget);
                Panes.Add(holder);
                Tools.Add(holder);
            }
            ClearWaitMessage();
        }

        public void ClearWaitMessage()
        {
            IsWaiting = false;
            NotifyChanged("IsWaiting");
        }

        public void ClosedDocument(object content)
        {
            // The content is the holder the view closed; its pane is disposed, and it leaves all
            // three lists.
            var holder = (PaneHolderModel)content;
            holder.Pane.Dispose();
            Panes.Remove(holder);
            Documents.Remove(holder);
            Tools.Remove(holder);
        }

        public override void Close()
        {
            // Unregistering first means a closed browser no longer reacts to widget changes while
            // its panes are disposed.
            Messenger.Default.Unregister(this);
            foreach (var holder in Panes)
                holder.Pane.Dispose();
        }

        public override void ReloadProjectItemsViewModel() => WidgetDesignerModel.ReloadWidgets();

        public override string GetEditorText() => ObjectBrowserProjectItem.SaveDefinition(Definition);

        public override void SetEditorText(string value)
        {
            Definition.Load(FileName);
            // LoadedItem is rebuilt so that it refers to the loaded target while keeping the key
            // values.
            LoadedItem = new ObjectViewItem(Target, LoadedItem.PkValues);
        }

        public override bool SaveToFile()
        {
            // The view answers the message by filling LayoutData, which goes into the definition
            // before the base save. Definition.Save then writes the definition to FileName as
            // well.
            var msg = new SaveObjectViewLayout { Model = this };
            Messenger.Default.Send(msg);
            Definition.LayoutData = msg.LayoutData;
            if (!base.SaveToFile()) return false;
            Definition.Save(FileName);
            return true;
        }
    }

    public class ObjectBrowserProjectItem : ContentBasedProjectItem
    {
        public const string FileExtension = "dabr";

        public ObjectBrowserProjectItem(DatabaseProject project)
            : base(project)
        {
        }

        public ObjectBrowserDefinition Definition { get; private set; } = new ObjectBrowserDefinition();

        public override string Extension => FileExtension;

        public override string Content
        {
            get { return SaveDefinition(Definition); }
            set
            {
                // Setting Content parses the XML and loads its properties into the existing
                // Definition; LoadXml throws on text that is not XML.
                var doc = new XmlDocument();
                doc.LoadXml(value);
                XmlTool.LoadProperties(Definition, doc.DocumentElement);
            }
        }

        public static string SaveDefinition(ObjectBrowserDefinition definition)
        {
            // The definition's properties are written under an ObjectBrowser root element and
            // returned as one XML string.
            var doc = XmlTool.CreateDocument("ObjectBrowser");
            XmlTool.SaveProperties(definition, doc.DocumentElement);
            return doc.OuterXml;
        }

        public static List<ObjectBrowserProjectItem> GetBrowsersFor(ObjectViewTarget target)
        {
            // Browsers match by ContentId, so this returns every browser for the same table, or
            // every database browser.
            return DatabaseProject.Instance.GetItems<ObjectBrowserProjectItem>().Where(x => x.Definition.Target.ContentId == target.ContentId).ToList();
        }
    }
}
