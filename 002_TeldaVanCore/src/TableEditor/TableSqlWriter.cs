/*
 * Builds the text of each statement through SqlDumper.Format with the connection's factory, so
 * names are written in that dialect's form. Only the SQLite check picks between different
 * statements. IsIndex decides whether a key is written as a table constraint or as a separate
 * CREATE INDEX. Definition gives the name-free text that the table editor compares to find changed
 * keys.
 */
using System.Collections.Generic;
using System.Linq;
using DbShell.Driver.Common.AbstractDb;
using DbShell.Driver.Common.Sql;
using DbShell.Driver.Common.Structure;
using DbShell.Driver.Sqlite;

namespace TeldaVan.Core.TableEditor
{
    // The statements that create and change tables, for the table editor and model sync, in the
    // connection's dialect. SQLite adds no constraint with ALTER TABLE: keys and foreign keys go into
    // CREATE TABLE, the foreign key of a new column into its ADD, and a unique key of an existing
    // table becomes a unique index.
    public class TableSqlWriter
    {
        readonly IDatabaseFactory _factory;

        public TableSqlWriter(IDatabaseFactory factory)
        {
            _factory = factory;
        }

        bool IsSqlite => _factory is SqliteDatabaseFactory;

        public string Format(string format, params object[] args) => SqlDumper.Format(_factory, format, args);

        string Names(IEnumerable<string> names) => string.Join(", ", names.Select(n => Format("%i", n)));

        /// <summary>
        /// Any value other than NoAction, SetNull and SetDefault is written as CASCADE.
        /// </summary>
        static string ActionSql(ForeignKeyAction action) => action == ForeignKeyAction.NoAction ? "NO ACTION" : action == ForeignKeyAction.SetNull ? "SET NULL" : action == ForeignKeyAction.SetDefault ? "SET DEFAULT" : "CASCADE";

        public static string KeyType(IndexInfo key) => key.IsPrimaryKey ? "PRIMARY KEY" : key.IsUnique ? "UNIQUE" : "INDEX";

        /// <summary>
        /// A primary key is never an index, and a non-unique key always is. A unique key becomes an
        /// index only on SQLite for an existing table. For example, on SQLite a unique key in
        /// CREATE TABLE is a constraint, but one added later becomes CREATE UNIQUE INDEX.
        /// </summary>
        bool IsIndex(IndexInfo key, bool newTable = false) => !key.IsPrimaryKey && (!key.IsUnique || IsSqlite && !newTable);

        string Column(ColumnInfo c) => Format("%i %s", c.Name, c.DataType) + (c.NotNull ? Format(" ^not ^null") : "");

        string References(ForeignKeyInfo fk) =>
            Format(" ^references %f (%s) ^on ^delete %s ^on ^update %s", fk.RefTableName, Names(fk.RefColumns), ActionSql(fk.OnDeleteAction), ActionSql(fk.OnUpdateAction));

        // What a key or foreign key does, without its name (SQLite reports numbered names).
        public string Definition(IndexInfo key) => KeyType(key) + " (" + Names(key.Columns) + ")";

        public string Definition(ForeignKeyInfo fk) => "(" + Names(fk.Columns) + ")" + References(fk);

        public List<string> CreateTable(TableInfo table, params string[] checks)
        {
            // Keys that are not indexes are written inside the table as named constraints. Indexes
            // follow the CREATE TABLE as separate AddKey statements.
            var parts = table.Columns.Select(Column)
                .Concat(table.Indexes.Where(k => !IsIndex(k, true)).Select(k => Format("^constraint %i %s", k.Name, Definition(k))))
                .Concat(table.ForeignKeys.Select(fk => Format("^constraint %i ^foreign ^key ", fk.Name) + Definition(fk)))
                .Concat(checks);
            return new[] { Format("^create ^table %f (\n  %s\n)", table.FullName, string.Join(",\n  ", parts)) }
                .Concat(table.Indexes.Where(k => IsIndex(k, true)).Select(k => AddKey(table.FullName, k))).ToList();
        }

        public string AddColumn(NameWithSchema table, ColumnInfo c, ForeignKeyInfo fk) =>
            Format("^alter ^table %f ^add %s", table, Column(c)) + (fk == null ? "" : Format(" ^constraint %i", fk.Name) + References(fk));

        public string AlterColumn(NameWithSchema table, ColumnInfo c) => Format("^alter ^table %f ^alter ^column %s", table, Column(c));

        /// <summary>
        /// Outside SQLite, the column is renamed with sp_rename, which receives the qualified
        /// "table.column" name and the new name as values.
        /// </summary>
        public string RenameColumn(NameWithSchema table, string name, string newName) => IsSqlite
            ? Format("^alter ^table %f ^rename ^column %i ^to %i", table, name, newName)
            : Format("^exec sp_rename %v, %v, 'COLUMN'", Format("%f.%i", table, name), newName);

        public string DropColumn(NameWithSchema table, string name) => Format("^alter ^table %f ^drop ^column %i", table, name);

        public string AddForeignKey(NameWithSchema table, ForeignKeyInfo fk) => Format("^alter ^table %f ^add ^constraint %i ^foreign ^key ", table, fk.Name) + Definition(fk);

        public string AddKey(NameWithSchema table, IndexInfo key) => IsIndex(key)
            ? Format("^create %s^index %i ^on %f (%s)", key.IsUnique ? "UNIQUE " : "", key.Name, table, Names(key.Columns))
            : Format("^alter ^table %f ^add ^constraint %i %s", table, key.Name, Definition(key));

        /// <summary>
        /// Drops a key the same way AddKey would have created it: as a constraint, or as an index,
        /// which SQLite names without a table.
        /// </summary>
        public string DropKey(NameWithSchema table, IndexInfo key) =>
            !IsIndex(key) ? DropConstraint(table, key.Name) : IsSqlite ? Format("^drop ^index %i", key.Name) : Format("^drop ^index %i ^on %f", key.Name, table);

        public string DropConstraint(NameWithSchema table, string name) => Format("^alter ^table %f ^drop ^constraint %i", table, name);
    }
}
