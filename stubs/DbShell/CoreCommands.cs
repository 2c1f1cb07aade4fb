// Stand-in for the maker's DbShell script library (not available): batch, variable and table copy commands, database tables as copy sources and targets.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DbShell.Common;
using DbShell.Core.ConnectionProviders;
using DbShell.Core.Utility;
using DbShell.Driver.Common.CommonDataLayer;
using DbShell.Driver.Common.Sql;
using DbShell.Driver.Common.Structure;

namespace DbShell.Core
{
    public class Batch : RunnableContainer
    {
        [XamlProperty]
        public string Connection { get; set; }

        protected override void DoRun(IShellContext context)
        {
            if (!string.IsNullOrEmpty(Connection))
                context.SetDefaultConnection(ConnectionProvider.FromString(context.Replace(Connection)));
            RunContainer(context);
        }
    }

    public class SetVariable : RunnableBase
    {
        [XamlProperty]
        public string Name { get; set; }

        [XamlProperty]
        public object Value { get; set; }

        protected override void DoRun(IShellContext context) => context.SetVariable(Name, Value);
    }

    public class CopyTable : RunnableBase
    {
        // A source element, or "${expression}" giving one held by a script variable (e.g. ${data}).
        public object Source { get; set; }
        public ITabularDataTarget Target { get; set; }

        protected override void DoRun(IShellContext context)
        {
            int rows = 0;
            var source = Source as ITabularDataSource ?? (ITabularDataSource)context.Evaluate(Regex.Match((string)Source, @"^\$\{(.*)\}$").Groups[1].Value);
            using (var reader = source.CreateReader(context))
            using (var writer = Target.CreateWriter(reader.Structure, context))
            {
                while (reader.Read())
                {
                    if (context.IsCancelled)
                        throw new System.OperationCanceledException("Process canceled");
                    writer.Write(reader);
                    rows++;
                }
            }
            context.Info(string.Format("Copied {0} rows from {1} to {2}", rows, source, Target));
        }
    }

    public class Table : ITabularDataSource, ITabularDataTarget
    {
        public string Connection { get; set; }
        public string Name { get; set; }

        // Without a Connection the table is in the default connection; a structure cached for the connection is searched first.
        public ICdlWriter CreateWriter(TableInfo rowFormat, IShellContext context)
        {
            var connection = context.Replace(Connection);
            var cached = string.IsNullOrEmpty(connection) ? null : context.GetDatabaseInfoCache(connection);
            return new TableWriter(Provider(context), NameWithSchema.Parse(context.Replace(Name)), rowFormat, cached);
        }

        private IConnectionProvider Provider(IShellContext context)
        {
            var connection = context.Replace(Connection);
            return string.IsNullOrEmpty(connection) ? context.DefaultConnection : ConnectionProvider.FromString(connection);
        }

        public ICdlReader CreateReader(IShellContext context)
        {
            var provider = Provider(context);
            var cmd = provider.Connect().CreateCommand();
            cmd.CommandText = SqlDumper.Format(provider.Factory, "^select * ^from %f", NameWithSchema.Parse(context.Replace(Name)));
            return new DataReaderAdapter().AdaptReader(cmd.ExecuteReader(CommandBehavior.CloseConnection));
        }

        public override string ToString() => Name;

        private class TableWriter : ICdlWriter
        {
            private readonly DbConnection _conn;
            private readonly DbTransaction _transaction;
            private readonly DbCommand _insert;

            public TableWriter(IConnectionProvider provider, NameWithSchema name, TableInfo format, DatabaseInfo cached)
            {
                _conn = provider.Connect();
                var cols = format.Columns.Select((c, i) => new { c.Name, c.CommonType, Param = "@p" + i }).ToList();
                var sw = new StringWriter();
                var dmp = provider.Factory.CreateDumper(sw);
                if ((cached?.FindTable(name) ?? provider.Factory.AnalyseDatabase(_conn).FindTable(name)) == null)
                {
                    dmp.Put("^create ^table %f (%s)", name, string.Join(", ", cols.Select(c => dmp.QuoteIdentifier(c.Name) + " " + dmp.FormatType(c.CommonType))));
                    using (var cmd = _conn.CreateCommand())
                    {
                        cmd.CommandText = sw.ToString();
                        cmd.ExecuteNonQuery();
                    }
                    sw.GetStringBuilder().Clear();
                }
                _transaction = _conn.BeginTransaction();
                _insert = _conn.CreateCommand();
                _insert.Transaction = _transaction;
                dmp.Put("^insert ^into %f (%s) ^values (%s)", name, string.Join(", ", cols.Select(c => dmp.QuoteIdentifier(c.Name))), string.Join(", ", cols.Select(c => c.Param)));
                _insert.CommandText = sw.ToString();
                foreach (var col in cols)
                {
                    var p = _insert.CreateParameter();
                    p.ParameterName = col.Param;
                    _insert.Parameters.Add(p);
                }
            }

            public void Write(ICdlRecord row)
            {
                for (int i = 0; i < _insert.Parameters.Count; i++)
                    _insert.Parameters[i].Value = (i < row.FieldCount ? row[i] : null) ?? DBNull.Value;
                _insert.ExecuteNonQuery();
            }

            public void Dispose()
            {
                _transaction.Commit();
                _insert.Dispose();
                _conn.Dispose();
            }
        }
    }
}
