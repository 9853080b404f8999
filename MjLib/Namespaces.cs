// MjLib.Forms, MjLib.Extends, MjLib.Json, MjLib.Win: the programs import these namespaces
// but use none of their members; each namespace needs one type for the import to resolve.
namespace MjLib.Forms { internal static class NamespaceDoc { } }
namespace MjLib.Extends { internal static class NamespaceDoc { } }
namespace MjLib.Json { internal static class NamespaceDoc { } }
namespace MjLib.Win { internal static class NamespaceDoc { } }
