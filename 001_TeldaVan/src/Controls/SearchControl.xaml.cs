using System.Windows.Controls;
using System.Windows.Input;

namespace TeldaVan.Controls
{
    /// <summary>
    /// Search box of a list or tree tool: Return runs the model's SearchCommand with the text,
    /// Down moves focus to the owner list.
    /// </summary>
    public partial class SearchControl : UserControl
    {
        public SearchControl()
        {
            InitializeComponent();
        }

        public Control OwnerControl { get; set; }

        public TextBox TextBox { get { return tbxSearch; } }

        private void tbxSearch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down && OwnerControl != null)
            {
                OwnerControl.Focus();
                e.Handled = true;
            }
        }
    }
}
