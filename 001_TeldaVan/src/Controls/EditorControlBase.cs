/*
 * Base for editor views. InitializeEditor binds an AvalonEdit editor's Document to the
 * DataContext's Document property and adds the find behaviour. It also maps Ctrl+G to a dialog
 * that moves the caret to a chosen line. Subclasses call it with their editor after
 * InitializeComponent.
 */
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ICSharpCode.AvalonEdit;
using TeldaVan.Behaviours;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.Utility;

namespace TeldaVan.Controls
{
    /// <summary>
    /// Base of the editor views: the editor shows the model's Document and gets Find, Find next
    /// and Replace.
    /// </summary>
    public class EditorControlBase : UserControl
    {
        public object Model { get { return DataContext; } }

        protected void InitializeEditor(TextEditor editor)
        {
            editor.SetBinding(TextEditor.DocumentProperty, new Binding("Document"));
            FindDialogBehaviour.InitializeFindBehaviour(this, editor, null);
            CommandBindings.Add(new CommandBinding(NavigationCommands.GoToPage, (s, e) => GoToLine(editor)));
            InputBindings.Add(new KeyBinding(NavigationCommands.GoToPage, Key.G, ModifierKeys.Control));
        }

        static void GoToLine(TextEditor editor)
        {
            // Line count is the number of newline-separated parts, e.g. "a\nb\n" gives 3; null
            // text counts as one line.
            var model = new LineNumberDialogModel { LineNumberCount = (editor.Document.Text ?? "").Split('\n').Length };
            if (!Injecting.Dialog.ShowLineNumberDialog(model))
                return;
            // The dialog's 1-based LineNumber becomes a 0-based line index for the caret and for
            // scrolling.
            editor.TextArea.CaretIndex = editor.TextArea.GetCharacterIndexFromLineIndex(model.LineNumber - 1);
            editor.TextArea.ScrollToLine(model.LineNumber - 1);
            editor.TextArea.Focus();
        }
    }

    public class XmlEditorControlBase : EditorControlBase
    {
    }
}
