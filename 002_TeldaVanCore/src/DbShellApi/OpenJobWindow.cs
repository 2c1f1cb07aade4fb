/*
 * When run, asks the main window model to open a new job window, passing null as its only argument
 * and taking nothing from the context.
 */
using System.Windows;
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.DbShellApi.Utility;
using TeldaVan.Core.MainWindow;
using DbShell.Common;
using DbShell.Core.Utility;

namespace TeldaVan.Core.DbShellApi
{
    public class OpenJobWindow : RunnableBase
    {
        protected override void DoRun(IShellContext context)
        {
            MainWindowModel.Instance.NewJobWindow(null);
        }
    }
}
