/*
 * When run, asks the main window model to open a new diagram window, passing null as its argument.
 */
using TeldaVan.Core.DbShellApi.Utility;
using TeldaVan.Core.MainWindow;
using DbShell.Common;
using DbShell.Core.Utility;

namespace TeldaVan.Core.DbShellApi
{
    public class OpenDiagramWindow : RunnableBase
    {
        protected override void DoRun(IShellContext context)
        {
            MainWindowModel.Instance.NewDiagramWindow(null);
        }
    }
}
