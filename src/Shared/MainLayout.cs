 /*
  * Lays out every page of the Blazor app: a sticky app bar with the logo, a login button and a
  * hamburger menu, then a main area that hands the page body four cascading values, then a footer.
  * On initialization it pings the web API up to five times and then subscribes to navigation,
  * authentication-state and synced-user events. Each authentication change goes into UpdateUser,
  * which works under a semaphore: it re-pings the API, loads or clears the application user, and
  * decides whether the administration entry is enabled and where it points. Menu selections are
  * dispatched by item Id, window resizes toggle a flag that hides the user name, and disposal sets
  * a flag and unsubscribes every handler.
  */
 using Blazored.SessionStorage;
using BlazorPro.BlazorSize;
using JoinWebUI.Models;
using JoinWebUI.Services;
using JoinWebUI.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Configuration;
using ModelData.Dto;
using Syncfusion.Blazor.SplitButtons;
using System.Net;
using Telerik.DataSource;

namespace JoinWebUI.Shared;

public class MainLayout : LayoutComponentBase, IDisposable
{
    private SfDropDownButton? _loginDropDown;
    private SfDropDownButton? _hamburgerDropDown;

    public List<Func<bool, Task<bool>>> InteractWithProjectDetails { get; set; } = [];
    private HttpStatusCode Ping { get; set; } = HttpStatusCode.NotFound;
    private UtenteModel? JoinUser { get; set; } = null;
    private bool DisableAdmin { get; set; } = true;
    /// <summary>
    /// Target of the "admin" menu item; UpdateUser rewrites it after loading the user's
    /// administered clients.
    /// </summary>
    private string _adminPath = "/clienti";
    private BrowserWindowSize Browser = new BrowserWindowSize();
    /// <summary>
    /// True when the media query in WindowResized matches; while true the user name is left out of
    /// the app bar.
    /// </summary>
    private bool IsSmallMedia = false;
    /// <summary>
    /// Set only by Dispose; UpdateUser and the authentication handler check it so that late async
    /// callbacks stop touching the component.
    /// </summary>
    private bool Disposing = false;

    private AuthenticationState? AuthenticationState { get; set; }
    private bool IsLoggedIn => AuthenticationState?.User?.Identity?.IsAuthenticated == true;
    /// <summary>
    /// Empty unless a user is logged in, the application user is loaded and the window is not
    /// small, so the menu button shows only icons in the other cases.
    /// </summary>
    private string UserDisplayName => IsLoggedIn && !IsSmallMedia && JoinUser != null ? JoinUser.Nome : string.Empty;
    /// <summary>
    /// Disables the main menu entries unless the last ping returned OK and a user is loaded; once
    /// both hold, the user's own Disabled flag decides. The short-circuit guarantees JoinUser is
    /// non-null when Disabled is read.
    /// </summary>
    private bool DisableAll => !(Ping == HttpStatusCode.OK && JoinUser != null) || JoinUser.Disabled;

    // Services
    [Inject] private ISessionStorageService _sessionStorage { get; set; } = null!;
    [Inject] private Log Log { get; set; } = null!;
    [Inject] IConfiguration _configuration { get; set; } = null!;
    [Inject] private AuthenticationStateProvider _authState { get; set; } = null!;
    [Inject] private IAuthSyncService _authSync { get; set; } = null!;
    [Inject] private JoinWebApiClient _apiClient { get; set; } = null!;
    [Inject] private IResizeListener _listener { get; set; } = null!;
    [Inject] private NavigationManager _navigation { get; set; } = null!;

