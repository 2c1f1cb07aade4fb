using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Maps
{
    /// <summary>
    /// Interaction logic for ColumnSetControl.xaml
    /// </summary>
    public partial class ColumnSetControl : UserControl
    {
        /// <summary>
        /// Loads the XAML layout; named child elements exist only after this call.
        /// </summary>
        public ColumnSetControl()
        {
            InitializeComponent();
        }
    }
}
