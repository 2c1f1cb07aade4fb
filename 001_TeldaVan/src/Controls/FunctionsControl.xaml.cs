/*
 * Code-behind for a functions view; the constructor just loads the XAML content, and the class
 * adds no handlers or state.
 */
using System.Windows;
using System.Windows.Controls;
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.Databases;

namespace TeldaVan.Controls
{
    /// <summary>
    /// Interaction logic for FunctionsControl.xaml
    /// </summary>
    public partial class FunctionsControl : UserControl
    {
        public FunctionsControl()
        {
            InitializeComponent();
        }
    }
}
