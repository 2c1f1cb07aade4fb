/*
 * Lets the user pick the output location for a file target using Windows Forms dialogs. When the
 * transfer source is a single input, a save-file dialog fills tbxFile. Otherwise a folder dialog
 * fills tbxDirectory.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using TeldaVan.Core.Jobs;

namespace TeldaVan.Jobs
{
    /// <summary>
    /// Interaction logic for FileTargetControl.xaml
    /// </summary>
    public partial class FileTargetControl : System.Windows.Controls.UserControl
    {
        public FileTargetControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A hard cast of DataContext, so it throws if another type is set and returns null when
        /// none is set.
        /// </summary>
        public FileTargetTablespaceModel Model
        {
            get
            {
                return (FileTargetTablespaceModel)DataContext;
            }
        }

        private void btnBrowseClick(object sender, RoutedEventArgs e)
        {
            if (this.Model.DataTransfer.Source.IsSingleInput)
            {
                var dialog = new SaveFileDialog();
                // Seeds the dialog with the current text so it opens on the existing name.
                dialog.FileName = tbxFile.Text;
                dialog.Filter = Model.DialogFilter;
                // Cancelling either dialog leaves the text box unchanged.
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    tbxFile.Text = dialog.FileName;
                }
            }
            else
            {
                var dialog = new FolderBrowserDialog();
                dialog.SelectedPath = tbxDirectory.Text;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    tbxDirectory.Text = dialog.SelectedPath;
                }
            }
        }
    }
}
