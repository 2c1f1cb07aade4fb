/*
 * Code-behind that only loads the control's XAML layout.
 */
using System.Windows.Controls;

namespace TeldaVan.Controls
{
    public partial class SqlScriptsControl : UserControl
    {
        public SqlScriptsControl()
        {
            InitializeComponent();
        }
    }
}
