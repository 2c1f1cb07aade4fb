/*
 * Code-behind for a WPF user control defined in XAML; the constructor does nothing beyond calling
 * InitializeComponent to build it.
 */
using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Jobs
{
    /// <summary>
    /// Interaction logic for LocalDbTablespaceSourceControl.xaml
    /// </summary>
    public partial class LocalDbTablespaceSourceControl : UserControl
    {
        public LocalDbTablespaceSourceControl()
        {
            InitializeComponent();
        }
    }
}
