/*
 * Code-behind for a WPF user control declared in XAML; the constructor only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Maps
{
    /// <summary>
    /// Interaction logic for GridLayerDetailControl.xaml
    /// </summary>
    public partial class GridLayerDetailControl : UserControl
    {
        public GridLayerDetailControl()
        {
            InitializeComponent();
        }
    }
}
