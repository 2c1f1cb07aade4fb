/*
 * Implemented by objects that expose an AddonId string.
 */
namespace TeldaVan.Core.DbShellApi.Utility
{
    public interface IAddonHolder
    {
        string AddonId { get; }
    }
}
