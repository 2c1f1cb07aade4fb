using System.Windows;
using TeldaVan.Core.Project;
using TeldaVan.Windows;

namespace TeldaVan.DatabaseControls
{
    /// <summary>
    /// Edits a StoredConnection; the password box cannot be bound, so it is copied in on load and
    /// out on OK.
    /// </summary>
    public partial class EditConnectionWindow : MetroWindow
    {
        public EditConnectionWindow()
        {
            InitializeComponent();
            Loaded += (s, e) => pwd.Password = ((StoredConnection)DataContext).Password ?? "";
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            ((StoredConnection)DataContext).Password = pwd.Password;
            DialogResult = true;
        }
    }
}
