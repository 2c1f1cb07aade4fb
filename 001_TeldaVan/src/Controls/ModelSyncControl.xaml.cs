/*
 * Stops the check column of three model-sync grids from entering edit mode when the row's diff
 * item has the Ignore action type, so an ignored difference cannot be ticked there. Each handler
 * guards only its own check column and leaves the other columns of the same grid editable.
 */
using System.Windows;
using System.Windows.Controls;
using TeldaVan.Core.ModelSync;



using ICSharpCode.AvalonEdit.Search;

using ICSharpCode.AvalonEdit.Document;
using DbShell.Driver.Common.EditorWithSuggestions;
using System.Windows.Threading;


using DbShell.Driver.Common.ModelSync;
using DbShell.Driver.Common.SqlParser;
using DbShell.Driver.Common.ParserTokens;
using System.Windows.Media.Effects;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Rendering;
namespace TeldaVan.Controls
{
    /// <summary>
    /// Interaction logic for ModelSyncControl.xaml
    /// </summary>
    public partial class ModelSyncControl : UserControl
    {
        public ModelSyncControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the column grid, where only colColumnChecked is guarded. The cast assumes each
        /// row item in this grid is a ModelSyncDiffItem.
        /// </summary>
        private void gridColumnsBeginEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            if (e.Column == colColumnChecked)
            {
                if (((ModelSyncDiffItem)e.Row.Item).ActionType == DbShell.Driver.Common.DbDiff.DbDiffActionType.Ignore)
                    e.Cancel = true;
            }
        }

        /// <summary>
        /// Applies the same Ignore rule to the main object grid's colObjectChecked column.
        /// </summary>
        private void gridMainBeginEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            if (e.Column == colObjectChecked)
            {
                if (((ModelSyncDiffItem)e.Row.Item).ActionType == DbShell.Driver.Common.DbDiff.DbDiffActionType.Ignore)
                    e.Cancel = true;
            }
        }

        /// <summary>
        /// Applies the same rule to the key grid's colCheckedKey column.
        /// </summary>
        private void gridKeysBeginEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            if (e.Column == colCheckedKey)
            {
                if (((ModelSyncDiffItem)e.Row.Item).ActionType == DbShell.Driver.Common.DbDiff.DbDiffActionType.Ignore)
                    e.Cancel = true;
            }
        }
    }

}
