// Stand-in for the maker's DbShell script library (not available): dBASE (.dbf) files as table sources and targets.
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

namespace DbShell.Dbf
{
    public class DbfFile : ITabularDataSource, ITabularDataTarget
    {
        public string Name { get; set; }

        public ICdlReader CreateReader(IShellContext context) => new DbfReader(File.OpenRead(context.ResolveFile(context.Replace(Name), ResolveFileMode.Existing)));

        public ICdlWriter CreateWriter(TableInfo rowFormat, IShellContext context) => new DbfWriter(context.ResolveFile(context.Replace(Name), ResolveFileMode.All), rowFormat);

        public override string ToString() => Name;

        private static Encoding EncodingFromDriver(byte id)
        {
            switch (id)
            {
                case 0x01: return Encoding.GetEncoding(437);
                case 0x02: return Encoding.GetEncoding(850);
                case 0x64: return Encoding.GetEncoding(852);
                case 0x65: return Encoding.GetEncoding(866);
                case 0xC8: return Encoding.GetEncoding(1250);
                case 0xC9: return Encoding.GetEncoding(1251);
                default: return Encoding.GetEncoding(1252);
            }
        }

        private class Field
        {
            public string Name;
            public char Type;
            public int Length;
            public int Decimals;
        }

        private class DbfReader : ICdlReader
        {
            private readonly BinaryReader _reader;
            private readonly List<Field> _fields = new List<Field>();
            private readonly Encoding _encoding;
            private readonly int _recordCount, _recordLength;
            private int _current;
            private object[] _values;

            public DbfReader(Stream stream)
            {
                _reader = new BinaryReader(stream);
                var header = _reader.ReadBytes(32);
                _recordCount = BitConverter.ToInt32(header, 4);
                int headerLength = BitConverter.ToUInt16(header, 8);
                _recordLength = BitConverter.ToUInt16(header, 10);
                _encoding = EncodingFromDriver(header[29]);
                Structure = new TableInfo();
                while (stream.Position < headerLength - 1)
                {
                    var fd = _reader.ReadBytes(32);
                    if (fd[0] == 0x0D)
                        break;
                    var f = new Field { Name = Encoding.ASCII.GetString(fd, 0, 11).TrimEnd('\0', ' '), Type = (char)fd[11], Length = fd[16], Decimals = fd[17] };
                    _fields.Add(f);
                    Structure.Columns.Add(new ColumnInfo { Name = f.Name, DataType = f.Type.ToString(), CommonType = CommonTypeOf(f) });
                }
                stream.Position = headerLength;
            }

            private static DbTypeBase CommonTypeOf(Field f)
            {
                switch (f.Type)
                {
                    case 'N': return f.Decimals == 0 ? (DbTypeBase)new DbTypeInt() : new DbTypeNumeric();
                    case 'F': case 'B': case 'Y': return new DbTypeNumeric();
                    case 'I': return new DbTypeInt();
                    case 'D': case 'T': return new DbTypeDatetime();
                    case 'L': return new DbTypeLogical();
                    default: return new DbTypeString();
                }
            }

            public TableInfo Structure { get; }
            public int FieldCount => _fields.Count;
            public object this[int index] => _values[index];

            public bool Read()
            {
                while (_current < _recordCount)
                {
                    _current++;
                    var rec = _reader.ReadBytes(_recordLength);
                    if (rec.Length < _recordLength)
                        return false;
                    if (rec[0] == '*')
                        continue;
                    _values = new object[_fields.Count];
                    int pos = 1;
                    for (int i = 0; i < _fields.Count; i++)
                    {
                        _values[i] = ParseValue(_fields[i], rec, pos);
                        pos += _fields[i].Length;
                    }
                    return true;
                }
                return false;
            }

            private object ParseValue(Field f, byte[] rec, int pos)
            {
                if (f.Type == 'I')
                    return BitConverter.ToInt32(rec, pos);
                if (f.Type == 'B' && f.Length == 8)
                    return BitConverter.ToDouble(rec, pos);
                var text = _encoding.GetString(rec, pos, f.Length).TrimEnd(' ', '\0');
                switch (f.Type)
                {
                    case 'N':
                    case 'F':
                        text = text.Trim();
                        if (text.Length == 0 || !decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var num))
                            return null;
                        return f.Decimals == 0 && num >= int.MinValue && num <= int.MaxValue ? (object)(int)num : num;
                    case 'D':
                        return DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt) ? (object)dt : null;
                    case 'L':
                        return text.Length == 0 || text == "?" ? null : (object)("TtYy".IndexOf(text[0]) >= 0);
                    default:
                        return text;
                }
            }

