/*
 * This code-behind only builds the control's XAML content and adds no behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.ObjectView
{
    /// <summary>
    /// Interaction logic for DetachedObjectViewControl.xaml
    /// </summary>
    public partial class DetachedObjectViewControl : UserControl
    {
        public DetachedObjectViewControl()
        {
            InitializeComponent();
        }
    }
}
