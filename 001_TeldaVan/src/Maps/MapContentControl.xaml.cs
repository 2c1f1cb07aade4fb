using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Maps
{
    /// <summary>
    /// Interaction logic for MapContentControl.xaml
    /// </summary>
    public partial class MapContentControl : UserControl
    {
        /// <summary>
        /// Loads the XAML layout; named child elements exist only after this call.
        /// </summary>
        public MapContentControl()
        {
            InitializeComponent();
        }
    }
}
