/*
 * Sets an editor's syntax highlighting by name. AvalonEdit's registered definitions are checked
 * first; otherwise the XSHD text of the first module highlighter whose FileType equals the name is
 * loaded. When neither exists, the editor gets null highlighting.
 */
using System.IO;
using System.Linq;
using System.Xml;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using TeldaVan.Core.Project;

namespace TeldaVan.Core.Editors
{
    // Gives editors the highlighting that a module's Highlighter registers for a file type.
    public class HighlighterManager
    {
        public static HighlighterManager Instance { get; } = new HighlighterManager();

        public void Register(TextEditor editor, string highlighterName)
        {
            editor.SyntaxHighlighting = GetDefinition(highlighterName);
        }

        IHighlightingDefinition GetDefinition(string name)
        {
            var def = HighlightingManager.Instance.GetDefinition(name);
            if (def != null) return def;
            var highlighter = ModuleManager.Instance.Highlighters.FirstOrDefault(x => x.FileType == name);
            if (highlighter == null) return null;
            // The loaded definition is not added to HighlightingManager, so each call for a module
            // type parses the XML again.
            using (var reader = new XmlTextReader(new StringReader(highlighter.LoadDefinition())))
                return HighlightingLoader.Load(reader, HighlightingManager.Instance);
        }
    }
}
