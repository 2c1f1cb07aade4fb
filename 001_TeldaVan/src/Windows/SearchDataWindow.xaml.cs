/*
 * Keeps at most one modeless search window open. ShowModel closes any current one, creates a
 * window owned by the main window, binds the given search model and shows it. On close, the
 * model's table is told the search ended and the static slot is cleared. Escape closes the window.
 */
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.Utility;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TeldaVan.Windows
{
    /// <summary>
    /// Interaction logic for SearchDataWindow.xaml
    /// </summary>
    public partial class SearchDataWindow : Window
    {
        private static SearchDataWindow _instance;
        private TextBox _firstTextBox;

        public SearchDataWindow()
        {
            InitializeComponent();
            this.Closed += SearchDataWindow_Closed;
        }

        void SearchDataWindow_Closed(object sender, System.EventArgs e)
        {
          // Relies on ShowModel having set a SearchDataDialogModel as DataContext before the
          // window can close.
          var model = (SearchDataDialogModel)DataContext;
          model.TableModel.ClosedSearch();
        }

        public static void ShowModel(SearchDataDialogModel searchDataModel)
        {
            if (_instance != null)
            {
                // Closing the old window runs its Closed handlers, so its table model is notified
                // before the replacement appears.
                _instance.Close();
                _instance = null;
            }

            _instance = new SearchDataWindow();
            _instance.Owner = MainWin.MainWindow.Instance;
            // Clears the slot when this window closes by any route, so the next ShowModel does not
            // close an already closed window.
            _instance.Closed += delegate
            {
                _instance = null;
            };

            _instance.DataContext = searchDataModel;
            _instance.Show();
        }

        private void windowKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// Each activation moves focus to a TextBox and selects its text, so typing replaces the
        /// previous search term.
        /// </summary>
        private void windowActivated(object sender, System.EventArgs e)
        {
          var child = WpfTools.GetVisualChild<TextBox>(this);
          if (child != null)
          {
            child.Focus();
            child.SelectAll();
          }
        }
    }
}
