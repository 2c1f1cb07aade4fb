/*
 * Code-behind for the replacements view that only loads its XAML and adds no behaviour.
 */
using TeldaVan.Core.DialogModels;
using System.Windows.Controls;

namespace TeldaVan.Controls
{
    /// <summary>
    /// Interaction logic for ReplacementsControl.xaml
    /// </summary>
    public partial class ReplacementsControl : UserControl
    {
        public ReplacementsControl()
        {
            InitializeComponent();
        }
    }
}
