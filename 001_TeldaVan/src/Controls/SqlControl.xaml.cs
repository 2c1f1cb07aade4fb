/*
 * SQL editor view: base editor setup, plus code completion attached to its text editor.
 */
using TeldaVan.Behaviours;

namespace TeldaVan.Controls
{
    public partial class SqlControl : EditorControlBase
    {
        public SqlControl()
        {
            InitializeComponent();
            InitializeEditor(textEditor);
            CodeCompletionBehaviour.Attach(textEditor);
        }
    }
}
