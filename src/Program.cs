/*
 * Starts the Blazor WebAssembly client. It mounts App on #app and HeadOutlet after head, and
 * registers a scoped HttpClient aimed at the configured API base URL. AddServices then adds the
 * rest before the host is built and run. JoinWebApiClient depends on that HttpClient, so
 * AddServices alone cannot serve a host that lacks it.
 */
using System.Security.Claims;
using Blazored.LocalStorage;
using Blazored.SessionStorage;
using BlazorPro.BlazorSize;
using Configuration;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Syncfusion.Blazor;
using JoinWebUI;
using JoinWebUI.Services;
using JoinWebUI.Utilities;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

// The null-forgiving operator adds no check. A missing JoinApiSettings:ServerBaseUrl passes null,
// so the Uri constructor throws when the HttpClient is first resolved, not at startup.
builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(builder.Configuration["JoinApiSettings:ServerBaseUrl"]!) });
Program.AddServices(builder.Services, builder.Configuration);

await builder.Build().RunAsync();

public partial class Program
{
    /// <summary>
    /// The app's services, but for the HttpClient, which the host adds.
    /// </summary>
    public static void AddServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddOidcAuthentication(options =>
        {
            configuration.Bind("Auth0", options.ProviderOptions);
            // Requests the authorization code flow instead of the default response type.
            options.ProviderOptions.ResponseType = "code";
            // Sends the audience with the authorize request, so the access token is issued for the
            // API that JoinWebApiClient calls.
            options.ProviderOptions.AdditionalProviderParameters.Add("audience", configuration["Auth0:Audience"]!);
            // Roles use ClaimTypes.Role. RolesClaimsPrincipalFactory looks up the token's role
            // array under this same name, so the two must match.
            options.UserOptions.RoleClaim = ClaimTypes.Role;
        }).AddAccountClaimsPrincipalFactory<RolesClaimsPrincipalFactory>();
        services.AddScoped<JoinWebApiClient>();
        services.AddScoped<IAuthSyncService, AuthSyncService>();
        services.AddScoped<Log>();
        services.AddAutoMapper(cfg => { }, typeof(DtoMappingProfile), typeof(ViewModelMappingProfile));
        services.AddBlazoredLocalStorage();
        services.AddBlazoredSessionStorage();
        services.AddResizeListener();
        services.AddSyncfusionBlazor();
        services.AddTelerikBlazor();
    }
}
