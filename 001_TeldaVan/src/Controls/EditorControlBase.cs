using System.Windows.Controls;
using System.Windows.Data;
using ICSharpCode.AvalonEdit;
using TeldaVan.Behaviours;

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
        }
    }

    public class XmlEditorControlBase : EditorControlBase
    {
    }
}
