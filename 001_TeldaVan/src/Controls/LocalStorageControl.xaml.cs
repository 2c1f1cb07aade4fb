/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows.Controls;
using TeldaVan.Core.Utility;

namespace TeldaVan.Controls
{
    public partial class LocalStorageControl : UserControl
    {
        public LocalStorageControl()
        {
            InitializeComponent();
        }
    }
}
