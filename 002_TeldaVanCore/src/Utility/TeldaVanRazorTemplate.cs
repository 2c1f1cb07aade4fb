/*
 * Implements IRazorTemplate and makes its setter-only Sql property readable as well.
 */
using DbShell.Common;
using DbShell.Driver.Common.AbstractDb;

namespace TeldaVan.Core.Utility
{
    public class TeldaVanRazorTemplate<T> : IRazorTemplate
    {
        public ISqlDumper Sql { get; set; }
    }
}
