// Stand-in for namespaces of outside libraries that the game's files name only in `using` lines (a crash
// reporter, a tools library, Prime31's REST kit): one internal marker each, so the namespace exists.
namespace com.brinerex.mint { internal static class NamespaceMarker { } }
namespace QUAVITO.Managers { internal static class NamespaceMarker { } }
namespace P31RestKit { internal static class NamespaceMarker { } }
