/*
 * Code-behind for a WPF user control whose content is declared in XAML; its constructor only loads
 * that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Jobs
{
    /// <summary>
    /// Interaction logic for ImportRelatedDataStepControl.xaml
    /// </summary>
    public partial class ImportRelatedDataStepControl : UserControl
    {
        public ImportRelatedDataStepControl()
        {
            InitializeComponent();
        }
    }
}