            public void Dispose() => _reader.Dispose();
        }

        private class DbfWriter : ICdlWriter
        {
            private readonly string _file;
            private readonly TableInfo _format;
            private readonly List<object[]> _rows = new List<object[]>();
            private readonly Encoding _encoding = Encoding.GetEncoding(1252);

            public DbfWriter(string file, TableInfo format)
            {
                _file = file;
                _format = format;
            }

            public void Write(ICdlRecord row) => _rows.Add(Enumerable.Range(0, _format.ColumnCount).Select(i => i < row.FieldCount ? row[i] : null).ToArray());

            private string Format(Field f, object value)
            {
                if (value == null || value == DBNull.Value)
                    return "";
                switch (f.Type)
                {
                    case 'D': return Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                    case 'L': return Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? "T" : "F";
                    case 'N': return Convert.ToDecimal(value, CultureInfo.InvariantCulture).ToString(f.Decimals == 0 ? "0" : "0." + new string('0', f.Decimals), CultureInfo.InvariantCulture);
                    default: return Convert.ToString(value, CultureInfo.InvariantCulture);
                }
            }

            private Field MakeField(int index, HashSet<string> names)
            {
                var col = _format.Columns[index];
                var name = new string((col.Name ?? "").Where(c => c < 128).ToArray());
                name = name.Length == 0 ? "F" + (index + 1) : name.Length > 10 ? name.Substring(0, 10) : name;
                for (int n = 1; !names.Add(name.ToUpperInvariant()); n++)
                    name = name.Substring(0, Math.Min(name.Length, 10 - n.ToString().Length)) + n;
                var f = new Field { Name = name };
                switch (col.CommonType)
                {
                    case DbTypeDatetime _: f.Type = 'D'; f.Length = 8; break;
                    case DbTypeLogical _: f.Type = 'L'; f.Length = 1; break;
                    case DbTypeInt _: f.Type = 'N'; f.Length = 1; break;
                    case DbTypeNumeric _: f.Type = 'N'; f.Decimals = 6; f.Length = 1; break;
                    default: f.Type = 'C'; f.Length = 1; break;
                }
                if (f.Type == 'C' || f.Type == 'N')
                    f.Length = Math.Min(254, Math.Max(f.Length, _rows.Select(r => Format(f, r[index]).Length).DefaultIfEmpty(1).Max()));
                return f;
            }

            public void Dispose()
            {
                var names = new HashSet<string>();
                var fields = Enumerable.Range(0, _format.ColumnCount).Select(i => MakeField(i, names)).ToList();
                using (var w = new BinaryWriter(File.Create(_file)))
                {
                    var now = DateTime.Now;
                    w.Write((byte)0x03);
                    w.Write((byte)(now.Year - 1900));
                    w.Write((byte)now.Month);
                    w.Write((byte)now.Day);
                    w.Write(_rows.Count);
                    w.Write((ushort)(32 + 32 * fields.Count + 1));
                    w.Write((ushort)(1 + fields.Sum(f => f.Length)));
                    var reserved = new byte[20];
                    reserved[17] = 0x03;
                    w.Write(reserved);
                    foreach (var f in fields)
                    {
                        var fd = new byte[32];
                        Encoding.ASCII.GetBytes(f.Name, 0, f.Name.Length, fd, 0);
                        fd[11] = (byte)f.Type;
                        fd[16] = (byte)f.Length;
                        fd[17] = (byte)f.Decimals;
                        w.Write(fd);
                    }
                    w.Write((byte)0x0D);
                    foreach (var row in _rows)
                    {
                        w.Write((byte)' ');
                        for (int i = 0; i < fields.Count; i++)
                        {
                            var f = fields[i];
                            var text = Format(f, row[i]);
                            text = f.Type == 'N' ? text.PadLeft(f.Length) : text.PadRight(f.Length);
                            var bytes = _encoding.GetBytes(text);
                            var cell = Enumerable.Repeat((byte)' ', f.Length).ToArray();
                            Array.Copy(bytes, cell, Math.Min(bytes.Length, f.Length));
                            w.Write(cell);
                        }
                    }
                    w.Write((byte)0x1A);
                }
            }
        }
    }
}
