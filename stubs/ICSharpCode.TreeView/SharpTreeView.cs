// Stand-in for the SharpTreeView control (not available): a list view showing every node below its Root (Text, a check box where the node has IsChecked, hidden while IsVisible is false), with multi-selection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ICSharpCode.TreeView
{
    public class SharpTreeView : ListView
    {
        public static readonly DependencyProperty RootProperty = DependencyProperty.Register("Root", typeof(object), typeof(SharpTreeView),
            new PropertyMetadata((d, e) => ((SharpTreeView)d).Rebuild()));

        public SharpTreeView()
        {
            SelectionMode = SelectionMode.Extended;
            ItemTemplateSelector = new NodeTemplateSelector();
            var style = new Style(typeof(ListViewItem));
            style.Setters.Add(new Setter(VisibilityProperty, new Binding("IsVisible") { Converter = new BooleanToVisibilityConverter(), FallbackValue = Visibility.Visible }));
            ItemContainerStyle = style;
        }

        public object Root
        {
            get => GetValue(RootProperty);
            set => SetValue(RootProperty, value);
        }

        /// <summary>
        /// Every descendant goes into one flat list in depth-first order, whatever its expanded
        /// state and without indentation, and Root itself is never listed; SharpTreeView shows an
        /// indented tree of expanded nodes and can show the root.
        /// </summary>
        void Rebuild()
        {
            var items = new List<object>();
            AddChildren(Root, items);
            ItemsSource = items;
        }

        void AddChildren(object node, List<object> items)
        {
            var children = node?.GetType().GetProperty("Children")?.GetValue(node) as IEnumerable;
            if (children == null)
                return;
            if (children is INotifyCollectionChanged changed)
            {
                changed.CollectionChanged -= Children_CollectionChanged;
                changed.CollectionChanged += Children_CollectionChanged;
            }
            foreach (var child in children)
            {
                items.Add(child);
                AddChildren(child, items);
            }
        }

        void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Dispatcher.BeginInvoke(new Action(Rebuild));

        class NodeTemplateSelector : DataTemplateSelector
        {
            static readonly DataTemplate Plain = Create(false);
            static readonly DataTemplate Checkable = Create(true);

            static DataTemplate Create(bool checkable)
            {
                var panel = new FrameworkElementFactory(typeof(StackPanel));
                panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
                if (checkable)
                {
                    var check = new FrameworkElementFactory(typeof(CheckBox));
                    check.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding("IsChecked"));
                    panel.AppendChild(check);
                }
                var text = new FrameworkElementFactory(typeof(TextBlock));
                text.SetBinding(TextBlock.TextProperty, new Binding("Text"));
                panel.AppendChild(text);
                return new DataTemplate { VisualTree = panel };
            }

            /// <summary>
            /// A node gets a check box whenever its type has an IsChecked property at all;
            /// SharpTreeView shows one only where the node's IsCheckable is true.
            /// </summary>
            public override DataTemplate SelectTemplate(object item, DependencyObject container) =>
                item?.GetType().GetProperty("IsChecked") != null ? Checkable : Plain;
        }
    }
}
