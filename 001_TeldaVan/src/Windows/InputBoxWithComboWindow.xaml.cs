/*
 * Input dialog with a message label and an editable combo box. Callers set Message, Variants and
 * Value, then show it, and read Value once OK has set DialogResult to true.
 */
using System.Collections.Generic;
using System.Windows;

namespace TeldaVan.Windows
{
    public partial class InputBoxWithComboWindow : MetroWindow
    {
        public InputBoxWithComboWindow()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        public string Message
        {
            get { return (string)labMessage.Content; }
            set { labMessage.Content = value; }
        }

        public string Value
        {
            get { return cbxValue.Text; }
            // A null value is shown as empty text, so Value never reads back null after this
            // setter.
            set { cbxValue.Text = value ?? ""; }
        }

        public IEnumerable<string> Variants
        {
            get { return (IEnumerable<string>)cbxValue.ItemsSource; }
            set { cbxValue.ItemsSource = value; }
        }
    }
}
