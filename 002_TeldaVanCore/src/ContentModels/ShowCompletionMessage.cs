/*
 * Message type that carries one model object in its Model field.
 */
namespace TeldaVan.Core.ContentModels
{
    public class ShowCompletionMessage
    {
        public object Model;
    }
}
