// Stand-in for the maker's DbShell driver library (not available): SQL text in the connection's dialect.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DbShell.Driver.Common.AbstractDb;
using DbShell.Driver.Common.CommonTypeSystem;
using DbShell.Driver.Common.Structure;

namespace DbShell.Driver.Common.Sql
{
    public abstract class SqlDumper : ISqlDumper
    {
        private readonly TextWriter _writer;

        protected SqlDumper(TextWriter writer)
        {
            _writer = writer;
        }

        public static string Format(IDatabaseFactory factory, string format, params object[] args)
        {
            var sw = new StringWriter();
            factory.CreateDumper(sw).Put(format, args);
            return sw.ToString();
        }

        public void Put(string format, params object[] args)
        {
            int arg = 0;
            for (int i = 0; i < format.Length; i++)
            {
                char c = format[i];
                if (c == '^')
                {
                    int start = ++i;
                    while (i < format.Length && (char.IsLetter(format[i]) || format[i] == '_'))
                        i++;
                    _writer.Write(format.Substring(start, i - start).ToUpperInvariant());
                    i--;
                }
                else if (c == '%' && i + 1 < format.Length)
                {
                    switch (format[++i])
                    {
                        case 'f': _writer.Write(FormatName(args[arg++])); break;
                        case 'i': _writer.Write(QuoteIdentifier(Convert.ToString(args[arg++], CultureInfo.InvariantCulture))); break;
                        case 'v': _writer.Write(FormatLiteral(args[arg++])); break;
                        case 's': _writer.Write(args[arg++]); break;
                        default: _writer.Write(format[i]); break;
                    }
                }
                else
                    _writer.Write(c);
            }
        }

        private string FormatName(object name)
        {
            if (name is NameWithSchema n)
                return n.Schema != null ? QuoteIdentifier(n.Schema) + "." + QuoteIdentifier(n.Name) : QuoteIdentifier(n.Name);
            return QuoteIdentifier(Convert.ToString(name, CultureInfo.InvariantCulture));
        }

        public abstract string QuoteIdentifier(string name);

        protected virtual string QuoteString(string value) => "'" + value.Replace("'", "''") + "'";

        public string FormatLiteral(object value)
        {
            switch (value)
            {
                case null: return "NULL";
                case DBNull _: return "NULL";
                case string s: return QuoteString(s);
                case bool b: return b ? "1" : "0";
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case DateTime dt: return "'" + dt.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
                case byte[] bytes: return FormatBinary(bytes);
                case IFormattable f when value.GetType().IsPrimitive || value is decimal: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return QuoteString(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        public virtual string FormatType(DbTypeBase type)
        {
            switch (type)
            {
                case DbTypeInt _: return "INT";
                case DbTypeNumeric _: return "DECIMAL(28,8)";
                case DbTypeDatetime _: return "DATETIME";
                case DbTypeLogical _: return "BIT";
                case DbTypeBlob _: return "VARBINARY(MAX)";
                default: return "NVARCHAR(MAX)";
            }
        }

        protected virtual string FormatBinary(byte[] bytes) => "0x" + string.Concat(bytes.Select(b => b.ToString("X2")));
    }
}
