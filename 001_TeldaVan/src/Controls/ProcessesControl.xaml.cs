/*
 * Code-behind for the process list: double-clicking shows the window of the selected process.
 */
using TeldaVan.Core.DialogModels;
using System.Windows.Controls;
using System.Windows.Input;

namespace TeldaVan.Controls
{
    /// <summary>
    /// Interaction logic for ProcessesControl.xaml
    /// </summary>
    public partial class ProcessesControl : UserControl
    {
        public ProcessesControl()
        {
            InitializeComponent();
        }
        private void lsvProcess_dblClick(object sender, MouseButtonEventArgs e)
        {
            // An empty selection, or a selected item that is not a ProcessViewModel, does nothing.
            var pr = lsvProcesses.SelectedItem as ProcessViewModel;
            if (pr != null)
                pr.ShowWindow();
        }
    }
}
