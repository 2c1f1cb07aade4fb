using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Maps
{
    /// <summary>
    /// Interaction logic for MapDataControl.xaml
    /// </summary>
    public partial class MapDataControl : UserControl
    {
        /// <summary>
        /// Loads the XAML layout; named child elements exist only after this call.
        /// </summary>
        public MapDataControl()
        {
            InitializeComponent();
        }
    }
}
