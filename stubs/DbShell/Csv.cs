// Stand-in for the maker's DbShell script library (not available): CSV files as table sources and targets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DbShell.Common;
using DbShell.Driver.Common.CommonDataLayer;
using DbShell.Driver.Common.CommonTypeSystem;
using DbShell.Driver.Common.Structure;

namespace DbShell.Core
{
    public enum CsvQuotingMode
    {
        FullAlways,
        OnlyIfNeeded,
        Never,
    }

    public class CsvFile : ITabularDataSource, ITabularDataTarget
    {
        public string Name { get; set; }
        public char Comment { get; set; }
        public char Delimiter { get; set; } = ',';
        public Encoding Encoding { get; set; } = new UTF8Encoding(false);
        public char Escape { get; set; } = '"';
        public bool HasHeaders { get; set; } = true;
        public char Quote { get; set; } = '"';
        public CsvQuotingMode QuotingMode { get; set; } = CsvQuotingMode.OnlyIfNeeded;
        public bool TrimSpaces { get; set; }

        public ICdlReader CreateBufferCsvReader(TextReader reader) => new CsvReader(this, reader);

        public ICdlReader CreateReader(IShellContext context) =>
            new CsvReader(this, new StreamReader(context.ResolveFile(context.Replace(Name), ResolveFileMode.Existing), Encoding ?? Encoding.UTF8));

        public ICdlWriter CreateWriter(TableInfo rowFormat, IShellContext context)
        {
            var file = context.ResolveFile(context.Replace(Name), ResolveFileMode.All);
            return new CsvWriter(this, new StreamWriter(file, false, Encoding ?? Encoding.UTF8), rowFormat);
        }

        public override string ToString() => Name;

        private class CsvReader : ICdlReader
        {
            private readonly CsvFile _file;
            private readonly TextReader _reader;
            private List<string> _pending;
            private object[] _values;

            public CsvReader(CsvFile file, TextReader reader)
            {
                _file = file;
                _reader = reader;
                var first = ReadRecord();
                Structure = new TableInfo();
                if (first == null)
                    return;
                for (int i = 0; i < first.Count; i++)
                    Structure.Columns.Add(new ColumnInfo { Name = file.HasHeaders ? first[i] : "Column" + (i + 1), CommonType = new DbTypeString() });
                if (!file.HasHeaders)
                    _pending = first;
            }

            public TableInfo Structure { get; }
            public int FieldCount => Structure.ColumnCount;
            public object this[int index] => index < _values.Length ? _values[index] : null;

            public bool Read()
            {
                var rec = _pending ?? ReadRecord();
                _pending = null;
                if (rec == null)
                    return false;
                _values = rec.Cast<object>().ToArray();
                return true;
            }

            private List<string> ReadRecord()
            {
                while (true)
                {
                    int c = _reader.Peek();
                    if (c < 0)
                        return null;
                    if (c == '\r' || c == '\n')
                    {
                        _reader.Read();
                        continue;
                    }
                    if (_file.Comment != '\0' && c == _file.Comment)
                    {
                        _reader.ReadLine();
                        continue;
                    }
                    break;
                }
                var fields = new List<string>();
                var sb = new StringBuilder();
                bool quoted = false, wasQuoted = false;
                while (true)
                {
                    int c = _reader.Read();
                    if (c < 0 || (!quoted && (c == '\n' || c == '\r' || c == _file.Delimiter)))
                    {
                        var value = sb.ToString();
                        fields.Add(_file.TrimSpaces && !wasQuoted ? value.Trim() : value);
                        sb.Clear();
                        wasQuoted = false;
                        if (c == _file.Delimiter)
                            continue;
                        if (c == '\r' && _reader.Peek() == '\n')
                            _reader.Read();
                        return fields;
                    }
                    if (quoted)
                    {
                        if (c == _file.Escape && _file.Escape != _file.Quote && _reader.Peek() >= 0)
                            sb.Append((char)_reader.Read());
                        else if (c == _file.Quote && _reader.Peek() == _file.Quote)
                            sb.Append((char)_reader.Read());
                        else if (c == _file.Quote)
                            quoted = false;
                        else
                            sb.Append((char)c);
                    }
                    else if (c == _file.Quote && _file.Quote != '\0' && sb.ToString().Trim().Length == 0)
                    {
                        sb.Clear();
                        quoted = wasQuoted = true;
                    }
                    else
                        sb.Append((char)c);
                }
            }

            public void Dispose() => _reader.Dispose();
        }

        private class CsvWriter : ICdlWriter
        {
            private readonly CsvFile _file;
            private readonly TextWriter _writer;

            public CsvWriter(CsvFile file, TextWriter writer, TableInfo format)
            {
                _file = file;
                _writer = writer;
                if (file.HasHeaders)
                    WriteLine(format.Columns.Select(c => c.Name).ToList());
            }

            public void Write(ICdlRecord row) => WriteLine(Enumerable.Range(0, row.FieldCount).Select(i => FormatValue(row[i])).ToList());

            private static string FormatValue(object value)
            {
                if (value == null || value == DBNull.Value)
                    return "";
                if (value is DateTime dt)
                    return dt.ToString(dt.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            private void WriteLine(List<string> values)
            {
                for (int i = 0; i < values.Count; i++)
                {
                    if (i > 0)
                        _writer.Write(_file.Delimiter);
                    var v = values[i] ?? "";
                    bool quote = _file.QuotingMode == CsvQuotingMode.FullAlways
                                 || (_file.QuotingMode == CsvQuotingMode.OnlyIfNeeded && (v.IndexOfAny(new[] { _file.Delimiter, _file.Quote, '\r', '\n' }) >= 0 || v.Trim() != v));
                    if (quote && _file.Quote != '\0')
                    {
                        string q = _file.Quote.ToString(), e = _file.Escape.ToString();
                        v = _file.Escape == '\0' || _file.Escape == _file.Quote ? v.Replace(q, q + q) : v.Replace(e, e + e).Replace(q, e + q);
                        _writer.Write(q + v + q);
                    }
                    else
                        _writer.Write(v);
                }
                _writer.WriteLine();
            }

            public void Dispose() => _writer.Dispose();
        }
    }
}
