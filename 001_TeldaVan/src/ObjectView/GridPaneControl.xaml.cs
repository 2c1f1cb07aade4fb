using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.ObjectView
{
    /// <summary>
    /// Interaction logic for GridPaneControl.xaml
    /// </summary>
    public partial class GridPaneControl : UserControl
    {
        /// <summary>
        /// Empty grid pane; its content comes from XAML and bindings alone.
        /// </summary>
        public GridPaneControl()
        {
            InitializeComponent();
        }
    }
}
