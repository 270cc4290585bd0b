// Stand-in for Telerik's service registration and for the Telerik.DataSource and Telerik.SvgIcons
// namespaces, which the app only imports (one public type each so the imports resolve).
namespace Microsoft.Extensions.DependencyInjection
{
    public static class TelerikServiceCollectionExtensions
    {
        public static IServiceCollection AddTelerikBlazor(this IServiceCollection services) => services;
    }
}

namespace Telerik.DataSource { public class DataSourceRequest { } }

namespace Telerik.SvgIcons { public class SvgIcon { } }
