/*
 * GetInstance reuses one find-and-replace window, owned by the main window, whose DataContext is
 * the shared FindReplaceModel. Each call points the model at the caller's editor and marker
 * service, even when the window already exists. Closing clears the stored instance and tells the
 * model the search has ended.
 */
using ICSharpCode.AvalonEdit;
using TeldaVan.Core.Editors;

using System;
using System.Windows.Input;
using Fluent;
using System.Windows.Controls;
using System.Windows;
using TeldaVan.MainWin;
using TeldaVan.Core;

namespace TeldaVan.Windows
{
    /// <summary>
    /// Interaction logic for FindReplaceWindow.xaml
    /// </summary>
    public partial class FindReplaceWindow : MetroWindow
    {
        static FindReplaceWindow _instance;
        public static FindReplaceWindow GetInstance(TextEditor editor, ITextMarkerService markerService)
        {
            if (_instance == null)
            {
                _instance = new FindReplaceWindow();
                _instance.Owner = (Window)MainWindow.Instance;
                // Clearing the field on close makes the next call build a new window, since WPF
                // cannot show a closed window again.
                _instance.Closed += (p1, p2) => _instance = null;
            }

            FindReplaceModel.Instance.SetEditor(editor, markerService);

            return _instance;
        }
        public FindReplaceWindow()
        {
            InitializeComponent();
            this.DataContext = FindReplaceModel.Instance;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            FindReplaceModel.Instance.ClosedSearch();
        }

        /// <summary>
        /// Null while no window from GetInstance is open.
        /// </summary>
        public static FindReplaceWindow CurrentInstance => _instance;
    }
}
