using System.Windows.Controls;

namespace TeldaVan.Controls
{
    /// <summary>
    /// Interaction logic for ViewsControl.xaml
    /// </summary>
    public partial class ViewsControl : UserControl
    {
        /// <summary>
        /// Carries no code-behind logic; all behaviour comes from the XAML and its data context.
        /// </summary>
        public ViewsControl()
        {
            InitializeComponent();
        }
    }
}
