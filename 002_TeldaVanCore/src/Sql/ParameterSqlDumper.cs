using System;
using System.Data;
using System.Text;
using DbShell.Driver.Common.AbstractDb;
using DbShell.Driver.Common.Sql;
using TeldaVan.Core.GridView;

namespace TeldaVan.Core.Sql
{
    // Writes SQL through the factory's dumper, except that each %v value becomes a parameter of
    // the command.
    public class ParameterSqlDumper : ISqlDumper
    {
        readonly IDatabaseFactory _factory;
        readonly IDbCommand _cmd;

        public ParameterSqlDumper(IDatabaseFactory factory, IDbCommand cmd)
        {
            _factory = factory;
            _cmd = cmd;
        }

        public StringBuilder Sql { get; } = new StringBuilder();
        // The form each value is bound in, e.g. the one its column stores.
        public Func<object, object> ValueForm { get; set; } = v => v;

        public void Put(string format, params object[] args)
        {
            int arg = 0, start = 0;
            for (int i = 0; i < format.Length - 1; i++)
            {
                if (format[i] != '%') continue;
                Sql.Append(SqlDumper.Format(_factory, format.Substring(start, i - start)));
                if (format[i + 1] == 'v')
                {
                    var name = "@f" + _cmd.Parameters.Count;
                    TableDataViewModelBase.AddParameter(_cmd, name, ValueForm(args[arg++]));
                    Sql.Append(name);
                }
                else Sql.Append(SqlDumper.Format(_factory, format.Substring(i, 2), args[arg++]));
                start = i + 2;
                i++;
            }
            Sql.Append(SqlDumper.Format(_factory, format.Substring(start)));
        }
    }
}
