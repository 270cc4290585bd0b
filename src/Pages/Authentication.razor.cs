/*
 * Renders the authentication route for each Action value by handing it to RemoteAuthenticatorView
 * and supplying custom fragments for the logging-in, completing, failed, logout and registering
 * states. OnInitialized runs before the first render and, depending on Action, resets the
 * EmailNotVerified flag in local storage, then either builds breadcrumbs and seeds _model from the
 * cascaded JoinUser or inspects the login callback query for an unverified-email error. The
 * registration form binds its text boxes and privacy checkbox to _model, and a valid submit goes
 * through SaveToDB to IAuthSyncService, whose result sets the flags and message shown on the next
 * render. Cancelling runs LogOutAll, which logs out of the back end, navigates to the identity
 * provider's logout URL and clears session storage.
 */
using System.Linq.Expressions;
using AutoMapper;
using Blazored.LocalStorage;
using Blazored.SessionStorage;
using JoinWebUI.Components;
using JoinWebUI.Models;
using JoinWebUI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Inputs;

namespace JoinWebUI.Pages;

[Route("/authentication/{Action}")]
public class Authentication : ComponentBase
{
    /// <summary>
    /// The registration form binds to _model and SaveToDB sends it. It starts empty, is replaced in
    /// OnInitialized when JoinUser is present, and is replaced again after a successful first
    /// registration.
    /// </summary>
    private UtenteModel _model { get; set; } = new UtenteModel();
    private IEnumerable<(string Name, string Url)> _breadcrumbs = new List<(string Name, string Url)>();
    
    /// <summary>
    /// SaveToDB clears both flags before each attempt and sets at most one of them afterwards;
    /// _requestMessage holds the text for whichever one was set.
    /// </summary>
    private bool _requestError = false;
    private bool _requestSuccess = false;
    private string _requestMessage = "";
    /// <summary>
    /// _editing becomes true only when the cascaded user has a non-empty Id. It is passed to
    /// SaveCurrentUserAsync and decides whether the model is reloaded after a save.
    /// </summary>
    private bool _editing = false;
    
    [Inject] private ISessionStorageService _sessionStorage { get; set; } = null!;
    [Inject] private ILocalStorageService _localStorage { get; set; } = null!;
    [Inject] private IMapper _mapper { get; set; } = null!;
    [Inject] private JoinWebApiClient _apiClient { get; set; } = null!;
    [Inject] private IAuthSyncService _authSync { get; set; } = null!;
    [Inject] private NavigationManager _navigationManager { get; set; } = null!;
    [Inject] private IConfiguration _configuration { get; set; } = null!;
    
    [Parameter] public string Action { get; set; }

    [CascadingParameter(Name = "AuthState")] private AuthenticationState AuthState { get; set; }

