/*
 * A map popup whose Text property reads and writes the tbxData text box directly, with no separate
 * backing field.
 */
using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Maps
{
    /// <summary>
    /// Interaction logic for MapPopupControl.xaml
    /// </summary>
    public partial class MapPopupControl : UserControl
    {
        public MapPopupControl()
        {
            InitializeComponent();
        }
        public string Text
        {
            get
            {
                return tbxData.Text;
            }
            set
            {
                tbxData.Text = value;
            }
        }

    }
}
