/*
 * Editor view with the base editor setup and nothing more.
 */
namespace TeldaVan.Controls
{
    public partial class SqlPreviewControl : EditorControlBase
    {
        public SqlPreviewControl()
        {
            InitializeComponent();
            InitializeEditor(textEditor);
        }
    }
}
