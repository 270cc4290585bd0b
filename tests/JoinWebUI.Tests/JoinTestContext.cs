extern alias api;
using System.Security.Claims;
using Bunit;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using TokenIssuer = api::JoinWebApi.TokenIssuer;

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

    protected JoinTestContext(string? seedFile = null)
    {
        Api = new WebApplicationFactory<api::Program>()
            .WithWebHostBuilder(b => { if (seedFile != null) b.UseSetting("SeedFile", seedFile); });
        JSInterop.Mode = JSRuntimeMode.Loose;
        Program.AddServices(Services);
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["JoinApiSettings:ServerBaseUrl"] = "http://localhost/api/",
            ["Auth0:Authority"] = "http://localhost",
            ["Auth0:ClientId"] = "joinweb",
            ["Auth0:LogOutCallback"] = "http://localhost:5000"
        }).Build());
        Services.AddScoped(_ => Api.CreateDefaultClient(new Uri("http://localhost/api/")));
        Services.AddScoped<IAccessTokenProvider>(_ => new TokenProvider(() => _email));
        Auth = AddAuthorization();
    }

    /// <summary>Signs in with the stand-in's roles for that e-mail.</summary>
    protected void SignIn(string email)
    {
        _email = email;
        Auth.SetAuthorized(email);
        Auth.SetClaims(new Claim("email", email), new Claim("sub", TokenIssuer.Sub(email)));
        Auth.SetRoles(TokenIssuer.QuataNiaEmails.Contains(email) ? ["UtenteRegistrato", "QuataNia"] : ["UtenteRegistrato"]);
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing) Api.Dispose();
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
