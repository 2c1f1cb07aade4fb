using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Utility;

namespace TeldaVan.MainWin
{
    /// <summary>
    /// Ribbon tabs and backstage of the main window; DataContext is MainWindowModel.Instance. The
    /// Document tab shows while a document is active.
    /// </summary>
    public partial class RibbonMenu : UserControl
    {
        public RibbonMenu()
        {
            InitializeComponent();
        }

        public Fluent.Backstage Backstage { get { return backstage; } }

        public void SwitchToContextualTab()
        {
            if (MainWindowModel.Instance.ActiveDocument != null)
                tabs.SelectedItem = documentTab;
        }

        public void FixTab()
        {
            var tab = tabs.SelectedItem as TabItem;
            if (tab == null || tab.Visibility != Visibility.Visible)
                tabs.SelectedItem = homeTab;
        }

        private void file_Click(object sender, RoutedEventArgs e)
        {
            MainWindowModel.Instance.BackstageVisible = !backstage.IsOpen;
        }

        void Run(System.Action action)
        {
            MainWindowModel.Instance.BackstageVisible = false;
            action();
        }

        private void newSql_Click(object sender, RoutedEventArgs e) => Run(() => MainWindowModel.Instance.NewSqlWindow(null));

        private void newDiagram_Click(object sender, RoutedEventArgs e) => Run(() => MainWindowModel.Instance.NewDiagramWindow(null));

        private void newJob_Click(object sender, RoutedEventArgs e) => Run(() => MainWindowModel.Instance.NewJobWindow(null));

        private void newDbShell_Click(object sender, RoutedEventArgs e) => Run(() => MainWindowModel.Instance.NewDbShellWindow(null));

        private void newDialog_Click(object sender, RoutedEventArgs e)
        {
            var model = new NewDialogModel();
            if (Injecting.Dialog.NewDialog(model))
                Run(model.Create);
        }

        private void open_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog();
            if (dlg.ShowDialog() == true && MainWindowModel.Instance.AllowedExtension((System.IO.Path.GetExtension(dlg.FileName) ?? "").ToLower()))
                Run(() => MainWindowModel.Instance.OpenFile(dlg.FileName));
        }

        private void options_Click(object sender, RoutedEventArgs e)
        {
            var model = new OptionsModel();
            if (Injecting.Dialog.ShowOptionsDialog(model))
                model.Save();
        }

        private void about_Click(object sender, RoutedEventArgs e)
        {
            Injecting.Dialog.ShowAboutWindow(new AboutWindowViewModel());
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            var doc = MainWindowModel.Instance.ActiveDocument;
            if (doc != null)
                doc.SaveToFile();
        }

        private void exit_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
    }
}
