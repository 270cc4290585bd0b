/*
 * Renders the app's root page, choosing one view from the cascaded server ping result, the login
 * state and the loaded user record. The checks run in order. A non-OK ping shows an error message,
 * and an anonymous visitor gets a login button group. A logged-in session without a user record
 * shows either the unverified-email notice or a waiting message. A user with the
 * "UtenteRegistrato" role is greeted, then stopped if disabled, sent to /opere if privacy consent
 * is given, or sent to registration otherwise; any other user sees an authentication-in-progress
 * message. An "EmailNotVerified" flag in local storage is read on every parameter set and written
 * back as false once its notice has been rendered.
 */
using BlazorPro.BlazorSize;
using Blazored.LocalStorage;
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Syncfusion.Blazor.Spinner;
using System.Linq;
using System.Net;
using JoinWebUI.Components;
using JoinWebUI.Models;
using JoinWebUI.Pages;
using JoinWebUI.Services;
using JoinWebUI.Shared;
using JoinWebUI.Utilities;
namespace JoinWebUI.Pages;

[Route("/")]
public class Index : ComponentBase
{
    [Inject] private ILocalStorageService _localStorage { get; set; } = null!;
    [Inject] private Log Log { get; set; } = null!;
    [Inject] private JoinWebApiClient _apiClient { get; set; } = null!;
    [Inject] private NavigationManager _navigation { get; set; } = null!;
    /// <summary>
    /// A null value also differs from OK, so it takes the error branch and ends in the generic
    /// "Errore del server" message.
    /// </summary>
    [CascadingParameter(Name = "PingResult")] HttpStatusCode? PingResult { get; set; }
    [CascadingParameter(Name = "IsLoggedIn")] bool IsLoggedIn { get; set; }
    [CascadingParameter(Name = "JoinUser")] UtenteModel? JoinUser { get; set; }

    /// <summary>
    /// Copy of the stored "EmailNotVerified" flag; it stays false until the first
    /// OnParametersSetAsync read completes.
    /// </summary>
    private bool _emailNotVerified = false;
    /// <summary>
    /// Filled once in OnInitialized and passed to NavigationButtonGroup in the not-logged-in
    /// branch.
    /// </summary>
    private List<NavigationComponentInfo> _loginButtons = new();
    private List<NavigationComponentInfo> _homeButtons = new();

    private const string VerifyEmailMarkup = "<div class=\"d-flex justify-content-center mb-4\"><h4 class=\"fw-bold color-text\">\r\n                Per poter accedere a JoinWeb devi completare la registrazione confermando l'indirizzo e-mail.<br>\r\n                Controlla la tua casella di posta.\r\n            </h4></div>";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Index")));
        builder.CloseComponent();

