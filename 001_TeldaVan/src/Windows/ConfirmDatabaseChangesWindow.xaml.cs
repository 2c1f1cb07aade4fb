/*
 * Modal dialog that shows SQL text in an editor, with a connection label and an optional warning
 * border. OK confirms the changes, while Edit SQL moves the text to a new SQL window and declines
 * them.
 */
using TeldaVan.Core;
using TeldaVan.Core.MainWindow;
using Fluent;
using System.Windows;
using System.Windows.Controls;


namespace TeldaVan.Windows
{
    /// <summary>
    /// Interaction logic for ConfirmDatabaseChangesWindow.xaml
    /// </summary>
    public partial class ConfirmDatabaseChangesWindow : MetroWindow
    {
        public ConfirmDatabaseChangesWindow()
        {
            InitializeComponent();
        }

        public string SqlText
        {
            get => textEditor.Document.Text;
            // Null is stored as an empty string.
            set => textEditor.Document.Text = value ?? "";
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }
        private void btnEditSql_Click(object sender, RoutedEventArgs e)
        {
            // Passes on the editor text, including any edits made here, and closes with
            // DialogResult false, so the caller sees the changes as not confirmed.
            MainWindowModel.Instance.NewSqlWindow(textEditor.Document.Text);
            DialogResult = false;
            this.Close();
        }

        public object ConnectionLabel
        {
            get => labConnection.Content;
            set => labConnection.Content = value;
        }

        public bool ConnectionWarning
        {
            get => borderConnection.Visibility == Visibility.Visible;
            // Hidden, not Collapsed, keeps the border's layout space; the getter is true only when
            // Visible.
            set => borderConnection.Visibility = value ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
