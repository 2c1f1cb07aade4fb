// Stand-in for the maker's DbShell script library (not available): a small Razor-like template renderer compiled with CodeDom.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DbShell.Common;
using DbShell.Core.Runtime;
using Microsoft.CSharp;
using RazorEngine.Templating;

namespace DbShell.Core.RazorModels
{
    public static class RazorScripting
    {
        private static Type _templateBase;
        private static readonly Dictionary<string, Type> _cache = new Dictionary<string, Type>();

        public static event Action<IShellContext> InitializeContext;
        public static event Action<IRazorTemplate> InitializeTemplate;

        public static void Initialize(Type openGenericTemplateBase) => _templateBase = openGenericTemplateBase;

        public static void ParseRazor(string template, Action<string> write, object model = null, Action<IRazorTemplate, IShellContext> initCallback = null, IShellContext context = null)
        {
            if (context == null)
            {
                context = new ShellContext(null);
                InitializeContext?.Invoke(context);
            }
            var modelType = model?.GetType() ?? typeof(object);
            while (!modelType.IsVisible)
                modelType = modelType.BaseType;
            var type = GetTemplateType(template, modelType);
            var tpl = (IRazorTemplate)Activator.CreateInstance(type);
            type.GetField("Model").SetValue(tpl, model);
            type.GetField("Context").SetValue(tpl, context);
            type.GetField("Output").SetValue(tpl, write);
            InitializeTemplate?.Invoke(tpl);
            initCallback?.Invoke(tpl, context);
            ((Action)Delegate.CreateDelegate(typeof(Action), tpl, "Execute"))();
        }

