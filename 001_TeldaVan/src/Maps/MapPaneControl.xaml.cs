using System.Windows.Controls;

namespace TeldaVan.Maps
{
    /// <summary>
    /// Interaction logic for MapPaneControl.xaml
    /// </summary>
    public partial class MapPaneControl : UserControl
    {
        /// <summary>
        /// Empty map pane; its content comes from XAML and bindings alone.
        /// </summary>
        public MapPaneControl()
        {
            InitializeComponent();
        }
    }
}