    /// <summary>
    /// Hand-built render tree. Each sequence number is a fixed constant for its position in the
    /// source, and the renderer's diff relies on that. Renumbering or reusing a number inside the
    /// same builder can make it mismatch elements between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Telerik.Blazor.Components.TelerikRootComponent>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(root =>
        {
            // A dialog provider placed at the root so that dialogs opened from any page have a
            // host.
            root.OpenComponent<Syncfusion.Blazor.Popups.SfDialogProvider>(2);
            root.CloseComponent();

            root.OpenElement(3, "div");
            root.AddAttribute(4, "class", "app-bar");
            root.OpenComponent<Syncfusion.Blazor.Navigations.SfAppBar>(5);
            root.AddComponentParameter(6, "IsSticky", true);
            root.AddComponentParameter(7, "Position", Syncfusion.Blazor.Navigations.AppBarPosition.Top);
            root.AddComponentParameter(8, "Mode", Syncfusion.Blazor.Navigations.AppBarMode.Regular);
            root.AddComponentParameter(9, "ColorMode", Syncfusion.Blazor.Navigations.AppBarColor.Inherit);
            root.AddAttribute(10, "ChildContent", (RenderFragment)BuildAppBarContent);
            root.CloseComponent();
            root.CloseElement();

            root.OpenElement(11, "div");
            root.AddAttribute(12, "class", "maincontent");
            // Four nested cascading values carry the ping status, the authentication state, the
            // login flag and the application user to Body. Descendants receive them by the Name
            // given here, so renaming one breaks every consumer that asks for it by name.
            root.OpenComponent<CascadingValue<HttpStatusCode>>(13);
            root.AddComponentParameter(14, "Value", Ping);
            root.AddComponentParameter(15, "Name", "PingResult");
            root.AddAttribute(16, "ChildContent", (RenderFragment)(pingContent =>
            {
                pingContent.OpenComponent<CascadingValue<AuthenticationState?>>(17);
                pingContent.AddComponentParameter(18, "Value", AuthenticationState);
                pingContent.AddComponentParameter(19, "Name", "AuthState");
                pingContent.AddAttribute(20, "ChildContent", (RenderFragment)(authContent =>
                {
                    authContent.OpenComponent<CascadingValue<bool>>(21);
                    authContent.AddComponentParameter(22, "Value", IsLoggedIn);
                    authContent.AddComponentParameter(23, "Name", "IsLoggedIn");
                    authContent.AddAttribute(24, "ChildContent", (RenderFragment)(loggedInContent =>
                    {
                        loggedInContent.OpenComponent<CascadingValue<UtenteModel?>>(25);
                        loggedInContent.AddComponentParameter(26, "Value", JoinUser);
                        loggedInContent.AddComponentParameter(27, "Name", "JoinUser");
                        loggedInContent.AddAttribute(28, "ChildContent", (RenderFragment)(userContent =>
                        {
                            userContent.AddContent(29, Body);
                        }));
                        loggedInContent.CloseComponent();
                    }));
                    authContent.CloseComponent();
                }));
                pingContent.CloseComponent();
            }));
            root.CloseComponent();
            root.CloseElement();

            root.AddMarkupContent(30, "<div class=\"footer\"><p>© 2024  <a href=\"https://www.vendor.example\" style=\"color:white\">Example Software s.r.l.</a></p></div>");
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Content of the app bar: the logo, two spacers, a login button shown only to anonymous users,
    /// and the hamburger drop-down. The drop-down's Ids must match the cases in
    /// HamburgerItemSelected.
    /// </summary>
    private void BuildAppBarContent(RenderTreeBuilder appBar)
    {
        appBar.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(0);
        appBar.AddComponentParameter(1, "CssClass", "e-inherit");
        appBar.AddAttribute(2, "ChildContent", (RenderFragment)(logo =>
        {
            logo.AddMarkupContent(3, "<a href=\"/\"><img class=\"bar-icon\" src=\"images/logo-join.webp\"></a>");
        }));
        appBar.CloseComponent();

        appBar.OpenComponent<Syncfusion.Blazor.Navigations.AppBarSpacer>(4);
        appBar.CloseComponent();
        appBar.OpenComponent<Syncfusion.Blazor.Navigations.AppBarSpacer>(5);
        appBar.CloseComponent();

        if (!IsLoggedIn)
        {
            appBar.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(6);
            appBar.AddComponentParameter(7, "CssClass", "e-inherit main-menu px-2");
            appBar.AddComponentParameter(8, "style", "font-size: 20px");
            appBar.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, BeginLogin));
            appBar.AddAttribute(10, "ChildContent", (RenderFragment)(login =>
            {
                login.AddMarkupContent(11, "<span class=\"fw-demi-bold me-1\">Accedi</span>\r\n                    <img class=\"bar-icon-primary\" src=\"icons/57640-log-in.svg\">");
            }));
            appBar.CloseComponent();
        }

