/*
 * When run, substitutes context variables into File, resolves the result to an existing file and
 * passes that path to Process.Start.
 */
using System.Diagnostics;
using DbShell.Common;
using DbShell.Core.Utility;

namespace TeldaVan.Core.DbShellApi
{
    public class SystemOpenFile : RunnableBase
    {
        [XamlProperty]
        public string File { get; set; }

        protected override void DoRun(IShellContext context)
        {
            string file = context.ResolveFile(context.Replace(File), ResolveFileMode.Existing);
            Process.Start(file);
        }
    }
}
