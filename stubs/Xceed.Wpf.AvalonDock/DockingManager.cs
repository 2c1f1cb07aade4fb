// Stand-in for the AvalonDock docking library (not available): a plain tab control holding documents and tool panes, with the members this program uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Themes;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]

namespace Xceed.Wpf.AvalonDock
{
    /// <summary>
    /// Unlike AvalonDock's DockingManager, which lays out docked, floating and auto-hidden panes,
    /// this stub is a tab control. Every document and anchorable becomes one tab, and nothing can
    /// be docked, floated or resized.
    /// </summary>
    public class DockingManager : TabControl
    {
        public static readonly DependencyProperty DocumentsSourceProperty = DependencyProperty.Register("DocumentsSource", typeof(IEnumerable), typeof(DockingManager),
            new PropertyMetadata((d, e) => ((DockingManager)d).OnSourceChanged(e, true)));

        public static readonly DependencyProperty AnchorablesSourceProperty = DependencyProperty.Register("AnchorablesSource", typeof(IEnumerable), typeof(DockingManager),
            new PropertyMetadata((d, e) => ((DockingManager)d).OnSourceChanged(e, false)));

        public static readonly DependencyProperty ActiveContentProperty = DependencyProperty.Register("ActiveContent", typeof(object), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DockingManager)d).OnActiveContentChanged()));

        readonly List<object> _documents = new List<object>();
        readonly List<object> _anchorables = new List<object>();

        public DockingManager()
        {
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, (s, e) => CloseDocument(SelectedItem as LayoutDocument)));
            InputBindings.Add(new KeyBinding(ApplicationCommands.Close, Key.F4, ModifierKeys.Control));
        }

        public IEnumerable DocumentsSource
        {
            get => (IEnumerable)GetValue(DocumentsSourceProperty);
            set => SetValue(DocumentsSourceProperty, value);
        }

        public IEnumerable AnchorablesSource
        {
            get => (IEnumerable)GetValue(AnchorablesSourceProperty);
            set => SetValue(AnchorablesSourceProperty, value);
        }

        public object ActiveContent
        {
            get => GetValue(ActiveContentProperty);
            set => SetValue(ActiveContentProperty, value);
        }

        public DataTemplateSelector LayoutItemTemplateSelector
        {
            get => ContentTemplateSelector;
            set => ContentTemplateSelector = value;
        }

        public Style LayoutItemContainerStyle { get; set; }

        /// <summary>
        /// The theme is only stored here, while AvalonDock applies the theme's styles to its panes
        /// and tabs.
        /// </summary>
        public Theme Theme { get; set; }

        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;

        internal IEnumerable<LayoutContent> Contents => Items.OfType<LayoutContent>();

        internal void SetContents(IEnumerable<LayoutContent> contents)
        {
            Items.Clear();
            foreach (var content in contents)
                Items.Add(content);
            Sync(DocumentsSource, _documents, true);
            Sync(AnchorablesSource, _anchorables, false);
            if (SelectedIndex < 0 && Items.Count > 0)
                SelectedIndex = 0;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var content = (LayoutContent)item;
            var layoutItem = new LayoutItem(content) { Style = LayoutItemContainerStyle };
            var tab = (TabItem)element;
            tab.SetBinding(HeaderedContentControl.HeaderProperty, new Binding("Title") { Source = layoutItem, TargetNullValue = content.ContentId });
            tab.Content = content.Content;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SetCurrentValue(ActiveContentProperty, (SelectedItem as LayoutContent)?.Content);
        }

        void OnActiveContentChanged()
        {
            var content = Contents.FirstOrDefault(c => Equals(c.Content, ActiveContent));
            if (content != null)
                SelectedItem = content;
        }

        void OnSourceChanged(DependencyPropertyChangedEventArgs e, bool documents)
        {
            NotifyCollectionChangedEventHandler handler = documents ? (NotifyCollectionChangedEventHandler)DocumentsChanged : AnchorablesChanged;
            if (e.OldValue is INotifyCollectionChanged oldSource)
                oldSource.CollectionChanged -= handler;
            if (e.NewValue is INotifyCollectionChanged newSource)
                newSource.CollectionChanged += handler;
            handler(this, null);
        }

        void DocumentsChanged(object sender, NotifyCollectionChangedEventArgs e) => Sync(DocumentsSource, _documents, true);

        void AnchorablesChanged(object sender, NotifyCollectionChangedEventArgs e) => Sync(AnchorablesSource, _anchorables, false);

        void Sync(IEnumerable source, List<object> known, bool documents)
        {
            var items = source?.Cast<object>().ToList() ?? new List<object>();
            foreach (var removed in Contents.Where(c => known.Contains(c.Content) && !items.Contains(c.Content)).ToList())
                Items.Remove(removed);
            foreach (var added in items.Where(i => !Contents.Any(c => Equals(c.Content, i))))
                Items.Add(documents ? new LayoutDocument { Content = added } : (LayoutContent)new LayoutAnchorable { Content = added });
            known.Clear();
            known.AddRange(items);
            OnActiveContentChanged();
        }

        void CloseDocument(LayoutDocument document)
        {
            if (document == null)
                return;
            var closing = new DocumentClosingEventArgs(document);
            DocumentClosing?.Invoke(this, closing);
            if (closing.Cancel)
                return;
            Items.Remove(document);
            DocumentClosed?.Invoke(this, new DocumentClosedEventArgs(document));
        }
    }

    public class LayoutItem : FrameworkElement
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(LayoutItem));

        public static readonly DependencyProperty ContentIdProperty = DependencyProperty.Register("ContentId", typeof(string), typeof(LayoutItem),
            new PropertyMetadata((d, e) => ((LayoutItem)d)._content.ContentId = (string)e.NewValue));

        readonly LayoutContent _content;

        internal LayoutItem(LayoutContent content)
        {
            _content = content;
            Model = content.Content;
            DataContext = this;
        }

        public object Model { get; }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string ContentId
        {
            get => (string)GetValue(ContentIdProperty);
            set => SetValue(ContentIdProperty, value);
        }
    }

    public class DocumentClosingEventArgs : CancelEventArgs
    {
        public DocumentClosingEventArgs(LayoutDocument document) => Document = document;

        public LayoutDocument Document { get; }
    }

    public class DocumentClosedEventArgs : EventArgs
    {
        public DocumentClosedEventArgs(LayoutDocument document) => Document = document;

        public LayoutDocument Document { get; }
    }
}

namespace Xceed.Wpf.AvalonDock.Layout
{
    public abstract class LayoutContent
    {
        /// <summary>
        /// Content and ContentId have internal setters here and there is no Title, whereas
        /// AvalonDock's LayoutContent lets callers set these publicly.
        /// </summary>
        public object Content { get; internal set; }

        public string ContentId { get; internal set; }
    }

    public class LayoutDocument : LayoutContent
    {
    }

    /// <summary>
    /// Internal here, whereas AvalonDock's LayoutAnchorable is a public class.
    /// </summary>
    class LayoutAnchorable : LayoutContent
    {
    }
}

namespace Xceed.Wpf.AvalonDock.Themes
{
    public abstract class Theme
    {
    }

    public class Vs2013Theme : Theme
    {
    }
}
