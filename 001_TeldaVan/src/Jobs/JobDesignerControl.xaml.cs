using System.Windows;
using System.Windows.Controls;
using TeldaVan.Core.Jobs;

namespace TeldaVan.Jobs
{
    /// <summary>
    /// Job document: the list of steps (tick, run one) and the editor of the selected step.
    /// </summary>
    public partial class JobDesignerControl : UserControl
    {
        public JobDesignerControl()
        {
            InitializeComponent();
        }

        JobViewModel Model { get { return (JobViewModel)DataContext; } }

        private void addStep_Click(object sender, RoutedEventArgs e)
        {
            Model.AddStep((string)((Button)sender).Tag);
            lbxSteps.SelectedIndex = Model.Steps.Count - 1;
        }

        private void removeStep_Click(object sender, RoutedEventArgs e)
        {
            var step = lbxSteps.SelectedItem as JobStep;
            if (step != null)
                Model.RemoveStep(step);
        }
    }
}
