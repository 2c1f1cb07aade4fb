/*
 * Registers itself as an SQL generator when run; GenerateSql renders its Razor template for an
 * AppObject into a TextWriter and exposes the given SQL dumper to the template.
 */
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.DbShellApi.Utility;
using TeldaVan.Core.Project;
using DbShell.Common;
using DbShell.Core.RazorModels;
using DbShell.Driver.Common.AbstractDb;

namespace TeldaVan.Core.DbShellApi
{
    public class SqlGenerator : AppObjectGeneratorBase, ISqlGenerator
    {
        protected override void DoRun(IShellContext context)
        {
            // The cast makes the call bind to the Add overload for ISqlGenerator.
            ModuleManager.Instance.Add((ISqlGenerator)this);
        }

        public void GenerateSql(System.IO.TextWriter tw, AppObject obj, ISqlDumper dmp, IShellContext context)
        {
            var content = LoadTemplate(context);
            RazorScripting.ParseRazor(content, tw.Write, model: obj, initCallback: (tpl, ctx) =>
                                                                                       {
                                                                                           // The dumper is attached before the AppObject
                                                                                           // initializes the template, so it is already set
                                                                                           // when InitializeTemplate runs.
                                                                                           tpl.Sql = dmp;
                                                                                           obj.InitializeTemplate(tpl);
                                                                                       });
        }
    }
}
