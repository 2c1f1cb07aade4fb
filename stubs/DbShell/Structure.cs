// Stand-in for the maker's DbShell driver library (not available): the database structure model.
using System;
using System.Collections.Generic;
using System.Linq;
using DbShell.Driver.Common.AbstractDb;
using DbShell.Driver.Common.CommonTypeSystem;

namespace DbShell.Driver.Common.Structure
{
    public class NameWithSchema : IComparable<NameWithSchema>
    {
        public NameWithSchema(string schema, string name)
        {
            Schema = schema;
            Name = name;
        }

        public string Schema { get; }
        public string Name { get; }

        public static NameWithSchema Parse(string text)
        {
            if (text == null)
                return null;
            int dot = text.IndexOf('.');
            return dot < 0 ? new NameWithSchema(null, text) : new NameWithSchema(text.Substring(0, dot), text.Substring(dot + 1));
        }

        public override string ToString() => Schema != null ? Schema + "." + Name : Name;

        public override bool Equals(object obj) => obj is NameWithSchema n && n.Schema == Schema && n.Name == Name;

        public override int GetHashCode() => (Schema ?? "").GetHashCode() ^ (Name ?? "").GetHashCode();

        public int CompareTo(NameWithSchema other) => string.Compare(ToString(), other?.ToString(), StringComparison.OrdinalIgnoreCase);

        public static bool operator ==(NameWithSchema a, NameWithSchema b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);

        public static bool operator !=(NameWithSchema a, NameWithSchema b) => !(a == b);
    }

    public enum ForeignKeyAction
    {
        NoAction,
        Cascade,
        SetNull,
        SetDefault,
    }

    public class ColumnInfo
    {
        public string Name { get; set; }
        public string DataType { get; set; }
        public DbTypeBase CommonType { get; set; }
        public bool NotNull { get; set; }
        public bool PrimaryKey { get; set; }
    }

    public class ForeignKeyInfo
    {
        public string Name { get; set; }
        public TableInfo OwnerTable { get; set; }
        public NameWithSchema RefTableName { get; set; }
        public TableInfo RefTable => OwnerTable?.OwnerDatabase?.FindTable(RefTableName);
        public List<string> Columns { get; } = new List<string>();
        public List<string> RefColumns { get; } = new List<string>();
        public ForeignKeyAction OnDeleteAction { get; set; }
        public ForeignKeyAction OnUpdateAction { get; set; }
    }

    public class IndexInfo
    {
        public string Name { get; set; }
        public TableInfo OwnerTable { get; set; }
        public List<string> Columns { get; } = new List<string>();
        public bool IsUnique { get; set; }
        public bool IsPrimaryKey { get; set; }
    }

    public class SqlObjectInfo
    {
        public NameWithSchema FullName { get; set; }
        public string CreateSql { get; set; }
        public bool IsProcedure { get; set; }
    }

    public class TableInfo
    {
        public NameWithSchema FullName { get; set; }
        public DatabaseInfo OwnerDatabase { get; set; }
        public List<ColumnInfo> Columns { get; } = new List<ColumnInfo>();
        public int ColumnCount => Columns.Count;
        public List<ForeignKeyInfo> ForeignKeys { get; } = new List<ForeignKeyInfo>();
        public List<IndexInfo> Indexes { get; } = new List<IndexInfo>();

        public IEnumerable<ForeignKeyInfo> GetReferences() =>
            OwnerDatabase == null ? Enumerable.Empty<ForeignKeyInfo>() : OwnerDatabase.Tables.SelectMany(t => t.ForeignKeys).Where(fk => fk.RefTableName == FullName);

        public ForeignKeyInfo AddForeignKey(string name, NameWithSchema refTable)
        {
            var fk = new ForeignKeyInfo { Name = name, OwnerTable = this, RefTableName = refTable };
            ForeignKeys.Add(fk);
            return fk;
        }
    }

    public class DatabaseInfo
    {
        public List<TableInfo> Tables { get; } = new List<TableInfo>();
        public List<SqlObjectInfo> Views { get; } = new List<SqlObjectInfo>();
        public List<SqlObjectInfo> Functions { get; } = new List<SqlObjectInfo>();
        public DatabaseAnalysePhase LoadedPhases { get; set; }

        public TableInfo FindTable(NameWithSchema name) =>
            Tables.FirstOrDefault(t => t.FullName == name)
            ?? (name?.Schema == null ? Tables.FirstOrDefault(t => t.FullName?.Name == name?.Name) : null);

        public TableInfo GetTable(NameWithSchema name) => FindTable(name);

        public TableInfo AddTable(NameWithSchema name)
        {
            var table = new TableInfo { FullName = name, OwnerDatabase = this };
            Tables.Add(table);
            return table;
        }
    }
}
