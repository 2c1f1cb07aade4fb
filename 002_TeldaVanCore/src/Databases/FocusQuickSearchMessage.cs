/*
 * Message with no data; receivers react to its type alone.
 */
namespace TeldaVan.Core.Databases
{
    public class FocusQuickSearchMessage
    {
    }
}
