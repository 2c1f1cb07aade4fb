// Stand-in for the maker's DbShell script library (not available): batch, variable and table copy commands.
using DbShell.Common;
using DbShell.Core.ConnectionProviders;
using DbShell.Core.Utility;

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
        public ITabularDataSource Source { get; set; }
        public ITabularDataTarget Target { get; set; }

        protected override void DoRun(IShellContext context)
        {
            int rows = 0;
            using (var reader = Source.CreateReader(context))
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
            context.Info(string.Format("Copied {0} rows from {1} to {2}", rows, Source, Target));
        }
    }
}
