/*
 * Moves keyboard focus to the quick-search box on request: the constructor subscribes to
 * FocusQuickSearchMessage on the default messenger, and each message selects the box's text and
 * focuses it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.Databases;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Threading;

namespace TeldaVan.Controls
{
    /// <summary>
    /// Interaction logic for QuickSearchControl.xaml
    /// </summary>
    public partial class QuickSearchControl : UserControl
    {
        public QuickSearchControl()
        {
            InitializeComponent();

            Messenger.Default.Register<FocusQuickSearchMessage>(this, FocusSearch);
        }

        private void FocusSearch(FocusQuickSearchMessage obj)
        {
            // Deferred to ApplicationIdle, so selection and focus are applied only after the
            // dispatcher has finished higher-priority work such as layout and input.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                search.TextBox.SelectAll();
                search.TextBox.Focus();
            }));
        }
    }
}
