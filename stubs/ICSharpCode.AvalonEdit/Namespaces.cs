// Stand-in namespaces of AvalonEdit (not available) that this program imports but takes no type from.
namespace ICSharpCode.AvalonEdit.Rendering
{
    static class NamespaceMarker
    {
    }
}

namespace ICSharpCode.AvalonEdit.Search
{
    static class NamespaceMarker
    {
    }
}
