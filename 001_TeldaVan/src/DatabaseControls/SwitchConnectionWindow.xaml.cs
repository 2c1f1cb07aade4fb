/*
 * Dialog whose OK button runs PerformSwitch on its SwitchConnectionDialogModel DataContext and
 * then sets DialogResult to true, so the switch happens only on OK.
 */
using System.Windows;
using TeldaVan.Core.DialogModels;
using TeldaVan.Windows;

namespace TeldaVan.DatabaseControls
{
    public partial class SwitchConnectionWindow : MetroWindow
    {
        public SwitchConnectionWindow()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            ((SwitchConnectionDialogModel)DataContext).PerformSwitch();
            DialogResult = true;
        }
    }
}
