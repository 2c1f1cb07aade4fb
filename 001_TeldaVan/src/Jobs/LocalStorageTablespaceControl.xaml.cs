namespace TeldaVan.Jobs
{
    /// <summary>
    /// Interaction logic for LocalStorageTablespaceControl.xaml
    /// </summary>
    public partial class LocalStorageTablespaceControl 
    {
        /// <summary>
        /// Loads the empty grid defined in XAML.
        /// </summary>
        public LocalStorageTablespaceControl()
        {
            InitializeComponent();
        }
    }
}
