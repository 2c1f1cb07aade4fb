/*
 * Tells a dock host that a document's content has closed.
 */
namespace TeldaVan.Core.Interfaces
{
    public interface IDockViewModel
    {
        void ClosedDocument(object content);
    }
}
