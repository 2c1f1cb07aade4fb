/*
 * This code-behind only loads the XAML-defined content, and the control adds no event handling or
 * logic here.
 */
using System.Windows;
using System.Windows.Controls;
using TeldaVan.Core.ObjectView;

namespace TeldaVan.ObjectView
{
    /// <summary>
    /// Interaction logic for ObjectViewParametersControl.xaml
    /// </summary>
    public partial class ObjectViewParametersControl : UserControl
    {
        public ObjectViewParametersControl()
        {
            InitializeComponent();
        }
    }
}
