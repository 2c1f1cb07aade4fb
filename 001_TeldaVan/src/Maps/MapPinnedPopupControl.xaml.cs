/*
 * Shows a pinned map marker's Info entries in a data grid, and its close button calls back into
 * that marker.
 */
using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Maps
{
    /// <summary>
    /// Interaction logic for MapPinnedPopupControl.xaml
    /// </summary>
    public partial class MapPinnedPopupControl : UserControl
    {
        /// <summary>
        /// Kept so the close handler can reach the marker.
        /// </summary>
        GMapPinnedInfoMarker _model;
        public MapPinnedPopupControl(GMapPinnedInfoMarker model)
        {
            InitializeComponent();
            this._model = model;

            this.dataGrid.ItemsSource = model.Info;

        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            _model.Close();
        }
    }
}
