// Stand-in for Blazored.SessionStorage: the one member the app calls (ClearAsync), over the
// browser's sessionStorage.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Blazored.SessionStorage;

public interface ISessionStorageService
{
    ValueTask ClearAsync();
}

public class SessionStorageService(IJSRuntime js) : ISessionStorageService
{
    public ValueTask ClearAsync() => js.InvokeVoidAsync("sessionStorage.clear");
}

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddBlazoredSessionStorage(this IServiceCollection services) => services.AddScoped<ISessionStorageService, SessionStorageService>();
}
