// Stand-in for AvalonEdit's highlighting registry and XSHD loader (not available): definitions are read and registered by name and keep the rules added to them; nothing is coloured.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Xml;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        string Name { get; }
        HighlightingRuleSet MainRuleSet { get; }
    }

    public class HighlightingRuleSet
    {
        public IList<HighlightingRule> Rules { get; } = new List<HighlightingRule>();
    }

    public class HighlightingRule
    {
        public Regex Regex { get; set; }
        public HighlightingColor Color { get; set; }
    }

    public class HighlightingColor
    {
        public HighlightingBrush Foreground { get; set; }
    }

    public abstract class HighlightingBrush
    {
    }

    public class SimpleHighlightingBrush : HighlightingBrush
    {
        /// <summary>
        /// The colour is dropped here; AvalonEdit's brush keeps it and paints text with it.
        /// </summary>
        public SimpleHighlightingBrush(Color color)
        {
        }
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
            public HighlightingRuleSet MainRuleSet { get; } = new HighlightingRuleSet();
        }

        public static IHighlightingDefinition Load(XmlReader reader, HighlightingManager resolver)
        {
            reader.MoveToContent();
            if (reader.LocalName != "SyntaxDefinition")
                throw new XmlException("Expected a SyntaxDefinition element, found " + reader.LocalName);
            // Only the name attribute is read, so MainRuleSet starts empty; AvalonEdit's loader
            // also reads the colours and rules, and leaves registering the definition to the
            // caller.
            var def = new XshdDefinition { Name = reader.GetAttribute("name") };
            if (def.Name != null)
                resolver.RegisterHighlighting(def);
            return def;
        }
    }
}
