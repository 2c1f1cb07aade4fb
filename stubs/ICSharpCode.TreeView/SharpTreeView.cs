// Stand-in for the SharpTreeView control (not available): a plain list view showing the Text of its Root's children, with multi-selection.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ICSharpCode.TreeView
{
    public class SharpTreeView : ListView
    {
        public static readonly DependencyProperty RootProperty = DependencyProperty.Register("Root", typeof(object), typeof(SharpTreeView));

        public SharpTreeView()
        {
            SelectionMode = SelectionMode.Extended;
            DisplayMemberPath = "Text";
            SetBinding(ItemsSourceProperty, new Binding("Root.Children") { Source = this });
        }

        public object Root
        {
            get => GetValue(RootProperty);
            set => SetValue(RootProperty, value);
        }
    }
}
