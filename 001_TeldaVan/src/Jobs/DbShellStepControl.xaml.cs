/*
 * Editor view for a DbShell step, built on the XML editor base and its setup.
 */
using TeldaVan.Controls;

namespace TeldaVan.Jobs
{
    public partial class DbShellStepControl : XmlEditorControlBase
    {
        public DbShellStepControl()
        {
            InitializeComponent();
            InitializeEditor(textEditor);
        }
    }
}
