/*
 * Builds the XAML tree of an XML editor view, then passes its textEditor to base-class setup,
 * which needs InitializeComponent to have assigned that field first.
 */
using ICSharpCode.AvalonEdit.Highlighting;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit;
using TeldaVan.Core.AppObjects;

namespace TeldaVan.Controls
{
    /// <summary>
    /// Interaction logic for DbshControl.xaml
    /// </summary>
    public partial class DbshControl : XmlEditorControlBase
    {
        public DbshControl()
        {
            InitializeComponent();

            InitializeEditor(textEditor);
        }
	}
}