    /// <summary>
    /// JoinUser controls two things: whether the register header appears, and whether
    /// CompletingLoggingIn shows a waiting message or redirects home.
    /// </summary>
    [CascadingParameter(Name = "JoinUser")] private UtenteModel JoinUser { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so the diff can match frames across renders. Each
        // nested fragment has its own sequence space, which is why the fragments below restart at
        // 0.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.AddContent(2, "JoinWeb - Autenticazione utente");
        }));
        builder.CloseComponent();

        // The header appears only for the register action and only once JoinUser is available.
        // ObjectName falls back to an empty string when Email is null.
        if (JoinUser is not null && Action == "register")
        {
            builder.OpenComponent<PageHeader>(3);
            builder.AddComponentParameter(4, "Title", "Registrazione nuovo utente");
            builder.AddComponentParameter(5, "ObjectType", "Utente");
            builder.AddComponentParameter(6, "ObjectName", JoinUser?.Email ?? string.Empty);
            builder.AddComponentParameter(7, "Breadcrumbs", _breadcrumbs);
            builder.AddComponentParameter(8, "RequestError", _requestError);
            builder.AddComponentParameter(9, "RequestMessage", _requestMessage);
            builder.CloseComponent();
        }

        // RemoteAuthenticatorView reads Action and renders the fragment for the matching state.
        builder.OpenComponent<RemoteAuthenticatorView>(10);
        builder.AddComponentParameter(11, "Action", Action);
        builder.AddAttribute(12, "Registering", (RenderFragment)BuildRegistering);
        builder.AddAttribute(13, "LoggingIn", (RenderFragment)(loggingInBuilder =>
        {
            loggingInBuilder.AddMarkupContent(0,
                "<div class=\"d-flex justify-content-center mb-4\"><h3 class=\"fw-bold color-primary\">Reindirizzamento alla pagina di accesso...</h3></div>");
        }));
        builder.AddAttribute(14, "CompletingLoggingIn", (RenderFragment)(completingBuilder =>
        {
            // While JoinUser is null a waiting message is shown. On a later render where it is
            // set, the fragment adds no markup and navigates home instead.
            if (JoinUser is null)
            {
                completingBuilder.AddMarkupContent(0,
                    "<div class=\"d-flex justify-content-center mb-4\"><h3 class=\"fw-bold color-green\">Completamento accesso...</h3></div>");
            }
            else
            {
                GoToHomePage();
            }
        }));
        // The message argument from the view is not used; the same fixed text is rendered for
        // every failure.
        builder.AddAttribute(15, "LogInFailed", (RenderFragment<string>)(message => failedBuilder =>
        {
            failedBuilder.AddMarkupContent(0,
                "<div class=\"d-flex justify-content-center mb-4\"><h3 class=\"fw-bold color-red text-center\">Autenticazione non riuscita.</h3></div>");
        }));
        builder.AddAttribute(16, "CompletingLogOut", (RenderFragment)(logOutBuilder =>
        {
            GoToHomePage();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The greeting falls back from Nome to Email to a fixed anonymous label, but only on null:
    /// with Nome = "" the heading reads "Ciao " with nothing after it. After a successful save the
    /// early return replaces the whole form with a confirmation.
    /// </summary>
    private void BuildRegistering(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex justify-content-center mb-4");
        builder.OpenElement(2, "h2");
        builder.AddAttribute(3, "class", "fw-bold color-primary");
        builder.AddContent(4, "Ciao ");
        builder.AddContent(5, _model?.Nome ?? _model?.Email ?? "Utente anonimo");
        builder.CloseElement();
        builder.CloseElement();

        if (_requestSuccess)
        {
            builder.AddMarkupContent(6,
                "<div class=\"d-flex justify-content-center mb-4\"><h3 class=\"fw-bold color-green\">Registrazione completata.</h3></div>");
            return;
        }

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "card");
        builder.AddMarkupContent(9, "<div class=\"card-header text-center py-3\"><h4>Completa la registrazione a JoinWeb</h4></div>");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "card-body");
        builder.OpenComponent<EditForm>(12);
        builder.AddComponentParameter(13, "Model", _model);
        // EditForm calls OnValidSubmit only after the DataAnnotationsValidator in
        // BuildRegisterForm reports no errors, so SaveToDB runs only for input that passed
        // validation.
        builder.AddComponentParameter(14, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, OnValidSubmitAsync));
        // The EditContext argument is ignored; the method group is converted to a RenderFragment
        // that builds the form body.
        builder.AddAttribute(15, "ChildContent", (RenderFragment<EditContext>)(registerFormContext => BuildRegisterForm));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildRegisterForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();
        builder.OpenComponent<ValidationSummary>(1);
        builder.CloseComponent();

        // Nome and Cognome are editable. E-mail is rendered disabled, so it keeps whatever value
        // _model already holds.
        AddTextField(builder, 2, "Nome", true, _model.Nome, value => _model.Nome = value, () => _model.Nome);
        AddTextField(builder, 3, "Cognome", true, _model.Cognome, value => _model.Cognome = value, () => _model.Cognome);
        AddTextField(builder, 4, "E-mail", false, _model.Email, value => _model.Email = value, () => _model.Email);

        // Checked and CheckedChanged keep _model.PrivacyConsent in sync. The extra onchange
        // handler only calls StateHasChanged, so the Registra button's Disabled value is
        // recomputed.
        builder.OpenComponent<SfCheckBox<bool>>(5);
        builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPrivacyCheckedChanged));
        builder.AddComponentParameter(7, "Label", "Privacy bla bla bla...");
        builder.AddComponentParameter(8, "LabelPosition", LabelPosition.After);
        builder.AddComponentParameter(9, "Checked", _model.PrivacyConsent);
        builder.AddComponentParameter(10, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => _model.PrivacyConsent = value));
        builder.AddComponentParameter(11, "CheckedExpression", (Expression<Func<bool>>)(() => _model.PrivacyConsent));
        builder.CloseComponent();

        builder.AddMarkupContent(12, "<br><br><br>");

        builder.OpenElement(13, "div");
        builder.OpenComponent<SfButton>(14);
        builder.AddComponentParameter(15, "Content", "Registra");
        builder.AddComponentParameter(16, "CssClass", "e-btn-yellow");
        builder.AddComponentParameter(17, "HtmlAttributes", registerAttr);
        // Registra stays disabled until PrivacyConsent is true. The type=submit attribute in
        // registerAttr is what makes a click submit the EditForm.
        builder.AddComponentParameter(18, "Disabled", !_model.PrivacyConsent);
        builder.CloseComponent();
        builder.OpenComponent<SfButton>(19);
        builder.AddComponentParameter(20, "Content", "Annulla");
        builder.AddComponentParameter(21, "CssClass", "e-btn-blue");
        builder.AddComponentParameter(22, "HtmlAttributes", cancelAttr);
        // Annulla has type=button, so it never submits the form; a click runs LogOutAll instead.
        builder.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LogOutAll));
        builder.CloseComponent();
        builder.CloseElement();

        if (_requestError)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "alert alert-danger");
            builder.AddAttribute(26, "role", "alert");
            builder.AddContent(27, _requestMessage);
            builder.CloseElement();
        }
    }

    /// <summary>
    /// OpenRegion gives each call its own sequence space, so the literals 0–12 inside can repeat
    /// across the three calls while the outer sequence (2, 3, 4) tells them apart. Enabled is
    /// passed only when false; otherwise the component default applies. The same valueExpression
    /// drives both the binding and ValidationMessage.For, so messages attach to the right field.
    /// </summary>
    private void AddTextField(RenderTreeBuilder builder, int sequence, string placeholder, bool enabled, string value,
        System.Action<string> setValue, Expression<Func<string>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SfTextBox>(0);
        builder.AddComponentParameter(1, "Placeholder", placeholder);
        builder.AddComponentParameter(2, "ValidateOnInput", true);
        builder.AddComponentParameter(3, "FloatLabelType", FloatLabelType.Always);
        if (!enabled)
            builder.AddComponentParameter(4, "Enabled", false);
        builder.AddComponentParameter(5, "Value", value);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.AddComponentParameter(7, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "text-danger");
        builder.OpenComponent<ValidationMessage<string>>(10);
        builder.AddComponentParameter(11, "For", valueExpression);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(12, "<br>");
        builder.CloseRegion();
    }

    protected override void OnInitialized()
    {
        switch (Action)
        {
            case "register":
                // Entering registration clears any earlier unverified-email flag.
                _localStorage.SetItemAsync("EmailNotVerified", false);

                _breadcrumbs = new List<(string Name, string Url)>()
                {
                    new("Registrazione utente", "/authentication/register")
                };

                // A non-empty Id sets _editing. The user is then sent home if disabled or already
                // complete. Example: Email "a@b" with PrivacyConsent true redirects; the same user
                // with PrivacyConsent false stays on the form as an update.
                if (JoinUser is not null)
                {
                    _model = (UtenteModel)JoinUser.Clone();
                    _editing = false;
                    if (_model.Id != Guid.Empty)
                    {
                        _editing = true;
                        if (_model.Disabled || (!string.IsNullOrWhiteSpace(_model.Email) && _model.PrivacyConsent))
                        {
                            _navigationManager.NavigateTo("/", false, false);
                            return;
                        }
                    }
                }

                break;
            case "login-callback":
                _localStorage.SetItemAsync("EmailNotVerified", false);

                // The callback URL's query is parsed for error_description. A case-insensitive
                // match on emailNotVerified, e.g. "EmailNotVerified", sets the flag to true and
                // starts a provider logout. StringValues.ToString joins repeated values with
                // commas, so a parameter that appears twice would not match.
                var uri = _navigationManager.ToAbsoluteUri(_navigationManager.Uri);

                if (QueryHelpers.ParseQuery(uri.Query).TryGetValue("error_description", out var values))
                {
                    if (values.ToString().Equals("emailNotVerified", StringComparison.InvariantCultureIgnoreCase))
                    {
                        _localStorage.SetItemAsync("EmailNotVerified", true);
                        LogOutAuth0();
                    }
                }

                break;
            default:
                break;
        }
        
        base.OnInitialized();
        StateHasChanged();
    }
    
    private void OnPrivacyCheckedChanged(ChangeEventArgs args)
    {
        StateHasChanged();
    }
    
    private async Task OnValidSubmitAsync()
    {
        await SaveToDB();
    }
    
    /// <summary>
    /// On a successful first registration (_editing false), _model is replaced with what
    /// GetJoinUserInfoAsync returns. An update keeps the edited model as it is.
    /// </summary>
    private async Task SaveToDB()
    {
        _requestSuccess = false;
        _requestError = false;

        var result = await _authSync.SaveCurrentUserAsync(_model, _editing);

        if (result)
        {
            _requestSuccess = true;
            _requestMessage = "Salvataggio completato";
            if (!_editing)
                _model = await _authSync.GetJoinUserInfoAsync();
            return;
        }

        _requestError = true;
        _requestMessage = "Salvataggio fallito";
    }
    
    private Dictionary<string, object> registerAttr = new()
    {
        { "title", "Conferma registrazione" },
        { "type", "submit" }
    };

    private Dictionary<string, object> cancelAttr = new()
    {
        { "title", "Annulla registrazione" },
        { "type", "button" }
    };

    private bool _loggingOut = false;

    /// <summary>
    /// Order of steps: back-end logout first, then navigation to the provider's logout page, then
    /// clearing session storage.
    /// </summary>
    private async Task LogOutAll()
    {
        await _authSync.LogoutAsync();
        await LogOutAuth0();
        await _sessionStorage.ClearAsync();
    }
    
    /// <summary>
    /// The logout URL is built from three configuration keys as
    /// {Authority}/v2/logout?returnTo={LogOutCallback}&amp;client_id={ClientId}.
    /// </summary>
    private async Task LogOutAuth0()
    {
        var authority = _configuration["Auth0:Authority"];
        var clientId = _configuration["Auth0:ClientId"];
        var callback = _configuration["Auth0:LogOutCallback"];
        _navigationManager.NavigateTo($"{authority}/v2/logout" +
                                      $"?returnTo={callback}&client_id={clientId}");
    }

    /// <summary>
    /// With forceLoad false this is client-side routing; with replace false it adds a new history
    /// entry.
    /// </summary>
    private void GoToHomePage()
    {
        _navigationManager.NavigateTo("/", false, false);
    }
}