        private static Type GetTemplateType(string template, Type modelType)
        {
            var key = _templateBase + "\n" + modelType.AssemblyQualifiedName + "\n" + template;
            lock (_cache)
            {
                if (_cache.TryGetValue(key, out var type))
                    return type;
                var code = "namespace DbShellTemplates { public class Template : "
                           + (_templateBase != null ? CsName(_templateBase.MakeGenericType(modelType)) : "global::DbShell.Common.IRazorTemplate") + " {\n"
                           + (_templateBase != null ? "" : "public global::DbShell.Driver.Common.AbstractDb.ISqlDumper Sql { get; set; }\n")
                           + "public " + CsName(modelType) + " Model;\npublic global::DbShell.Common.IShellContext Context;\npublic global::System.Action<string> Output;\n"
                           + "public void Write(object value) { if (value != null) Output(global::System.Convert.ToString(value, global::System.Globalization.CultureInfo.InvariantCulture)); }\n"
                           + "public void WriteLiteral(string text) { Output(text); }\n"
                           + "public void Execute() {\n" + new TemplateParser(template).Parse() + "\n} } }";
                var pars = new CompilerParameters { GenerateInMemory = true };
                var refs = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location))
                                    .GroupBy(a => a.GetName().Name).Select(g => g.First().Location);
                pars.ReferencedAssemblies.AddRange(refs.ToArray());
                var result = new CSharpCodeProvider().CompileAssemblyFromSource(pars, code);
                var errors = result.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).ToList();
                if (errors.Count > 0)
                    throw new TemplateCompilationException(errors);
                type = result.CompiledAssembly.GetType("DbShellTemplates.Template");
                _cache[key] = type;
                return type;
            }
        }

        private static string CsName(Type type)
        {
            var name = "global::" + (type.IsGenericType ? type.GetGenericTypeDefinition().FullName : type.FullName).Replace('+', '.');
            if (!type.IsGenericType)
                return name;
            return name.Substring(0, name.IndexOf('`')) + "<" + string.Join(",", type.GetGenericArguments().Select(CsName)) + ">";
        }
    }

    internal class TemplateParser
    {
        private static readonly string[] BlockKeywords = { "if", "foreach", "for", "while", "using", "lock" };
        private readonly string _text;
        private readonly StringBuilder _code = new StringBuilder();
        private readonly StringBuilder _literal = new StringBuilder();
        private int _pos;

        public TemplateParser(string text)
        {
            _text = text ?? "";
        }

        public string Parse()
        {
            ParseMarkup(false);
            return _code.ToString();
        }

        private int Line => _text.Take(_pos).Count(c => c == '\n') + 1;

        private void FlushLiteral()
        {
            if (_literal.Length > 0)
                _code.Append("WriteLiteral(@\"").Append(_literal.ToString().Replace("\"", "\"\"")).Append("\");\n");
            _literal.Clear();
        }

        private void Emit(string code)
        {
            FlushLiteral();
            _code.Append("#line ").Append(Line).Append("\n").Append(code).Append("\n#line default\n");
        }

        private void SkipLineEnd()
        {
            int p = _pos;
            while (p < _text.Length && (_text[p] == ' ' || _text[p] == '\t' || _text[p] == '\r'))
                p++;
            if (p < _text.Length && _text[p] == '\n')
                _pos = p + 1;
        }

        private bool TrimLiteralLine(int sourcePos)
        {
            for (int i = sourcePos - 1; i >= 0 && _text[i] != '\n'; i--)
                if (!char.IsWhiteSpace(_text[i]))
                    return false;
            var s = _literal.ToString();
            _literal.Length = s.LastIndexOf('\n') + 1;
            return true;
        }

        private string ReadBalanced(char open, char close)
        {
            int start = ++_pos, depth = 1;
            while (_pos < _text.Length)
            {
                char c = _text[_pos];
                if (c == '"' || c == '\'')
                {
                    _pos++;
                    while (_pos < _text.Length && _text[_pos] != c)
                        _pos += _text[_pos] == '\\' ? 2 : 1;
                }
                else if (c == open) depth++;
                else if (c == close && --depth == 0)
                    return _text.Substring(start, _pos++ - start);
                _pos++;
            }
            throw new TemplateCompilationException(new[] { new CompilerError("template", Line, 0, "RZ0001", "Missing " + close) });
        }

        private void ParseMarkup(bool inBlock)
        {
            int depth = 0;
            while (_pos < _text.Length)
            {
                char c = _text[_pos];
                if (inBlock && c == '}')
                {
                    if (depth-- == 0)
                        return;
                }
                else if (inBlock && c == '{')
                    depth++;
                else if (c == '@' && _pos + 1 < _text.Length && !(_pos > 0 && char.IsLetterOrDigit(_text[_pos - 1])))
                {
                    ParseTransition();
                    continue;
                }
                _literal.Append(c);
                _pos++;
            }
            if (inBlock)
                throw new TemplateCompilationException(new[] { new CompilerError("template", Line, 0, "RZ0001", "Missing }") });
            FlushLiteral();
        }

        private void ParseTransition()
        {
            char n = _text[++_pos];
            if (n == '@')
            {
                _literal.Append('@');
                _pos++;
            }
            else if (n == '*')
            {
                int end = _text.IndexOf("*@", _pos, StringComparison.Ordinal);
                _pos = end < 0 ? _text.Length : end + 2;
            }
            else if (n == '{')
            {
                bool ownLine = TrimLiteralLine(_pos - 1);
                Emit(ReadBalanced('{', '}'));
                if (ownLine)
                    SkipLineEnd();
            }
            else if (n == '(')
                Emit("Write(" + ReadBalanced('(', ')') + ");");
            else if (char.IsLetter(n) || n == '_')
            {
                int start = _pos;
                while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_'))
                    _pos++;
                var ident = _text.Substring(start, _pos - start);
                if (BlockKeywords.Contains(ident))
                    ParseBlock(ident);
                else
                    Emit("Write(" + ident + ReadExpressionTail() + ");");
            }
            else
                _literal.Append('@');
        }

        private string ReadExpressionTail()
        {
            var sb = new StringBuilder();
            while (_pos < _text.Length)
            {
                char c = _text[_pos];
                if (c == '.' && _pos + 1 < _text.Length && (char.IsLetter(_text[_pos + 1]) || _text[_pos + 1] == '_'))
                {
                    int start = _pos++;
                    while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_'))
                        _pos++;
                    sb.Append(_text, start, _pos - start);
                }
                else if (c == '(')
                    sb.Append('(').Append(ReadBalanced('(', ')')).Append(')');
                else if (c == '[')
                    sb.Append('[').Append(ReadBalanced('[', ']')).Append(']');
                else
                    break;
            }
            return sb.ToString();
        }

        private void ParseBlock(string header)
        {
            int brace = _text.IndexOf('{', _pos);
            if (brace < 0)
                throw new TemplateCompilationException(new[] { new CompilerError("template", Line, 0, "RZ0002", "Missing { after @" + header) });
            var head = header + _text.Substring(_pos, brace - _pos);
            bool ownLine = TrimLiteralLine(_pos - header.Length - 1);
            while (true)
            {
                _pos = brace + 1;
                SkipLineEnd();
                Emit(head + " {");
                ParseMarkup(true);
                TrimLiteralLine(_pos);
                _pos++;
                Emit("}");
                int p = _pos;
                while (p < _text.Length && char.IsWhiteSpace(_text[p]))
                    p++;
                if (header != "if" || string.CompareOrdinal(_text, p, "else", 0, 4) != 0 || (brace = _text.IndexOf('{', p)) < 0)
                    break;
                head = _text.Substring(p, brace - p);
            }
            if (ownLine)
                SkipLineEnd();
        }
    }
}