        appBar.OpenComponent<SfDropDownButton>(12);
        appBar.AddComponentParameter(13, "aria-label", "menu");
        appBar.AddComponentParameter(14, "CssClass", "e-inherit e-caret-hide main-menu px-2");
        appBar.AddComponentParameter(15, "style", "font-size: 20px");
        appBar.AddComponentParameter(16, "EnableRtl", false);
        appBar.AddAttribute(17, "ChildContent", (RenderFragment)(menu =>
        {
            if (IsLoggedIn)
            {
                menu.OpenElement(18, "span");
                menu.AddAttribute(19, "class", "fw-demi-bold me-1");
                menu.AddContent(20, UserDisplayName);
                menu.CloseElement();
                menu.AddMarkupContent(21, "<img class=\"bar-icon-primary me-3\" src=\"icons/57641-loggato.svg\">");
            }
            menu.AddMarkupContent(22, "<img class=\"bar-icon-primary\" src=\"icons/57378-menu.svg\">");

            // Routes the drop-down's item selection to HamburgerItemSelected, which switches on
            // the item Id.
            menu.OpenComponent<DropDownButtonEvents>(23);
            menu.AddComponentParameter(24, "ItemSelected", EventCallback.Factory.Create<MenuEventArgs>(this, HamburgerItemSelected));
            menu.CloseComponent();

            menu.OpenComponent<DropDownMenuItems>(25);
            menu.AddAttribute(26, "ChildContent", (RenderFragment)(items =>
            {
                items.OpenComponent<DropDownMenuItem>(27);
                items.AddComponentParameter(28, "IconCss", "e-icons icon-opera");
                items.AddComponentParameter(29, "Text", "Opere");
                items.AddComponentParameter(30, "Id", "opere");
                items.AddComponentParameter(31, "Disabled", DisableAll);
                items.CloseComponent();

                items.OpenComponent<DropDownMenuItem>(32);
                items.AddComponentParameter(33, "IconCss", "e-icons icon-amministrazione");
                items.AddComponentParameter(34, "Text", "Amministrazione");
                items.AddComponentParameter(35, "Id", "admin");
                // Administration needs everything that enables the other entries, and also
                // DisableAdmin cleared by UpdateUser after a successful client lookup.
                items.AddComponentParameter(36, "Disabled", DisableAll || DisableAdmin);
                items.CloseComponent();

                items.OpenComponent<DropDownMenuItem>(37);
                items.AddComponentParameter(38, "Separator", true);
                items.CloseComponent();

                items.OpenComponent<DropDownMenuItem>(39);
                items.AddComponentParameter(40, "IconCss", "e-icons icon-log-in");
                items.AddComponentParameter(41, "Text", "Accedi");
                items.AddComponentParameter(42, "Id", "login");
                items.AddComponentParameter(43, "hidden", IsLoggedIn);
                items.CloseComponent();

                items.OpenComponent<DropDownMenuItem>(44);
                items.AddComponentParameter(45, "IconCss", "e-icons icon-impostazioni");
                items.AddComponentParameter(46, "Text", "Profilo utente");
                items.AddComponentParameter(47, "Id", "profile");
                // Hidden also for the placeholder user that UpdateUser creates, because its Id is
                // Guid.Empty.
                items.AddComponentParameter(48, "hidden", !(IsLoggedIn && JoinUser != null) || JoinUser.Id == Guid.Empty);
                items.CloseComponent();

                items.OpenComponent<DropDownMenuItem>(49);
                items.AddComponentParameter(50, "IconCss", "e-icons icon-log-out");
                items.AddComponentParameter(51, "Text", "Esci");
                items.AddComponentParameter(52, "Id", "logout");
                items.AddComponentParameter(53, "hidden", !IsLoggedIn);
                items.CloseComponent();

                items.OpenComponent<DropDownMenuItem>(54);
                items.AddComponentParameter(55, "Separator", true);
                items.CloseComponent();

                items.OpenComponent<DropDownMenuItem>(56);
                items.AddComponentParameter(57, "IconCss", "e-icons icon-teleassistenza");
                items.AddComponentParameter(58, "Text", "Teleassistenza");
                items.AddComponentParameter(59, "Id", "service");
                items.CloseComponent();

                items.OpenComponent<DropDownMenuItem>(60);
                items.AddComponentParameter(61, "IconCss", "e-icons icon-guida");
                items.AddComponentParameter(62, "Text", "Guida");
                items.AddComponentParameter(63, "Id", "help");
                items.CloseComponent();

                items.OpenComponent<DropDownMenuItem>(64);
                items.AddComponentParameter(65, "IconCss", "e-icons icon-info");
                items.AddComponentParameter(66, "Text", "Info");
                items.AddComponentParameter(67, "Id", "info");
                items.CloseComponent();
            }));
            menu.CloseComponent();
        }));
        // Keeps a reference to the rendered drop-down instance in _hamburgerDropDown.
        appBar.AddComponentReferenceCapture(68, value => _hamburgerDropDown = (SfDropDownButton)value);
        appBar.CloseComponent();
    }

    /// <summary>
    /// Static, so one semaphore serializes UpdateUser across every instance of the layout; each
    /// path through the method must release it.
    /// </summary>
    private static SemaphoreSlim _userUpdateMutex = new SemaphoreSlim(1);
    /// <summary>
    /// Refreshes the ping and the application user from the current authentication state. With no
    /// email claim, the user is cleared and admin disabled; with a failed ping, only admin is
    /// disabled and the user is kept. Otherwise the user is reloaded when the claim's email differs
    /// from the loaded user's or when forceUpdate is set. For example, a loaded user with email "x"
    /// and a claim "x" with forceUpdate false triggers no fetch, only a re-render. The method is
    /// async void, so callers cannot await it.
    /// </summary>
    private async void UpdateUser(bool forceUpdate)
    {
        await _userUpdateMutex.WaitAsync();
        // The check happens after acquiring the semaphore, so an update that was queued behind
        // another one still stops once the layout is disposed.
        if (Disposing)
        {
            _userUpdateMutex.Release();
            return;
        }
        await RefreshPing();
        string email = JoinUser?.Email ?? string.Empty;
        string jtEmail = AuthenticationState?
            .User?.Claims?
            .FirstOrDefault(c => c.Type == "email")?.Value ?? string.Empty;
        if (string.IsNullOrWhiteSpace(jtEmail))
        {
            JoinUser = null;
            DisableAdmin = true;
            // Session storage is cleared only when a user had been loaded, that is, on a
            // transition from logged in to logged out.
            if (!string.IsNullOrWhiteSpace(email))
                await _sessionStorage.ClearAsync();
        }
        else if (Ping != HttpStatusCode.OK)
        {
            DisableAdmin = true;
        }
        else if (jtEmail != email || forceUpdate)
        {
            JoinUser = await _authSync.GetJoinUserInfoAsync();
            // When the sync service returns no user, a local placeholder keeps the email. Its Id
            // is Guid.Empty and it is not disabled, so the menu is enabled but the profile entry
            // stays hidden.
            if (JoinUser == null)
            {
                JoinUser = new UtenteModel
                {
                    Id = new Guid(),
                    Email = jtEmail,
                    PrivacyConsent = false,
                    Disabled = false
                };
            }
            // Admin is enabled only on a successful call returning at least one client; a failed
            // call or no client disables it, also after a user who was an administrator.
            var responseAdmin = await _apiClient.JsonGetAsync<List<ClienteDto>>("clienti/get-by-utente-admin");
            var clientiAdmin = responseAdmin.ResponseContentData;
            if (responseAdmin.Success && clientiAdmin?.Count > 0)
            {
                // Reset before appending, so repeated updates do not stack segments. For example,
                // a single client with Id 7 gives "/clienti/7", and two or more clients give
                // "/clienti".
                _adminPath = "/clienti";
                DisableAdmin = false;
                if (clientiAdmin.Count == 1)
                    _adminPath += "/" + clientiAdmin[0].Id;
            }
            else
                DisableAdmin = true;
        }
        // InvokeAsync moves the re-render onto the renderer's context, because this method is also
        // reached from event handlers.
        await InvokeAsync(StateHasChanged);
        _userUpdateMutex.Release();
    }

    /// <summary>
    /// Logs out through the sync service, clears session storage, and then leaves the app for the
    /// identity provider's logout endpoint. Authority, client id and return URL are read from
    /// configuration.
    /// </summary>
    private async void BeginLogout(Microsoft.AspNetCore.Components.Web.MouseEventArgs? args = null)
    {
        await _authSync.LogoutAsync();
        string authority = _configuration["Auth0:Authority"];
        string clientId = _configuration["Auth0:ClientId"];
        string callback = _configuration["Auth0:LogOutCallback"];
        await _sessionStorage.ClearAsync();
        _navigation.NavigateTo(
            $"{authority}/v2/logout" +
            $"?returnTo={callback}&client_id={clientId}");
    }
    /// <summary>
    /// Internal, and also wired directly to the app bar's login button, so the mouse arguments are
    /// optional and ignored.
    /// </summary>
    internal void BeginLogin(Microsoft.AspNetCore.Components.Web.MouseEventArgs? args = null)
    {
        _navigation.NavigateToLogin("/authentication/login");
    }

   
    private void NavigateToPage(string url)
    {
        _navigation.NavigateTo(url);
    }
    /// <summary>
    /// Dispatches drop-down selections by item Id. The "service", "help" and "info" entries, as
    /// well as unknown Ids, do nothing here.
    /// </summary>
    private async void HamburgerItemSelected(MenuEventArgs args)
    {
        switch (args.Item.Id)
        {
            case "opere":
                NavigateToPage($"/opere");
                break;
            case "admin":
                NavigateToPage(_adminPath);
                break;
            case "login":
                BeginLogin();
                break;
            case "profile":
                // The same conditions that hide the profile entry are checked again, because a
                // selection can arrive after the state has changed.
                if (IsLoggedIn && JoinUser != null && JoinUser.Id != Guid.Empty)
                    NavigateToPage($"/utenti/{JoinUser.IdString}");
                break;
            case "logout":
                BeginLogout();
                break;
            case "service":
                break;
            case "help":
                break;
            case "info":
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// The resize handler is attached only after the first render and detached in Dispose.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            _listener.OnResized += WindowResized;
        }
        base.OnAfterRender(firstRender);
    }

    /// <summary>
    /// Setting Disposing first lets in-flight UpdateUser and authentication callbacks see it. Each
    /// of the four subscriptions made in OnInitializedAsync and OnAfterRender is removed here.
    /// </summary>
    void IDisposable.Dispose()
    {
        Disposing = true;
        _listener.OnResized -= WindowResized;
        _navigation.LocationChanged -= OnLocationChanged;
        _authState.AuthenticationStateChanged -= AuthenticationStateChangedHandler;
        _authSync.SyncedUserUpdated -= AuthSyncStateUpdated;
    }

    /// <summary>
    /// Called by the resize listener, possibly outside the renderer's context, hence InvokeAsync.
    /// The 991.98px breakpoint decides IsSmallMedia. For example, a 900px-wide window sets it to
    /// true and hides the user name.
    /// </summary>
    private async void WindowResized(object? _, BrowserWindowSize window)
    {
        Browser = window;
        IsSmallMedia = await _listener.MatchMedia("(max-width: 991.98px)");
        await this.InvokeAsync(StateHasChanged);
    }

    protected override async Task OnInitializedAsync()
    {
        // Counts attempts: the check after the fifth ping makes cnt 5, so the loop stops without a
        // further delay.
        int cnt = 0;
        // At most five ping attempts, stopping early on any status other than NotFound, which is
        // also the value used when no status came back. The second between attempts is awaited,
        // so the single WebAssembly thread stays free.
        while (true)
        {
            await RefreshPing();
            if (++cnt > 4 || Ping != HttpStatusCode.NotFound)
                break;
            await Task.Delay(1000);
        }

        // The events are subscribed only after the ping loop, so handlers cannot fire before the
        // first ping result is known.
        _navigation.LocationChanged += OnLocationChanged;
        _authState.AuthenticationStateChanged += AuthenticationStateChangedHandler;
        _authSync.SyncedUserUpdated += AuthSyncStateUpdated;
    }

    /// <summary>
    /// The framework calls this after OnInitializedAsync has finished, and again on every parameter
    /// update. Each call feeds the current authentication state through the same handler as the
    /// change event, so UpdateUser also runs here.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (_authState != null)
        {
            AuthenticationStateChangedHandler(_authState.GetAuthenticationStateAsync());
        }
        base.OnParametersSet();
    }

    /// <summary>
    /// Any navigation clears the small-media flag and re-renders, so the user name shows again
    /// until the next resize matches the query.
    /// </summary>
    private async void OnLocationChanged(object? sender, LocationChangedEventArgs args)
    {
        if (IsSmallMedia)
        {
            IsSmallMedia = false;
            await this.InvokeAsync(StateHasChanged);
        }
    }

    private async Task RefreshPing()
    {
        var resultPing = await _apiClient.JsonGetAsync("ping");
        // A response without a status code is recorded as NotFound. The retry loop and DisableAll
        // both treat that value as "API not reachable".
        Ping = resultPing.ResponseStatusCode ?? HttpStatusCode.NotFound;
    }

    /// <summary>
    /// Stores the awaited authentication state, or null when disposing or when the task fails;
    /// failures are logged by their message only. The finally block makes UpdateUser(false) run in
    /// every case, so a null state clears the loaded user there.
    /// </summary>
    private async void AuthenticationStateChangedHandler(Task<AuthenticationState> task)
    {
        try
        {
            AuthenticationState = Disposing ? null : await task;
        }
        catch (Exception e)
        {
            Log.Error(e.Message);
            AuthenticationState = null;
        }
        finally
        {
            UpdateUser(false);
        }
    }

    /// <summary>
    /// A synced-user update forces UpdateUser to refetch the user even when the email is unchanged.
    /// </summary>
    private void AuthSyncStateUpdated(object? sender, EventArgs e)
    {
        UpdateUser(true);
    }
}
