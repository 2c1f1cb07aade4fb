/*
 * When run, loads its text content using the run's shell context and an empty GlobalModel, then
 * opens a new SQL window holding that text.
 */
using TeldaVan.Core.DbShellApi.Utility;
using TeldaVan.Core.MainWindow;
using DbShell.Common;
using DbShell.Core.Utility;

namespace TeldaVan.Core.DbShellApi
{
    public class OpenSqlWindow : TextHolderBase
    {
        protected override void DoRun(IShellContext context)
        {
            var vars = new GlobalModel();
            var sql = LoadTextContent(vars, context: context);

            MainWindowModel.Instance.NewSqlWindow(sql);
        }
    }
}
