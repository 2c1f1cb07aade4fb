/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content, adding no
 * logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using TeldaVan.Core.AppObjects;

namespace TeldaVan.Controls
{
    /// <summary>
    /// Interaction logic for FilesControl.xaml
    /// </summary>
    public partial class FilesControl : UserControl
    {
        public FilesControl()
        {
            InitializeComponent();
        }

    }
}
