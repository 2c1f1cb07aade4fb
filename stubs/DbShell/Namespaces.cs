// Stand-in for the maker's DbShell libraries (not available): namespaces the program imports without taking a type from them.
namespace DbShell.Core.Scripting { internal static class NamespaceMarker { } }
namespace DbShell.Driver { internal static class NamespaceMarker { } }
namespace DbShell.Driver.Common { internal static class NamespaceMarker { } }
namespace DbShell.Driver.Common.RawNode { internal static class NamespaceMarker { } }
namespace DbShell.Driver.Common.ProxyConnection { internal static class NamespaceMarker { } }
namespace DbShell.Driver.Common.DataTransfer { internal static class NamespaceMarker { } }
namespace DbShell.Driver.Common.Interface { internal static class NamespaceMarker { } }
namespace DbShell.Driver.Common.Interface.Parser { internal static class NamespaceMarker { } }
namespace DbShell.Driver.Common.DbSchema { internal static class NamespaceMarker { } }
namespace DbShell.Driver.Common.UI { internal static class NamespaceMarker { } }
namespace DbShell.Driver.Common.EditorWithSuggestions { internal static class NamespaceMarker { } }
namespace DbShell.Driver.Common.ModelSync { internal static class NamespaceMarker { } }
namespace DbShell.Driver.Common.SqlParser { internal static class NamespaceMarker { } }
namespace DbShell.Driver.Common.StructureProviders { internal static class NamespaceMarker { } }
namespace DbShell.Common.Logging { internal static class NamespaceMarker { } }
