// Stand-in for AvalonEdit's highlighting registry and XSHD loader (not available): definitions are read and registered by name only; nothing is coloured.
using System.Collections.Generic;
using System.Xml;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        string Name { get; }
    }

    public class HighlightingManager
    {
        readonly Dictionary<string, IHighlightingDefinition> _definitions = new Dictionary<string, IHighlightingDefinition>();

        public static HighlightingManager Instance { get; } = new HighlightingManager();

        public IHighlightingDefinition GetDefinition(string name) => _definitions.TryGetValue(name, out var def) ? def : null;

        public void RegisterHighlighting(IHighlightingDefinition definition) => _definitions[definition.Name] = definition;
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    public static class HighlightingLoader
    {
        class XshdDefinition : IHighlightingDefinition
        {
            public string Name { get; set; }
        }

        public static IHighlightingDefinition Load(XmlReader reader, HighlightingManager resolver)
        {
            reader.MoveToContent();
            if (reader.LocalName != "SyntaxDefinition")
                throw new XmlException("Expected a SyntaxDefinition element, found " + reader.LocalName);
            var def = new XshdDefinition { Name = reader.GetAttribute("name") };
            if (def.Name != null)
                resolver.RegisterHighlighting(def);
            return def;
        }
    }
}
