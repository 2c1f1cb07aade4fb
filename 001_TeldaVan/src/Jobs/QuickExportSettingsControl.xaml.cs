namespace TeldaVan.Jobs
{
    /// <summary>
    /// Interaction logic for QuickExportSettingsControl.xaml
    /// </summary>
    public partial class QuickExportSettingsControl
    {
        /// <summary>
        /// Loads the empty grid defined in XAML.
        /// </summary>
        public QuickExportSettingsControl()
        {
            InitializeComponent();
        }
    }
}
