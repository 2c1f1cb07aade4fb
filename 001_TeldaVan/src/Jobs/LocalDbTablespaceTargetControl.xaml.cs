/*
 * Code-behind for a WPF user control defined in XAML; construction only runs InitializeComponent,
 * with no logic added here.
 */
using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Jobs
{
    /// <summary>
    /// Interaction logic for LocalDbTablespaceTargetControl.xaml
    /// </summary>
    public partial class LocalDbTablespaceTargetControl : UserControl
    {
        public LocalDbTablespaceTargetControl()
        {
            InitializeComponent();
        }
    }
}
