// Stand-in for the maker's DbShell script library (not available): evaluation of the simple expressions scripts use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace DbShell.Core.Runtime
{
    internal class ExpressionEvaluator
    {
        private readonly ShellContext _context;
        private readonly string _text;
        private int _pos;
        private bool _skip;

        public ExpressionEvaluator(ShellContext context, string text)
        {
            _context = context;
            _text = text ?? "";
        }

        public object Evaluate()
        {
            if (string.IsNullOrWhiteSpace(_text))
                return null;
            var value = ParseOr();
            SkipSpaces();
            if (_pos < _text.Length)
                throw Error("unexpected text");
            return value;
        }

        private Exception Error(string msg) => new Exception($"DBSH-00003 Error evaluating '{_text}' at {_pos}: {msg}");

        private void SkipSpaces()
        {
            while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
                _pos++;
        }

        private bool Accept(params string[] ops)
        {
            SkipSpaces();
            foreach (var op in ops)
            {
                if (string.CompareOrdinal(_text, _pos, op, 0, op.Length) != 0)
                    continue;
                if (char.IsLetter(op[0]) && _pos + op.Length < _text.Length && char.IsLetterOrDigit(_text[_pos + op.Length]))
                    continue;
                _pos += op.Length;
                return true;
            }
            return false;
        }

        private void Expect(string op)
        {
            if (!Accept(op))
                throw Error("expected " + op);
        }

        private object ParseOr()
        {
            var left = ParseAnd();
            while (Accept("||", "or"))
            {
                bool done = _skip || ToBool(left);
                var right = Parse(done, ParseAnd);
                left = done || ToBool(right);
            }
            return left;
        }

        private object ParseAnd()
        {
            var left = ParseCompare();
            while (Accept("&&", "and"))
            {
                bool done = _skip || !ToBool(left);
                var right = Parse(done, ParseCompare);
                left = !done && ToBool(right);
            }
            return left;
        }

        // The side that cannot change the result is parsed with _skip set: it reads no variable, member or method.
        private object Parse(bool skip, Func<object> parse)
        {
            var old = _skip;
            _skip = skip;
            var value = parse();
            _skip = old;
            return value;
        }

        private object ParseCompare()
        {
            var left = ParseAdd();
            while (true)
            {
                if (Accept("==")) left = AreEqual(left, ParseAdd());
                else if (Accept("!=")) left = !AreEqual(left, ParseAdd());
                else if (Accept("<=")) left = Compare(left, ParseAdd()) <= 0;
                else if (Accept(">=")) left = Compare(left, ParseAdd()) >= 0;
                else if (Accept("<")) left = Compare(left, ParseAdd()) < 0;
                else if (Accept(">")) left = Compare(left, ParseAdd()) > 0;
                else return left;
            }
        }

        private object ParseAdd()
        {
            var left = ParseMul();
            while (true)
            {
                if (Accept("+"))
                {
                    var right = ParseMul();
                    left = left is string || right is string ? (object)(Convert.ToString(left, CultureInfo.InvariantCulture) + Convert.ToString(right, CultureInfo.InvariantCulture)) : ToNumber(left) + ToNumber(right);
                }
                else if (Accept("-")) left = ToNumber(left) - ToNumber(ParseMul());
                else return left;
            }
        }

        private object ParseMul()
        {
            var left = ParseUnary();
            while (true)
            {
                if (Accept("*")) left = ToNumber(left) * ToNumber(ParseUnary());
                else if (Accept("/")) left = ToNumber(left) / ToNumber(ParseUnary());
                else return left;
            }
        }

        private object ParseUnary()
        {
            if (Accept("!", "not"))
                return !ToBool(ParseUnary());
            if (Accept("-"))
                return -ToNumber(ParseUnary());
            return ParsePostfix(ParsePrimary());
        }

        private object ParsePrimary()
        {
            SkipSpaces();
            if (_pos >= _text.Length)
                throw Error("unexpected end");
            char c = _text[_pos];
            if (c == '(')
            {
                _pos++;
                var value = ParseOr();
                Expect(")");
                return value;
            }
            if (c == '"' || c == '\'')
            {
                int end = _text.IndexOf(c, _pos + 1);
                if (end < 0)
                    throw Error("unterminated string");
                var s = _text.Substring(_pos + 1, end - _pos - 1);
                _pos = end + 1;
                return s;
            }
            if (char.IsDigit(c))
            {
                int start = _pos;
                while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.'))
                    _pos++;
                var num = _text.Substring(start, _pos - start);
                return num.Contains('.') ? (object)double.Parse(num, CultureInfo.InvariantCulture) : int.Parse(num, CultureInfo.InvariantCulture);
            }
            var name = ParseIdent();
            switch (name)
            {
                case "true": return true;
                case "false": return false;
                case "null": return null;
            }
            return _skip ? null : _context.GetVariable(name);
        }

        private string ParseIdent()
        {
            SkipSpaces();
            int start = _pos;
            while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_'))
                _pos++;
            if (start == _pos)
                throw Error("identifier expected");
            return _text.Substring(start, _pos - start);
        }

        private List<object> ParseArgs(string close)
        {
            var args = new List<object>();
            if (Accept(close))
                return args;
            do args.Add(ParseOr());
            while (Accept(","));
            Expect(close);
            return args;
        }

        private object ParsePostfix(object value)
        {
            while (true)
            {
                if (Accept("."))
                {
                    var name = ParseIdent();
                    if (Accept("("))
                        value = Call(value, name, ParseArgs(")"));
                    else
                        value = GetMember(value, name);
                }
                else if (Accept("("))
                {
                    var args = ParseArgs(")");
                    value = _skip ? null : ((Delegate)value).DynamicInvoke(args.ToArray());
                }
                else if (Accept("["))
                {
                    value = Call(value, "get_Item", ParseArgs("]"));
                }
                else return value;
            }
        }

        private object GetMember(object obj, string name)
        {
            if (_skip)
                return null;
            if (obj == null)
                throw Error("null reference reading " + name);
            var type = obj.GetType();
            var prop = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (prop != null)
                return prop.GetValue(obj, null);
            var field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
            if (field != null)
                return field.GetValue(obj);
            throw Error("member not found: " + name);
        }

        private object Call(object obj, string name, List<object> args)
        {
            if (_skip)
                return null;
            if (obj == null)
                throw Error("null reference calling " + name);
            var method = obj.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                            .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Count);
            if (method == null)
                throw Error("method not found: " + name);
            var pars = method.GetParameters();
            var converted = args.Select((a, i) => a == null || pars[i].ParameterType.IsInstanceOfType(a) ? a : Convert.ChangeType(a, pars[i].ParameterType, CultureInfo.InvariantCulture)).ToArray();
            return method.Invoke(obj, converted);
        }

        private static bool ToBool(object value) => value is bool b ? b : value != null && Convert.ToBoolean(value, CultureInfo.InvariantCulture);

        private static double ToNumber(object value) => Convert.ToDouble(value, CultureInfo.InvariantCulture);

        private static bool IsNumber(object value) => value is int || value is long || value is double || value is decimal || value is float || value is short || value is byte;

        private static bool AreEqual(object a, object b)
        {
            if (IsNumber(a) && IsNumber(b))
                return ToNumber(a) == ToNumber(b);
            return Equals(a, b) || (a != null && b is string && a.ToString() == (string)b);
        }

        private static int Compare(object a, object b)
        {
            if (IsNumber(a) && IsNumber(b))
                return ToNumber(a).CompareTo(ToNumber(b));
            return Comparer<object>.Default.Compare(a, b);
        }
    }
}
