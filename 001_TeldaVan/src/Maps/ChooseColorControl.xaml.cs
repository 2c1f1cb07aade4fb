/*
 * Code-behind for a XAML-defined WPF user control; its constructor only loads the markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Maps
{
    /// <summary>
    /// Interaction logic for ChooseColorControl.xaml
    /// </summary>
    public partial class ChooseColorControl : UserControl
    {
        public ChooseColorControl()
        {
            InitializeComponent();
        }
    }
}
