extern alias api;
using System.Security.Claims;
using Bunit;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using TokenIssuer = api::JoinWebApi.TokenIssuer;

// The pages wait on the in-process API: one test at a time keeps their timing steady.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace JoinWebUI.Tests;

/// <summary>
/// Renders the app's components with the services Program registers, against the API stand-in run
/// in-process, signed in through bunit's test authorization.
/// </summary>
public abstract class JoinTestContext : BunitContext
{
    protected readonly WebApplicationFactory<api::Program> Api;
    protected readonly BunitAuthorizationContext Auth;
    private string? _email;

    protected JoinTestContext()
    {
        Api = new WebApplicationFactory<api::Program>();
        JSInterop.Mode = JSRuntimeMode.Loose;
        JSInterop.Setup<BlazorPro.BlazorSize.BrowserWindowSize>("window.getElementDimensions", _ => true).SetResult(new() { Width = 1200, Height = 800 });
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Auth0:Authority"] = "http://localhost",
            ["Auth0:ClientId"] = "joinweb",
            ["Auth0:Audience"] = "joinweb-api",
            ["Auth0:LogOutCallback"] = "http://localhost:5000"
        }).Build();
        Services.AddSingleton<IConfiguration>(configuration);
        Program.AddServices(Services, configuration);
        Services.AddScoped(_ => Api.CreateDefaultClient(new Uri("http://localhost/api/")));
        Services.AddScoped<IAccessTokenProvider>(_ => new TokenProvider(() => _email));
        Services.AddScoped<IRemoteAuthenticationService<RemoteAuthenticationState>, RemoteAuthentication>();
        Auth = AddAuthorization();
    }

    /// <summary>Signs in with the stand-in's roles for that e-mail.</summary>
    protected void SignIn(string email)
    {
        _ = Api.Server;
        _email = email;
        Auth.SetAuthorized(email);
        Auth.SetRoles(TokenIssuer.QuataNiaEmails.Contains(email) ? ["UtenteRegistrato", "QuataNia"] : ["UtenteRegistrato"]);
        Auth.SetClaims(new Claim("email", email), new Claim("sub", TokenIssuer.Sub(email)));
    }

    /// <summary>Waits for what the page shows, then until the renderer has finished the work in hand.</summary>
    protected void Attendi<T>(IRenderedComponent<T> cut, Action verifica) where T : Microsoft.AspNetCore.Components.IComponent
    {
        cut.WaitForAssertion(verifica, TimeSpan.FromSeconds(10));
        Renderer.Dispatcher.InvokeAsync(() => { }).Wait();
    }

    /// <summary>Finds and acts in one step on the renderer, so that no render of a page still loading comes in between.</summary>
    protected static void Agisci<T>(IRenderedComponent<T> cut, Action azione) where T : Microsoft.AspNetCore.Components.IComponent =>
        cut.InvokeAsync(azione).GetAwaiter().GetResult();

    /// <summary>As above, and waits until the handler has ended, its loads included.</summary>
    protected static void Agisci<T>(IRenderedComponent<T> cut, Func<Task> azione) where T : Microsoft.AspNetCore.Components.IComponent =>
        cut.InvokeAsync(azione).GetAwaiter().GetResult();

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing) Api.Dispose();
    }

    /// <summary>The sign-in service's redirects, which the tests do not follow.</summary>
    private sealed class RemoteAuthentication : IRemoteAuthenticationService<RemoteAuthenticationState>
    {
        private static Task<RemoteAuthenticationResult<RemoteAuthenticationState>> Redirect() =>
            Task.FromResult(new RemoteAuthenticationResult<RemoteAuthenticationState> { Status = RemoteAuthenticationStatus.Redirect });
        public Task<RemoteAuthenticationResult<RemoteAuthenticationState>> SignInAsync(RemoteAuthenticationContext<RemoteAuthenticationState> context) => Redirect();
        public Task<RemoteAuthenticationResult<RemoteAuthenticationState>> CompleteSignInAsync(RemoteAuthenticationContext<RemoteAuthenticationState> context) => Redirect();
        public Task<RemoteAuthenticationResult<RemoteAuthenticationState>> SignOutAsync(RemoteAuthenticationContext<RemoteAuthenticationState> context) => Redirect();
        public Task<RemoteAuthenticationResult<RemoteAuthenticationState>> CompleteSignOutAsync(RemoteAuthenticationContext<RemoteAuthenticationState> context) => Redirect();
    }

    private sealed class TokenProvider(Func<string?> email) : IAccessTokenProvider
    {
        public ValueTask<AccessTokenResult> RequestAccessToken() => RequestAccessToken(new());

        public ValueTask<AccessTokenResult> RequestAccessToken(AccessTokenRequestOptions options) =>
            ValueTask.FromResult(email() is { } e
                ? new AccessTokenResult(AccessTokenResultStatus.Success, new AccessToken { Value = TokenIssuer.CreateAccessToken(e), Expires = DateTimeOffset.Now.AddHours(1) }, null, null)
                : new AccessTokenResult(AccessTokenResultStatus.RequiresRedirect, null, "authentication/login", null));
    }
}
