/*
 * Drives the whole App through bUnit to check the home page for a signed-out visitor, a server
 * that can't be reached, an API whose store fails to load, users with and without admin rights, a
 * new user's registration, sign-out and a disabled user, plus the card group's resize. Each test
 * calls SignIn before rendering when it needs a user. It then polls with WaitForAssertion up to
 * Wait, because the page settles asynchronously after its authentication and API calls. The
 * constructor replaces a static lock before every test, and RenderHome and MenuItem hold the steps
 * the menu tests share.
 */
extern alias api;
using System.Net;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using JoinWebUI.Services;
using Xunit;

namespace JoinWebUI.Tests;

/// <summary>Jobs 1-5: the start, sign-in, registration, sign-out, a disabled user.</summary>
public class StartTests : JoinTestContext
{
    /// <summary>
    /// Upper bound for each WaitForAssertion, which retries its check on every render until it
    /// passes or this time runs out.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    // MainLayout serializes its user updates on a static lock; an update still running when an
    // earlier test's renderer was disposed never releases it, so each test starts with a free one.
    public StartTests() => typeof(JoinWebUI.Shared.MainLayout)
        .GetField("_userUpdateMutex", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!
        .SetValue(null, new SemaphoreSlim(1));

    /// <summary>
    /// Returns only once the authentication-check text has left the markup, so callers assert
    /// against the settled page rather than the placeholder.
    /// </summary>
    private IRenderedComponent<App> RenderHome()
    {
        var app = Render<App>();
        app.WaitForAssertion(() => Assert.DoesNotContain("Verifica autenticazione", app.Markup), Wait);
        return app;
    }

    /// <summary>Waits until the menu item, opened from the menu button, passes the check.</summary>
    private void MenuItem(IRenderedComponent<App> app, string id, Action<AngleSharp.Dom.IElement> check) =>
        app.WaitForAssertion(() => Agisci(app, () =>
        {
            // The dropdown's items exist only while it is open, so the button is clicked only when
            // none is found; a retry that finds the menu already open leaves it open instead of
            // toggling it shut.
            if (app.FindAll("li#" + id).Count == 0)
                app.Find(".e-dropdown-btn").Click();
            check(app.Find("li#" + id));
        }), Wait);

    [Fact]
    public void Home_signed_out_shows_the_login_button()
    {
        var app = Render<App>();
        app.WaitForAssertion(() => Assert.Contains("Clicca qui per accedere", app.Markup), Wait);
    }

    /// <summary>
    /// Uses a longer timeout than Wait for the failure message to appear.
    /// </summary>
    [Fact]
    public void Home_with_the_server_down_says_the_connection_failed()
    {
        // A later scoped registration is the one resolved, so the App's HttpClient becomes one
        // whose handler throws on every request.
        Services.AddScoped(_ => new HttpClient(new DownHandler()) { BaseAddress = new Uri("http://localhost/api/") });
        var app = Render<App>();
        app.WaitForAssertion(() => Assert.Contains("Connessione al server non riuscita.", app.Markup), TimeSpan.FromSeconds(15));
    }

    [Fact]
    public void Home_with_the_store_not_loaded_says_the_database_failed()
    {
        // A second API host whose SeedFile setting names a file that isn't there, so the server
        // still answers but its store is not loaded.
        var broken = new WebApplicationFactory<api::Program>().WithWebHostBuilder(b => b.UseSetting("SeedFile", "missing.json"));
        Services.AddScoped(_ => broken.CreateDefaultClient(new Uri("http://localhost/api/")));
        var app = Render<App>();
        app.WaitForAssertion(() => Assert.Contains("Connessione al database non riuscita.", app.Markup), Wait);
        broken.Dispose();
    }

    [Fact]
    public void Signed_in_admin_sees_name_and_enabled_menu()
    {
        SignIn("mario.rossi@example.com");
        var app = RenderHome();
        app.WaitForAssertion(() => Assert.Contains("Mario", app.Find(".main-menu").TextContent), Wait);
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll(".e-card")), Wait);
        MenuItem(app, "opere", li => Assert.DoesNotContain("e-disabled", li.ClassName));
        MenuItem(app, "admin", li => Assert.DoesNotContain("e-disabled", li.ClassName));
        // After rendering, the admin's session has navigated to /opere.
        Assert.EndsWith("/opere", Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public void Signed_in_user_of_no_admin_team_has_administration_disabled()
    {
        SignIn("giulia.bianchi@example.com");
        var app = RenderHome();
        app.WaitForAssertion(() => Assert.Contains("Giulia", app.Find(".main-menu").TextContent), Wait);
        MenuItem(app, "opere", li => Assert.DoesNotContain("e-disabled", li.ClassName));
        MenuItem(app, "admin", li => Assert.Contains("e-disabled", li.ClassName));
    }

    [Fact]
    public void New_user_registers_with_privacy_consent()
    {
        SignIn("nuovo.utente@example.com");
        var app = RenderHome();
        var nav = Services.GetRequiredService<NavigationManager>();
        app.WaitForAssertion(() => Assert.EndsWith("/authentication/register", nav.Uri), Wait);
        app.WaitForAssertion(() => Assert.NotNull(app.Find("form")), Wait);
        Agisci(app, () => app.Find("input[placeholder=Nome]").Input("Nuovo"));
        Agisci(app, () => app.Find("input[placeholder=Cognome]").Input("Utente"));
        // The submit button stays disabled with both names filled until the consent box is ticked.
        Assert.True(app.Find("button[type=submit]").HasAttribute("disabled"));
        Agisci(app, () => app.Find("input[type=checkbox]").Change(true));
        app.WaitForAssertion(() => Assert.False(app.Find("button[type=submit]").HasAttribute("disabled")), Wait);
        Agisci(app, () => app.Find("form").Submit());
        app.WaitForAssertion(() => Assert.Contains("Registrazione completata.", app.Markup), Wait);
        // Reads the current user back through the API client, proving the form reached the server
        // and not just the page; .Result blocks until the call ends.
        var stored = Services.GetRequiredService<JoinWebApiClient>().JsonGetAsync<JoinWebUI.Models.UtenteModel>("utenti/get-utente-attuale").Result.ResponseContentData!;
        Assert.Equal(("Nuovo", "Utente", true), (stored.Nome, stored.Cognome, stored.PrivacyConsent));
    }

    [Fact]
    public void Sign_out_from_the_menu_goes_to_the_logout_of_the_sign_in_service()
    {
        SignIn("mario.rossi@example.com");
        var app = RenderHome();
        app.WaitForAssertion(() => Assert.Contains("Mario", app.Find(".main-menu").TextContent), Wait);
        MenuItem(app, "logout", li => li.Click());
        var nav = Services.GetRequiredService<NavigationManager>();
        // Logging out navigates to the sign-in service's logout address, carrying returnTo and
        // client_id in its query.
        app.WaitForAssertion(() => Assert.Equal("http://localhost/v2/logout?returnTo=http://localhost:5000&client_id=joinweb", nav.Uri), Wait);
    }

    [Fact]
    public void Disabled_user_is_told_and_has_the_menu_disabled()
    {
        SignIn("anna.neri@example.com");
        var app = RenderHome();
        app.WaitForAssertion(() => Assert.Contains("La tua utenza è stata disabilitata.", app.Markup), Wait);
        MenuItem(app, "opere", li => Assert.Contains("e-disabled", li.ClassName));
        MenuItem(app, "admin", li => Assert.Contains("e-disabled", li.ClassName));
    }

    [Fact]
    public void Card_group_takes_the_new_width_when_the_window_is_resized()
    {
        var cards = Render<JoinWebUI.Components.NavigationCardGroup>(p => p.Add(c => c.NavigationCards, [new("Opere", null, null, "/opere"), new("Clienti", null, null, "/clienti")]));
        // With two cards, each one starts at a 600px minimum width.
        cards.WaitForAssertion(() => Assert.Contains("min-width:600px", cards.Find("#cardGroup > div").GetAttribute("style")), Wait);
        // Makes the window-size interop call return 600×800, the same size the raised resize event
        // reports.
        JSInterop.Setup<BlazorPro.BlazorSize.BrowserWindowSize>("window.getElementDimensions", _ => true).SetResult(new() { Width = 600, Height = 800 });
        // Cast to the concrete listener because RaiseOnResized is called on ResizeListener, not on
        // IResizeListener.
        var listener = (BlazorPro.BlazorSize.ResizeListener)Services.GetRequiredService<BlazorPro.BlazorSize.IResizeListener>();
        Agisci(cards, () => listener.RaiseOnResized(new() { Width = 600, Height = 800 }));
        cards.WaitForAssertion(() => Assert.Contains("min-width:300px", cards.Find("#cardGroup > div").GetAttribute("style")), Wait);
    }

    /// <summary>
    /// Every send throws HttpRequestException, as a refused connection would, so no request ever
    /// gets a response.
    /// </summary>
    private sealed class DownHandler : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            throw new HttpRequestException("connection refused");
    }
}
