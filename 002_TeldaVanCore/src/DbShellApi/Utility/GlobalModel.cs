/*
 * Empty class passed as the variables model when text content is loaded.
 */
namespace TeldaVan.Core.DbShellApi.Utility
{
    public class GlobalModel
    {
    }
}
