/*
 * Editor control for a SQL script job step that hands the text editor declared in its XAML to
 * EditorControlBase for shared editor setup.
 */
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using ICSharpCode.AvalonEdit.Highlighting;
using TeldaVan.Core.AppObjects;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using TeldaVan.Core.ContentModels;

namespace TeldaVan.Jobs
{
    /// <summary>
    /// Interaction logic for SqlScriptStepControl.xaml
    /// </summary>
    public partial class SqlScriptStepControl : TeldaVan.Controls.EditorControlBase
    {
        public SqlScriptStepControl()
        {
            InitializeComponent();           
            // Must follow InitializeComponent, which is what assigns the textEditor field.
            this.InitializeEditor(this.textEditor);
        }

        
    }
}
