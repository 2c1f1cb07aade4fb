/*
 * Displays an exception's message and its full detail text, with a button that copies the detail
 * to the clipboard. The constructor first unwraps reflection wrappers through
 * ExtractImportantException. It then builds the detail from the exception's ToString, adding lines
 * for Razor template compilation errors.
 */
using TeldaVan.Core;
using Fluent;
using RazorEngine.Templating;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Windows
{
    /// <summary>
    /// Interaction logic for ErrorWindow.xaml
    /// </summary>
    public partial class ErrorWindow : MetroWindow
    {
        private string _detail;
        public ErrorWindow(Exception exception)
        {
            InitializeComponent();

            exception = ExtractImportantException(exception);

            string message = exception.Message;
            _detail = exception.ToString();

            if (exception is TemplateCompilationException)
            {
                var templateExc = (TemplateCompilationException)exception;
                // Adds one line per compiler error, giving its line, column, error number and
                // text.
                _detail += "\nTemplate compiling details:\n";
                foreach (var err in templateExc.Errors)
                {
                    _detail += $"line {err.Line}, col {err.Column}, num {err.ErrorNumber}, {err.ErrorText}\n";
                }
            }

            tbxError.Text = message;
            tbxDetail.Text = _detail;
        }

        public static Exception ExtractImportantException(Exception err)
        {
            // Removes nested TargetInvocationException layers. One wrapping another that wraps an
            // InvalidOperationException returns the InvalidOperationException, while a wrapper
            // with no inner exception is returned as it is.
            while (err is TargetInvocationException && err.InnerException != null)
            {
                err = err.InnerException;
            }

            return err;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Copies the full detail, including any template error lines, not just the message.
            Clipboard.SetText(_detail, TextDataFormat.Text);
            Clipboard.SetText(_detail, TextDataFormat.UnicodeText);
        }
    }
}
