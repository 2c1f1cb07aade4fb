// Stand-in for the maker's DbShell driver library (not available): rows, readers and in-memory tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DbShell.Driver.Common.CommonTypeSystem;
using DbShell.Driver.Common.Structure;
using DbShell.Driver.Common.Utility;

namespace DbShell.Driver.Common.CommonDataLayer
{
    public interface ICdlRecord
    {
        int FieldCount { get; }
        object this[int index] { get; }
    }

    public interface ICdlReader : ICdlRecord, IDisposable
    {
        TableInfo Structure { get; }
        bool Read();
    }

    public interface ICdlWriter : IDisposable
    {
        void Write(ICdlRecord row);
    }

    public class CdlRecord : ICdlRecord
    {
        public CdlRecord(object[] values)
        {
            Values = values;
        }

        public object[] Values { get; }
        public int FieldCount => Values.Length;
        public object this[int index] => Values[index];

        public static CdlRecord CopyOf(ICdlRecord row) => new CdlRecord(Enumerable.Range(0, row.FieldCount).Select(i => row[i]).ToArray());
    }

    public static class CdlExtensions
    {
        public static string SafeString(this ICdlRecord record, int index) => record[index].SafeToString();
    }

    public class InMemoryTable
    {
        public InMemoryTable(TableInfo structure, ICdlReader reader)
        {
            Structure = structure;
            while (reader.Read())
                Rows.Add(CdlRecord.CopyOf(reader));
        }

        public TableInfo Structure { get; }
        public List<CdlRecord> Rows { get; } = new List<CdlRecord>();
    }

    public class DataReaderAdapter
    {
        public ICdlReader AdaptReader(IDataReader reader) => new DataReaderCdlReader(reader);

        private class DataReaderCdlReader : ICdlReader
        {
            private readonly IDataReader _reader;

            public DataReaderCdlReader(IDataReader reader)
            {
                _reader = reader;
                if (reader.FieldCount == 0)
                    return;
                Structure = new TableInfo();
                for (int i = 0; i < reader.FieldCount; i++)
                    Structure.Columns.Add(new ColumnInfo { Name = reader.GetName(i), DataType = reader.GetDataTypeName(i), CommonType = DbTypeBase.FromClrType(reader.GetFieldType(i)) });
            }

            public TableInfo Structure { get; }
            public int FieldCount => _reader.FieldCount;
            public object this[int index] => _reader.IsDBNull(index) ? null : _reader.GetValue(index);
            public bool Read() => _reader.Read();
            public void Dispose() => _reader.Dispose();
        }
    }
}
