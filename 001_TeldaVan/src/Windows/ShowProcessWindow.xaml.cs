/*
 * Code-behind for a window whose only handler closes it without setting DialogResult.
 */
using System.Windows;


namespace TeldaVan.Windows
{
    /// <summary>
    /// Interaction logic for ShowProcessWindow.xaml
    /// </summary>
    public partial class ShowProcessWindow : MetroWindow
    {
        public ShowProcessWindow()
        {
            InitializeComponent();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
