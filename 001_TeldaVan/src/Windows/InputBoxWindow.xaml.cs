/*
 * Modal prompt with a message label and a text box, both exposed as string properties, that closes
 * with a true DialogResult on OK.
 */
using TeldaVan.Core;
using Fluent;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace TeldaVan.Windows
{
    /// <summary>
    /// Interaction logic for InputBoxWindow.xaml
    /// </summary>
    public partial class InputBoxWindow : MetroWindow
    {
        public InputBoxWindow()
        {
            InitializeComponent();
            // Deferred to ApplicationIdle so the select-all runs after the caller has set Value
            // and the window has loaded, leaving any prefilled text selected for overwriting.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() =>
            {                    
                tbxValue.SelectAll();
            }));
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }

        public string Message
        {
            get { return labMessage.Content.ToString(); }
            set { labMessage.Content = value; }
        }

        public string Value
        {
            get { return tbxValue.Text; }
            set { tbxValue.Text = value ?? ""; }
        }
    }
}
