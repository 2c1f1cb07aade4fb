/*
 * Asks for a line number and closes with DialogResult true when confirmed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace TeldaVan.Windows
{
    /// <summary>
    /// Interaction logic for GoToLineWindow.xaml
    /// </summary>
    public partial class GoToLineWindow : MetroWindow
    {
        public GoToLineWindow()
        {
            InitializeComponent();
            // Queued at ApplicationIdle so the text box is selected only after the window has
            // loaded and rendered, letting typing replace its whole text.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(tbxLineNumber.SelectAll));
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
