/*
 * Runs its contained child commands with the context it is run in.
 */
using DbShell.Common;
using DbShell.Core.Utility;

namespace TeldaVan.Core.DbShellApi
{
    public class Module : RunnableContainer
    {
        protected override void DoRun(IShellContext context)
        {
            RunContainer(context);
        }
    }
}
