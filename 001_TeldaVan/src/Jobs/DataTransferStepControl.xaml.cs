/*
 * Editor for a DataTransferStep held in DataContext. On each DataContext change the two combo
 * boxes are refilled with the type names of the step's possible sources and targets. The current
 * source and target are then preselected. Picking a different name calls SetSource or SetTarget.
 * The add-files button opens a multi-select file dialog filtered by the current source and hands
 * the chosen paths to it.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using TeldaVan.Core.Jobs;

namespace TeldaVan.Jobs
{
    /// <summary>
    /// Data transfer step: source and target kinds chosen by type name, source files added
    /// through a file dialog.
    /// </summary>
    public partial class DataTransferStepControl : UserControl
    {
        public DataTransferStepControl()
        {
            InitializeComponent();
            DataContextChanged += (s, e) => FillKinds();
        }

        DataTransferStep Model { get { return DataContext as DataTransferStep; } }

        void FillKinds()
        {
            if (Model == null)
                return;
            cbxSource.ItemsSource = Model.CreateSources().Select(x => x.TypeName).ToList();
            // Preselecting raises SelectionChanged, but the handlers skip a name equal to the
            // current one, so refilling does not replace the existing source or target.
            cbxSource.SelectedItem = Model.Source?.TypeName;
            cbxTarget.ItemsSource = Model.CreateTargets().Select(x => x.TypeName).ToList();
            cbxTarget.SelectedItem = Model.Target?.TypeName;
        }

        private void cbxSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var name = (string)cbxSource.SelectedItem;
            // A null name (cleared selection) is ignored, so the step keeps its source.
            if (Model != null && name != null && name != Model.Source?.TypeName)
                Model.SetSource(name);
        }

        private void cbxTarget_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var name = (string)cbxTarget.SelectedItem;
            if (Model != null && name != null && name != Model.Target?.TypeName)
                Model.SetTarget(name);
        }

        private void btnAddFiles_Click(object sender, RoutedEventArgs e)
        {
            // Without a source there is neither a filter nor a receiver for the files, so the
            // click does nothing.
            if (Model?.Source == null)
                return;
            var dlg = new OpenFileDialog { Filter = Model.Source.DialogFilter, Multiselect = true };
            if (dlg.ShowDialog() == true)
                Model.Source.AddFiles(dlg.FileNames);
        }
    }
}
