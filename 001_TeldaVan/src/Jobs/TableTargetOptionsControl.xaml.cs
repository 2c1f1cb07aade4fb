namespace TeldaVan.Jobs
{
    /// <summary>
    /// Interaction logic for TableTargetOptionsControl.xaml
    /// </summary>
    public partial class TableTargetOptionsControl
    {
        /// <summary>
        /// Loads the empty grid defined in XAML.
        /// </summary>
        public TableTargetOptionsControl()
        {
            InitializeComponent();
        }
    }
}