        if (PingResult != HttpStatusCode.OK)
        {
            string message;
            // NotFound (404) and FailedDependency (424) get their own messages and log levels;
            // every other status, including null, falls to the last branch.
            if (PingResult == HttpStatusCode.NotFound)
            {
                message = "Connessione al server non riuscita.";
                Log.Warning(message);
            }
            else if (PingResult == HttpStatusCode.FailedDependency)
            {
                message = "Connessione al database non riuscita.";
                Log.Information(message);
            }
            else
            {
                message = "Errore del server";
                Log.Error(message);
            }

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "d-flex justify-content-center mb-4");
            builder.OpenElement(5, "h3");
            builder.AddAttribute(6, "class", "fw-bold color-red");
            builder.AddContent(7, message);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (!IsLoggedIn)
        {
            if (_emailNotVerified)
            {
                builder.AddMarkupContent(8, "<div class=\"d-flex justify-content-center mb-4\"><h3 class=\"fw-bold color-red text-center\">\r\n                Email non verificata.\r\n            </h3></div>\r\n        ");
                builder.AddMarkupContent(9, "<div class=\"d-flex justify-content-center mb-4\"><h4 class=\"fw-bold color-text text-center\">\r\n                Per poter accedere a JoinWeb devi completare la registrazione confermando l'indirizzo e-mail.<br>\r\n                Controlla la tua casella di posta.\r\n            </h4></div>");
                // Fire-and-forget write: storage is cleared, but _emailNotVerified stays true
                // until the next OnParametersSetAsync, so re-renders before then still show the
                // notice.
                _ = _localStorage.SetItemAsync("EmailNotVerified", false);
            }

            builder.OpenComponent<NavigationButtonGroup>(10);
            builder.AddComponentParameter(11, "NavigationButtons", _loginButtons);
            builder.AddComponentParameter(12, "ButtonHeight", "180px");
            builder.CloseComponent();
        }
        else if (JoinUser == null)
        {
            if (_emailNotVerified)
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "d-flex justify-content-center mb-4");
                builder.OpenElement(15, "h2");
                builder.AddAttribute(16, "class", "fw-bold color-primary");
                builder.AddMarkupContent(17, "\r\n                Ciao ");
                // JoinUser is null in this branch, so both lookups yield null and the greeting
                // resolves to "Utente anonimo".
                builder.AddContent(18, JoinUser?.Nome ?? (string.IsNullOrWhiteSpace(JoinUser?.Email) ? "Utente anonimo" : JoinUser.Email));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(19, "\r\n        ");
                builder.AddMarkupContent(20, VerifyEmailMarkup);
                // Same fire-and-forget reset as in the not-logged-in branch; the notice is shown
                // for the stored flag's value at the last parameter read.
                _ = _localStorage.SetItemAsync("EmailNotVerified", false);
            }
            else
            {
                builder.AddMarkupContent(21, "<div class=\"d-flex justify-content-center mb-4\"><h3 class=\"fw-bold color-green\">\r\n                Completamento accesso...\r\n            </h3></div>");
            }
        }
        else if (JoinUser.Auth0Roles.Contains("UtenteRegistrato"))
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "d-flex justify-content-center");
            builder.OpenElement(24, "h2");
            builder.AddAttribute(25, "class", "fw-bold color-primary");
            builder.AddMarkupContent(26, "\r\n            Ciao ");
            // Falls back to the email when Nome is null.
            builder.AddContent(27, JoinUser.Nome ?? JoinUser.Email);
            builder.CloseElement();
            builder.CloseElement();

            if (JoinUser.Disabled)
            {
                builder.AddMarkupContent(28, "<div class=\"d-flex justify-content-center mb-4\"><h3 class=\"fw-bold color-red\">\r\n                La tua utenza è stata disabilitata.\r\n            </h3></div>\r\n        ");
                builder.AddMarkupContent(29, "<div class=\"d-flex justify-content-center mb-4\"><h4 class=\"fw-bold color-text\">\r\n                Se ritieni che sia stata disabilitata per errore, rivolgiti all'amministratore di sistema della tua Azienda o, in mancanza, contatta Norvento Servizi.\r\n            </h4></div>");
            }
            else if (JoinUser.PrivacyConsent)
            {
                // Navigation is triggered from inside rendering, so each render in this state
                // issues the redirect.
                _navigation.NavigateTo("/opere");
            }
            else
            {
                // Also runs during rendering, logging and redirecting on each render of this
                // state.
                BeginRegister();
            }
        }
        else
        {
            builder.AddMarkupContent(30, "<div class=\"d-flex justify-content-center mb-4\"><h3 class=\"fw-bold color-primary\">\r\n            Verifica autenticazione in corso...\r\n        </h3></div>");
        }
    }

    /// <summary>
    /// Bound to the login button's callback. The storage write is awaited so the flag is cleared
    /// before the browser leaves for the login flow.
    /// </summary>
    private async Task BeginLogin()
    {
        await _localStorage.SetItemAsync("EmailNotVerified", false);
        _ = Log.Information("Richiesta di autenticazione a JoinWeb in corso...");
        // NavigateToLogin starts the WebAssembly authentication flow at the given login path.
        _navigation.NavigateToLogin("/authentication/login");
    }

    private void BeginRegister()
    {
        _ = Log.Information("Richiesta di registrazione a JoinWeb in corso...");
        _navigation.NavigateTo("/authentication/register");
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        // A null link with a callback makes the button run BeginLogin instead of navigating
        // directly.
        _loginButtons.Add(new NavigationComponentInfo("Utente non autenticato", "Clicca qui per accedere", "icons/57640-log-in.svg", null, EventCallback.Factory.Create(this, BeginLogin)));
        _homeButtons.Add(new NavigationComponentInfo("Opere", null, "icons/57633-opera.svg", @"/opere", null));

        _ = Log.Information("Accesso al portale JoinWeb.");
    }

    protected override async Task OnParametersSetAsync()
    {
        base.OnParametersSet();
        // The awaited read lets the framework render once with the previous field value.
        // StateHasChanged then requests a render that uses the freshly read flag.
        _emailNotVerified = await _localStorage.GetItemAsync<bool>("EmailNotVerified");
        StateHasChanged();
    }
}
