/*
 * Saves and restores the AvalonDock layout of an object browser in response to messenger messages.
 * Every registered control receives each message, so a handler acts only when the message's model
 * is this control's DataContext. A restore clears the browser's documents and tools and then
 * deserializes the layout. Its callback maps each stored content id to a pane the browser already
 * holds, or to a new pane built from a matching tool-pane widget.
 */
using TeldaVan.Core.Messages;
using TeldaVan.Core.ObjectView;
using TeldaVan.Core.Utility;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;

namespace TeldaVan.Controls
{
    /// <summary>
    /// Interaction logic for ObjectBrowserControl.xaml
    /// </summary>
    public partial class ObjectBrowserControl : UserControl
    {
        /// <summary>
        /// The browser whose layout this control restored last: browsers' tabs share the control,
        /// so each browser's layout is restored once while it is shown.
        /// </summary>
        object _layoutLoadedFor;
        public ObjectBrowserControl()
        {
            InitializeComponent();
            Messenger.Default.Register<SaveObjectViewLayout>(this, HandleSaveLayout);
            Messenger.Default.Register<LoadObjectViewLayout>(this, HandleLoadLayout);
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(ObjectBrowserControl_DataContextChanged);
            // The load handler needs the inner DockPanel, which is there only once the template is applied.
            this.Loaded += (s, e) => ObjectBrowserControl_DataContextChanged(s, default(DependencyPropertyChangedEventArgs));
        }

        /// <summary>
        /// Also runs from Loaded with default event args; the args are never read.
        /// </summary>
        void ObjectBrowserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ObjectBrowserModel model = this.DataContext as ObjectBrowserModel;
            // Before loading, the inner DockPanel may not exist yet, so layout dispatch waits for
            // IsLoaded.
            if (model == null || !IsLoaded) return;
            model.DispatchLoadLayout();
        }

        private void HandleSaveLayout(SaveObjectViewLayout obj)
        {
            if (obj.Model != DataContext)
                return;

            // Finds the DockPanel by searching the visual tree.
            DockPanel dockPanel = WpfTools.GetVisualChild<DockPanel>(this);
            using (StringWriter sw = new StringWriter())
            {
                XmlLayoutSerializer serialize = new XmlLayoutSerializer(dockPanel.DockManager);
                serialize.Serialize(sw);
                obj.LayoutData = sw.ToString();
            }
        }
        private void HandleLoadLayout(LoadObjectViewLayout obj)
        {
            if (obj.Model != DataContext)
                return;
            // Returns at once when the same model is loaded again in a row. After switching to
            // another model and back, the layout is restored again.
            if (_layoutLoadedFor == obj.Model)
                return;
            _layoutLoadedFor = obj.Model;
            // Emptied first because the callback adds every restored pane back into Tools.
            obj.Model.Documents.Clear();
            obj.Model.Tools.Clear();
            DockPanel dockPanel = WpfTools.GetVisualChild<DockPanel>(this);
            XmlLayoutSerializer layoutHandler = new XmlLayoutSerializer(dockPanel.DockManager);
            layoutHandler.LayoutSerializationCallback += new EventHandler<LayoutSerializationCallbackEventArgs>(LayoutSerializationCallback);
            using (StringReader sr = new StringReader(obj.LayoutData))
            {
                layoutHandler.Deserialize(sr);
            }
            obj.Model.ClearWaitMessage();
        }

        /// <summary>
        /// Called once for each serialized content item, and matched by ContentId.
        /// </summary>
        private void LayoutSerializationCallback(object sender, LayoutSerializationCallbackEventArgs e)
        {
            ObjectBrowserModel model = (ObjectBrowserModel)DataContext;
            // A view made again gets the panes the browser already has.
            var kept = model.Panes.FirstOrDefault(x => x.Name == e.Model.ContentId);
            if (kept != null)
            {
                e.Content = kept;
                model.Tools.Add(kept);
                return;
            }
            // Falls back to the tool-pane widgets defined for the target. An id that matches
            // neither a kept pane nor a widget leaves the content unset.
            var widgets = DataWidgetProjectItem.GetWidgetsFor(model.Target, WidgetUsage.ToolPane);
            var itemToUse = widgets.FirstOrDefault(x => x.NameOrPredefined == e.Model.ContentId);
            if (itemToUse != null)
            {
                PaneModelBase contentModel = itemToUse.Definition.CreateViewModel(model.LoadedItem);
                contentModel.OwnerBrowser = model;
                var holder = new PaneHolderModel(contentModel, itemToUse.NameOrPredefined, itemToUse);
                e.Content = holder;
                // Kept in Panes so a later restore reuses the same holder instead of building a
                // new view model.
                model.Panes.Add(holder);
                // In Tools the dock takes the pane away again when another browser is shown.
                model.Tools.Add(holder);

            }
        }
    }
}
