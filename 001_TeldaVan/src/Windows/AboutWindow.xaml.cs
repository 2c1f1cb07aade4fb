/*
 * Closes the about window from its button or when a CloseAboutBoxMessage arrives through the
 * default MvvmLight messenger. Clicked hyperlinks open with the shell's default handler for their
 * URI.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using TeldaVan.Core.DialogModels;
using GalaSoft.MvvmLight.Messaging;

namespace TeldaVan.Windows
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : MetroWindow
    {
        public AboutWindow()
        {
            InitializeComponent();
            Messenger.Default.Register<CloseAboutBoxMessage>(this, handle_close);
        }

        void handle_close(CloseAboutBoxMessage obj)
        {
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled stops WPF from also trying to navigate the hyperlink
            // inside the window.
            e.Handled = true;
        }

    }
}
