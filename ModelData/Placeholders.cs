// The app imports these namespaces but uses nothing from them; each type below only lets its namespace exist.

namespace ModelData.Entities { public static class EntitiesNamespace { } }

namespace ModelData.Enum { public static class EnumNamespace { } }

namespace ModelData.Enums { public static class EnumsNamespace { } }

namespace ModelData.Dto.impl { public static class ImplNamespace { } }

namespace ModelData.Model.SistemaBase { public static class SistemaBaseNamespace { } }

namespace ModelData.Model.Filtri { public static class FiltriNamespace { } }

namespace QuataNia.ModelData { public static class ModelDataNamespace { } }

namespace QuataNia.RestModelData { public static class RestModelDataNamespace { } }
