/*
 * Registers itself as a job generator when run; GenerateJob renders its Razor template with an
 * AppObject as the model and writes the output to a TextWriter.
 */
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.DbShellApi.Utility;
using TeldaVan.Core.Project;
using DbShell.Common;
using DbShell.Core.RazorModels;

namespace TeldaVan.Core.DbShellApi
{
    public class JobGenerator : AppObjectGeneratorBase
    {
        protected override void DoRun(IShellContext context)
        {
            ModuleManager.Instance.Add(this);
        }

        public void GenerateJob(System.IO.TextWriter tw, AppObject obj, IShellContext context)
        {
            var content = LoadTemplate(context);

            // The init callback lets the AppObject prepare the template before its text is
            // written.
            RazorScripting.ParseRazor(content, tw.Write,
                                      model: obj,
                                      initCallback:
                                          (tpl, ctx) => obj.InitializeTemplate(tpl));
        }
    }
}
