/*
 * Edits a row filter as an expression text plus a line transformation chosen in a list box, and
 * reports both as one string in Result. The Value setter splits an incoming string into these two
 * parts and OK joins them again. Clear returns an empty string, and closing any other way leaves
 * Result at the value first set.
 */
using TeldaVan.Core.Utility;
using TeldaVan.Core;
using Fluent;
using System;
using System.Windows;
using System.Windows.Controls;
using DbShell.Driver.Common.FilterParser;
using static DbShell.Driver.Common.FilterParser.FilterParser;

namespace TeldaVan.Windows
{
    /// <summary>
    /// Interaction logic for EditFilterWindow.xaml
    /// </summary>
    public partial class EditFilterWindow : MetroWindow
    {
        public string Result;

        public EditFilterWindow()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // With a choice other than Expression, such as Ignore, and the text "abc", Result
            // becomes "$LINE_TRANSFORM$=Ignore\nabc"; Expression keeps the text bare.
            var trans = (FilterLineTransformation)Enum.Parse(typeof(FilterLineTransformation), lbxTransform.SelectedValue.ToString());
            if (trans == FilterLineTransformation.Expression)
                Result = tbxValue.Text;
            else
                Result = "$LINE_TRANSFORM$=" + trans.ToString() + "\n" + tbxValue.Text;
            this.Close();
        }

        public string Value
        {
            get { return Result; }
            set
            {
                FilterLineTransformation trans = GetExpressionTransformation(value ?? "");
                lbxTransform.SelectedValue = trans.ToString();
                if (trans == FilterLineTransformation.Expression && String.IsNullOrEmpty(value))
                    lbxTransform.SelectedValue = FilterLineTransformation.Ignore.ToString();
                string text = value ?? "";
                if (trans != FilterLineTransformation.Expression)
                {
                    // Splitting into at most two parts removes only the header line, so later
                    // newlines in the text survive.
                    var parts = text.Split(new char[] { '\n' }, 2);
                    text = parts[1];
                }
                tbxValue.Text = Result = text;
                // Result goes back to the unsplit input, so closing without OK returns it
                // unchanged.
                Result = value;
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            Result = "";
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            HelpSystem.OpenHelp(HelpTopic.FilteringRowByExpression);
        }
    }
}
