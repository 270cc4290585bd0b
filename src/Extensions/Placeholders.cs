// The app imports these namespaces but uses nothing from them; each type below only lets its namespace exist.

namespace JoinWebUI.Layout { public static class LayoutNamespace { } }

namespace JoinWebUI.Components.Layout { public static class ComponentsLayoutNamespace { } }

namespace JoinWebUI.Enums { public static class EnumsNamespace { } }

namespace JoinWebUI.Utilities.Extensions { public static class UtilitiesExtensionsNamespace { } }

namespace JoinWebUI.Utilities.Shared { public static class UtilitiesSharedNamespace { } }
