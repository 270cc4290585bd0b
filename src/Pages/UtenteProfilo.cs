#pragma warning disable CS8618

using AutoMapper;
using QuataNia.ModelData;
using JoinWebUI.Components;
using JoinWebUI.Enums;
using JoinWebUI.Extensions;
using JoinWebUI.Models;
using JoinWebUI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Popups;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Security.Claims;
using static JoinWebUI.Components.DataGridCard;
using static JoinWebUI.Shared.JsonOptions;
using static JoinWebUI.Shared.Utils;

namespace JoinWebUI.Pages
{
    /// <summary>
    /// Only users in the "UtenteRegistrato" role can reach the page, and the :guid constraint means
    /// a path segment that is not a GUID does not match this route at all.
    /// </summary>
    [Authorize(Roles = "UtenteRegistrato")]
    [Route("/utenti/{UtenteId:guid}")]
    public class UtenteProfilo : ComponentBase
    {
        /// <summary>
        /// Holds ClaimInfo rows typed as object so the collection can be passed straight to
        /// DataGridCard as IEnumerable&lt;object&gt;. DataType tells the grid the real row type.
        /// GetClaims clears and rebuilds it on every call.
        /// </summary>
        private ObservableCollection<object> _claims = new();
        /// <summary>
        /// Stays empty unless initialization succeeds, so the header shows no breadcrumb after a
        /// parameter error.
        /// </summary>
        private IEnumerable<(string, string)> _breadcrumbs = new List<(string, string)>();
        /// <summary>
        /// Editable clone of JoinUser that the form writes into. Because edits land here and not in
        /// JoinUser, SaveToDB can compare the two to spot an account being switched from enabled to
        /// disabled.
        /// </summary>
        public UtenteModel _model;
        /// <summary>
        /// Shared by all instances of the page; the two entries name ClaimInfo's two properties and
        /// split the grid width 30% / 70%.
        /// </summary>
        private static VisibleColumnsList _claimsColumnsInfo = new()
        {
            new("Descrizione", "Descrizione", "30%"),
            new("Valore", "Valore", "70%")
        };
        /// <summary>
        /// PageHeader renders these three values. Each action resets both flags before it starts,
        /// but the message is only overwritten when a new outcome is set.
        /// </summary>
        private bool _requestSuccess = false;
        private bool _requestError = false;
        private string _requestMessage = "";

        /// <summary>
        /// Its "submit" type makes the Salva button submit the EditForm, which runs validation
        /// first. The cancel and delete attributes use "button" so clicking them never submits the
        /// form.
        /// </summary>
        private Dictionary<string, object> saveAttr = new()
        {
            { "title", "Salva" },
            { "type", "submit" }
        };
        private Dictionary<string, object> cancelAttr = new()
        {
            { "title", "Annulla" },
            { "type", "button" }
        };
        private Dictionary<string, object> deleteAttr = new()
        {
            { "title", "Elimina account" },
            { "type", "button" }
        };
        private bool _editMode = false;

        /// <summary>
        /// Cascaded application user. OnInitializedAsync rejects the page when it is null, has an
        /// empty id, or differs from the route id.
        /// </summary>
        [CascadingParameter(Name = "JoinUser")]
        private UtenteModel? JoinUser { get; set; }
        [Inject] private IAuthSyncService _authSync { get; set; } = null!;
        [Inject] private AuthenticationStateProvider _authState { get; set; } = null!;
        [Inject] private SfDialogService _dialogService { get; set; } = null!;
        [Inject] private NavigationManager _navMan { get; set; } = null!;
        [Inject] private IMapper _mapper { get; set; } = null!;
        [Inject] private JoinWebApiClient _apiClient { get; set; } = null!;
        /// <summary>
        /// Bound from the {UtenteId:guid} route segment and compared with JoinUser.Id during
        /// initialization.
        /// </summary>
        [Parameter] public Guid UtenteId { get; set; }

        /// <summary>
        /// Immutable row shown in the provider grid. A null value is stored as an empty string, so
        /// new ClaimInfo("email", null) gives Valore == "".
        /// </summary>
        public class ClaimInfo
        {
            public ClaimInfo(string descrizione, string? valore)
            {
                Descrizione = descrizione;
                Valore = valore ?? string.Empty;
            }

            public string Descrizione { get; }
            public string Valore { get; }
        }

        /// <summary>
        /// True when JoinUser is null or its DomainManagerInfo is null, empty or whitespace. In
        /// that case the user gets the enable checkbox and the delete button. Otherwise the account
        /// is managed by a customer: enablement is only shown as an icon, and the manager's name is
        /// printed instead.
        /// </summary>
        private bool ShowAdminInputs
        {
            get { return string.IsNullOrWhiteSpace(JoinUser?.DomainManagerInfo); }
        }

        /// <summary>
        /// Exposes the inverse of _model.Disabled so the checkbox reads as "enabled". Ticking it
        /// sets Disabled = false and clearing it sets Disabled = true. It dereferences _model, so
        /// it may only be read once initialization has set the model.
        /// </summary>
        private bool EnabledChecked
        {
            get { return !_model.Disabled; }
            set { _model.Disabled = !value; }
        }

        /// <summary>
        /// Builds the page shell: title, header and a Syncfusion tab strip. Each tab gets its body
        /// from RenderUserTab or RenderProviderTab as its ContentTemplate. The integer sequence
        /// numbers are Blazor's diffing keys and must stay fixed for each source position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "JoinWeb - profilo utente")));
            builder.CloseComponent();

            builder.OpenComponent<PageHeader>(4);
            builder.AddComponentParameter(5, "Title", "Profilo utente");
            builder.AddComponentParameter(6, "ObjectType", "Utente");
            // The header name comes from JoinUser, so unsaved edits in _model do not change it.
            builder.AddComponentParameter(7, "ObjectName", JoinUser?.Email ?? string.Empty);
            builder.AddComponentParameter(8, "Breadcrumbs", _breadcrumbs);
            builder.AddComponentParameter(9, "RequestSuccess", _requestSuccess);
            builder.AddComponentParameter(10, "RequestError", _requestError);
            builder.AddComponentParameter(11, "RequestMessage", _requestMessage);
            builder.CloseComponent();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "mt-4");
            builder.OpenComponent<SfTab>(15);
            builder.AddComponentParameter(16, "ID", "tab");
            builder.AddComponentParameter(17, "HeaderPlacement", HeaderPosition.Top);
            builder.AddComponentParameter(18, "CssClass", "e-fill");
            builder.AddComponentParameter(19, "Height", "100%");
            builder.AddAttribute(20, "ChildContent", (RenderFragment)(tab =>
            {
                tab.OpenComponent<TabItems>(21);
                tab.AddAttribute(22, "ChildContent", (RenderFragment)(items =>
                {
                    items.OpenComponent<TabItem>(23);
                    items.AddAttribute(24, "ChildContent", (RenderFragment)(header =>
                    {
                        header.OpenComponent<TabHeader>(25);
                        header.AddComponentParameter(26, "Text", "Utente Join");
                        header.CloseComponent();
                    }));
                    items.AddAttribute(27, "ContentTemplate", (RenderFragment)RenderUserTab);
                    items.CloseComponent();

                    items.OpenComponent<TabItem>(161);
                    items.AddAttribute(162, "ChildContent", (RenderFragment)(header =>
                    {
                        header.OpenComponent<TabHeader>(163);
                        header.AddComponentParameter(164, "Text", "Da provider");
                        header.CloseComponent();
                    }));
                    items.AddAttribute(165, "ContentTemplate", (RenderFragment)RenderProviderTab);
                    items.CloseComponent();
                }));
                tab.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Removes the padding of any element with class e-card-content while this markup is on
            // the page.
            builder.AddMarkupContent(188, "<style>\r\n    .e-card-content {\r\n        padding: 0px !important;\r\n    }\r\n</style>");
        }

        /// <summary>
        /// Renders the profile form, which has first name, last name, read-only e-mail, enablement,
        /// privacy consent and the action buttons. Validation uses the data annotations on the
        /// model type, with a summary at the top and a message under each text field.
        /// </summary>
        private void RenderUserTab(RenderTreeBuilder builder)
        {
            // After a failed initialization the banner shows and there is no form to edit.
            if (_model == null) return;
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "id", "Join");
            builder.AddAttribute(30, "class", "control-section row");
            builder.AddAttribute(31, "style", "min-height:300px");
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "col my-3");
            builder.AddAttribute(34, "style", "min-width:100%;max-width:100%;height:stretch;min-height:180px");
            builder.OpenComponent<EditForm>(35);
            builder.AddComponentParameter(36, "Model", _model);
            builder.AddComponentParameter(37, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, OnValidSubmitAsync));
            builder.AddAttribute(38, "ChildContent", (RenderFragment<EditContext>)(formContext => form =>
            {
                form.OpenComponent<DataAnnotationsValidator>(39);
                form.CloseComponent();
                form.OpenComponent<ValidationSummary>(41);
                form.CloseComponent();

                form.OpenElement(43, "div");
                form.AddAttribute(44, "class", "mb-4");
                form.OpenElement(45, "table");
                form.AddAttribute(46, "class", "mb-4");
                form.AddAttribute(47, "style", "width:100%;max-width:1200px");
                form.AddMarkupContent(48, "<tr style=\"height:1.5rem\"><th class=\"me-4\" style=\"min-width:80px\"></th><th style=\"width:70%\"></th></tr>");

                form.OpenElement(49, "tr");
                form.AddAttribute(50, "style", "height:3rem");
                form.AddMarkupContent(51, "<td><span class=\"fw-bold\">Nome:</span></td>");
                form.OpenElement(52, "td");
                form.OpenComponent<SfTextBox>(53);
                form.AddComponentParameter(54, "Placeholder", "Nome");
                // ValidateOnInput makes the Syncfusion box validate while the user types, not only
                // when the form is submitted.
                form.AddComponentParameter(55, "ValidateOnInput", true);
                form.AddComponentParameter(56, "FloatLabelType", Syncfusion.Blazor.Inputs.FloatLabelType.Never);
                form.AddComponentParameter(57, "Value", _model.Nome);
                // The ValueChanged callback writes the typed text into _model. ValueExpression
                // tells EditForm which model field this input belongs to, so the ValidationMessage
                // below it shows the matching error.
                form.AddComponentParameter(58, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Nome = value));
                form.AddComponentParameter(59, "ValueExpression", (Expression<Func<string>>)(() => _model.Nome));
                form.CloseComponent();
                form.OpenElement(61, "div");
                form.AddAttribute(62, "class", "text-danger");
                form.OpenComponent<ValidationMessage<string>>(63);
                form.AddComponentParameter(64, "For", (Expression<Func<string>>)(() => _model.Nome));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();
                form.CloseElement();

                form.OpenElement(66, "tr");
                form.AddAttribute(67, "style", "height:3rem");
                form.AddMarkupContent(68, "<td><span class=\"fw-bold\">Cognome:</span></td>");
                form.OpenElement(69, "td");
                form.OpenComponent<SfTextBox>(70);
                form.AddComponentParameter(71, "Placeholder", "Cognome");
                form.AddComponentParameter(72, "ValidateOnInput", true);
                form.AddComponentParameter(73, "FloatLabelType", Syncfusion.Blazor.Inputs.FloatLabelType.Never);
                form.AddComponentParameter(74, "Value", _model.Cognome);
                form.AddComponentParameter(75, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Cognome = value));
                form.AddComponentParameter(76, "ValueExpression", (Expression<Func<string>>)(() => _model.Cognome));
                form.CloseComponent();
                form.OpenElement(78, "div");
                form.AddAttribute(79, "class", "text-danger");
                form.OpenComponent<ValidationMessage<string>>(80);
                form.AddComponentParameter(81, "For", (Expression<Func<string>>)(() => _model.Cognome));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();
                form.CloseElement();

                form.OpenElement(83, "tr");
                form.AddAttribute(84, "style", "height:3rem");
                form.AddMarkupContent(85, "<td><span class=\"fw-bold\">E-mail:</span></td>");
                form.OpenElement(86, "td");
                form.OpenComponent<SfTextBox>(87);
                form.AddComponentParameter(88, "Placeholder", "E-mail");
                form.AddComponentParameter(89, "ValidateOnInput", true);
                form.AddComponentParameter(90, "FloatLabelType", Syncfusion.Blazor.Inputs.FloatLabelType.Never);
                // E-mail is displayed but cannot be edited. GetClaims matches _model.Email against
                // the provider's e-mail claim.
                form.AddComponentParameter(91, "Enabled", false);
                form.AddComponentParameter(92, "Value", _model.Email);
                form.AddComponentParameter(93, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Email = value));
                form.AddComponentParameter(94, "ValueExpression", (Expression<Func<string>>)(() => _model.Email));
                form.CloseComponent();
                form.OpenElement(96, "div");
                form.AddAttribute(97, "class", "text-danger");
                form.OpenComponent<ValidationMessage<string>>(98);
                form.AddComponentParameter(99, "For", (Expression<Func<string>>)(() => _model.Email));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();
                form.CloseElement();

                form.OpenElement(101, "tr");
                form.AddAttribute(102, "style", "height:3rem");
                form.AddMarkupContent(103, "<td><span class=\"fw-bold\">Abilitazione:</span></td>");
                form.OpenElement(104, "td");
                // Three cases: a user without a managing customer gets a checkbox bound through
                // EnabledChecked, a disabled managed account gets a red cross, and an enabled
                // managed account gets a green tick.
                if (_model != null)
                {
                    if (ShowAdminInputs)
                    {
                        form.OpenComponent<SfCheckBox<bool>>(105);
                        form.AddComponentParameter(106, "CssClass", "e-large");
                        form.AddComponentParameter(107, "Checked", EnabledChecked);
                        form.AddComponentParameter(108, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => EnabledChecked = value));
                        form.AddComponentParameter(109, "CheckedExpression", (Expression<Func<bool>>)(() => EnabledChecked));
                        form.CloseComponent();
                    }
                    else if (_model.Disabled)
                    {
                        form.OpenElement(110, "span");
                        form.OpenComponent<SfIcon>(111);
                        form.AddComponentParameter(112, "IconCss", "e-inherit e-icons pe-sm-3 icon-chiudi e-grid-tick color-red");
                        form.CloseComponent();
                        form.CloseElement();
                    }
                    else
                    {
                        form.OpenElement(113, "span");
                        form.OpenComponent<SfIcon>(114);
                        form.AddComponentParameter(115, "IconCss", "e-inherit e-icons pe-sm-3 icon-conferma e-grid-tick color-green");
                        form.CloseComponent();
                        form.CloseElement();
                    }
                }
                form.CloseElement();
                form.CloseElement();

                form.OpenElement(117, "tr");
                form.AddAttribute(118, "style", "height:3rem");
                form.AddMarkupContent(119, "<td><span class=\"fw-bold\">Consenso privacy:</span></td>");
                form.OpenElement(120, "td");
                if (_model != null)
                {
                    // Privacy consent is display-only: a green tick when given, a red cross
                    // otherwise. Nothing in this form changes it.
                    if (_model.PrivacyConsent)
                    {
                        form.OpenElement(121, "span");
                        form.OpenComponent<SfIcon>(122);
                        form.AddComponentParameter(123, "IconCss", "e-inherit e-icons pe-sm-3 icon-conferma e-grid-tick color-green");
                        form.CloseComponent();
                        form.CloseElement();
                    }
                    else
                    {
                        form.OpenElement(124, "span");
                        form.OpenComponent<SfIcon>(125);
                        form.AddComponentParameter(126, "IconCss", "e-inherit e-icons pe-sm-3 icon-chiudi e-grid-tick color-red");
                        form.CloseComponent();
                        form.CloseElement();
                    }
                }
                form.CloseElement();
                form.CloseElement();

                form.OpenElement(128, "tr");
                form.AddAttribute(129, "style", "height:3rem");
                form.OpenElement(130, "td");
                form.AddAttribute(131, "colspan", "2");
                form.AddMarkupContent(132, "<span class=\"fst-italic\">\r\n    L'uso di JoinWeb comporta l'accettazione dell'<a href>informativa privacy</a>.<br>\r\n    Per revocare il consenso al trattamento dei dati personali è necessario eliminare l'account.<br></span>");
                // In the else branch ShowAdminInputs is false, which implies JoinUser is non-null
                // and DomainManagerInfo is not blank. AddContent renders that name as encoded
                // text, not as markup.
                if (ShowAdminInputs)
                {
                    form.AddMarkupContent(133, "<span class=\"fst-italic\">\r\n    Contatta QuataNia per ulteriori informazioni.\r\n</span>");
                }
                else
                {
                    form.OpenElement(134, "span");
                    form.AddAttribute(135, "class", "fst-italic");
                    form.AddMarkupContent(136, "\r\n    Contatta l'amministratore di sistema per ulteriori informazioni.<br><br>\r\n    L'account è gestito dal Cliente '");
                    form.AddContent(137, JoinUser.DomainManagerInfo);
                    form.AddMarkupContent(138, "'.\r\n");
                    form.CloseElement();
                }
                form.CloseElement();
                form.CloseElement();
                form.CloseElement();
                form.CloseElement();

                form.OpenElement(140, "div");
                form.OpenComponent<SfButton>(141);
                form.AddComponentParameter(142, "Content", "Salva");
                form.AddComponentParameter(143, "CssClass", "e-btn-yellow me-2");
                form.AddComponentParameter(144, "IconCss", "e-icons icon-salva");
                form.AddComponentParameter(145, "HtmlAttributes", saveAttr);
                // Saving stays disabled unless the model's PrivacyConsent is exactly true. A null
                // model also disables it.
                form.AddComponentParameter(146, "Disabled", _model?.PrivacyConsent != true);
                form.CloseComponent();
                // The delete button exists only for accounts without a managing customer. Managed
                // users see just Salva and Annulla.
                if (ShowAdminInputs)
                {
                    form.OpenComponent<SfButton>(147);
                    form.AddComponentParameter(148, "Content", "Elimina utente");
                    form.AddComponentParameter(149, "CssClass", "e-btn-red me-2");
                    form.AddComponentParameter(150, "IconCss", "e-icons icon-elimina");
                    form.AddComponentParameter(151, "HtmlAttributes", deleteAttr);
                    form.AddComponentParameter(152, "Disabled", !ShowAdminInputs);
                    form.AddComponentParameter(153, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteAccount));
                    form.CloseComponent();
                }
                form.OpenComponent<SfButton>(154);
                form.AddComponentParameter(155, "Content", "Annulla");
                form.AddComponentParameter(156, "CssClass", "e-btn-blue me-2");
                form.AddComponentParameter(157, "IconCss", "e-icons icon-annulla-azione");
                form.AddComponentParameter(158, "HtmlAttributes", cancelAttr);
                // Cancel goes to the root page without saving. Edits made so far live only in
                // _model.
                form.AddComponentParameter(159, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navMan.NavigateTo("/")));
                form.CloseComponent();
                form.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Shows every claim of the current authentication state in a DataGridCard with new, edit,
        /// delete and download turned off. The refresh button re-runs GetClaims, which clears and
        /// rebuilds _claims.
        /// </summary>
        private void RenderProviderTab(RenderTreeBuilder builder)
        {
            builder.OpenElement(166, "div");
            builder.AddAttribute(167, "id", "Auth0");
            builder.AddAttribute(168, "class", "control-section row");
            builder.AddAttribute(169, "style", "min-height:300px");
            builder.OpenElement(170, "div");
            builder.AddAttribute(171, "class", "col my-3");
            builder.AddAttribute(172, "style", "min-width:100%;max-width:100%;height:stretch;min-height:180px");
            builder.OpenComponent<DataGridCard>(173);
            builder.AddComponentParameter(174, "DataSource", (IEnumerable<object>)_claims);
            builder.AddComponentParameter(175, "DataType", typeof(ClaimInfo));
            builder.AddComponentParameter(176, "ColumnInfo", _claimsColumnsInfo);
            builder.AddComponentParameter(177, "DisableNew", true);
            builder.AddComponentParameter(178, "DisableEdit", true);
            builder.AddComponentParameter(179, "DisableDelete", true);
            builder.AddComponentParameter(180, "DisableDownload", true);
            builder.AddComponentParameter(181, "OnClickRefresh", EventCallback.Factory.Create(this, GetClaims));
            builder.AddComponentParameter(182, "MultiSelect", false);
            builder.AddComponentParameter(183, "ShowCheckbox", false);
            builder.AddComponentParameter(184, "NoRecordsString", "Nessuna informazione trovata");
            builder.AddComponentParameter(185, "MinHeight", "180px");
            builder.AddComponentParameter(186, "Title", "Informazioni fornite dal provider di autenticazione");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Runs once per page instance. A user can only open their own profile: a route id that
        /// differs from JoinUser.Id, for example another user's GUID, sets error #0 instead of
        /// loading anything.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _requestError = false;
            _requestMessage = "";
            _requestSuccess = false;

            if (JoinUser != null && JoinUser.Id != Guid.Empty && JoinUser.Id == UtenteId)
            {
                // The clone is cast back to UtenteModel, and the form edits only this copy.
                _model = (UtenteModel)JoinUser.Clone();
                // The single breadcrumb points back to this same page, built from the user's id
                // string.
                _breadcrumbs = new List<(string, string)>()
                {
                    ("Gestione utente", $"/utenti/{JoinUser.IdString}")
                };
                // Claims are loaded only after _model is set, because GetClaims needs _model.Email
                // for its check.
                await GetClaims();
            }
            else
            {
                _requestError = true;
                _requestMessage = "Errore #0 - Parametri utente";
                // This path returns before StateHasChanged and before GetClaims, so _model stays
                // null and the user tab shows no form.
                return;
            }
            StateHasChanged();
        }

        /// <summary>
        /// Clears the list first, so a refresh never duplicates rows. Rows are added only when
        /// there is a model, the principal has an identity, and the model's e-mail equals the first
        /// "email" claim. Any other case sets error #1 and leaves the grid empty. On success
        /// StateHasChanged runs so the grid redraws, including when the grid's refresh button
        /// triggers the call.
        /// </summary>
        private async Task GetClaims()
        {
            _claims.Clear();
            var authState = await _authState.GetAuthenticationStateAsync();
            var auth0User = authState.User;
            // Takes the first claim of type "email", or an empty string when there is none.
            var auth0mail = auth0User.Claims?.FirstOrDefault(c => c.Type == "email")?.Value ?? string.Empty;

            if (_model != null && auth0User?.Identity != null && _model.Email == auth0mail)
            {
                string? authSrc = null;

                if (auth0User.Claims != null)
                {
                    foreach (var c in auth0User.Claims)
                    {
                        if (c.Type == "sub")
                        {
                            // The part of the subject before the first '|' names the identity
                            // source, lower-cased. For example "google-oauth2|123" gives
                            // "google-oauth2", which maps to "Google". A value with no '|' is used
                            // whole, and an unknown prefix leaves authSrc as it was.
                            var source = c.Value?.Split('|')[0]?.ToLower() ?? string.Empty;
                            switch (source)
                            {
                                case "auth0":
                                    authSrc = "QuataNia";
                                    break;
                                case "google-oauth2":
                                    authSrc = "Google";
                                    break;
                                case "microsoft-oauth2":
                                    authSrc = "Microsoft";
                                    break;
                            }
                        }
                        // Only the standard role claim type URI is relabelled for display. Every
                        // other claim type, "sub" included, appears as its raw type string.
                        var type = c.Type == "http://schemas.microsoft.com/ws/2008/06/identity/claims/role"
                            ? "Ruolo assegnato da Auth0" : c.Type;
                        ClaimInfo ci = new(type, c.Value);
                        _claims.Add(ci);
                    }
                }

                if (authSrc != null)
                {
                    // Added after the loop at index 0, so the source row appears first. It is
                    // omitted when no "sub" claim had a recognized prefix.
                    _claims.Insert(0, new ClaimInfo("Sorgente di autenticazione", authSrc));    
                }
            }
            else
            {
                _requestError = true;
                _requestMessage = "Errore #1 - Claims";
                return;
            }
            StateHasChanged();
        }

        /// <summary>
        /// EditForm calls this only after data-annotation validation passes, because it is wired to
        /// OnValidSubmit.
        /// </summary>
        private async Task OnValidSubmitAsync()
        {
            await SaveToDB();
        }

        /// <summary>
        /// Resets both status flags, then asks for confirmation only when the form turns an enabled
        /// account (JoinUser.Disabled false) into a disabled one. Re-enabling, or saving without
        /// changing enablement, goes straight to the save. Declining the dialog returns without
        /// saving and without setting a new message.
        /// </summary>
        private async Task SaveToDB()
        {
            _requestSuccess = false;
            _requestError = false;

            if (_model.Disabled == true && JoinUser.Disabled == false)
            {
                var confirm = await _dialogService.ConfirmAsync(
                    "Confermi di voler disabilitare la tua utenza JoinWeb? L'utenza potrà essere ripristinata in seguito.",
                    "Conferma disabilitazione");
                if (confirm == false)
                    return;
            }

            // updateExisting: true is passed, so the existing stored user is overwritten. Success
            // or failure only sets the header message shown by PageHeader.
            var result = await _authSync.SaveCurrentUserAsync(_model, updateExisting: true);
            if (result)
            {
                _requestSuccess = true;
                _requestMessage = "Salvataggio completato";
            }
            else
            {
                _requestError = true;
                _requestMessage = "Salvataggio non riuscito";
            }
        }

        /// <summary>
        /// Deletion needs two confirmations. The second dialog is shown only if the first was
        /// accepted, and declining either one stops with nothing sent. On success the user sees an
        /// alert and is then logged out; on failure the header shows an error.
        /// </summary>
        private async Task DeleteAccount()
        {
            _requestSuccess = false;
            _requestError = false;

            if (_model == null)
            {
                _requestError = true;
                _requestMessage = "Impossibile eliminare un account inesistente.";
                return;
            }

            var confirm = await _dialogService.ConfirmAsync(
                    "Eliminare l'utente? ATTENZIONE: Non sarà possibile annullare l'operazione!",
                    "Conferma eliminazione");
            if (confirm == true)
            {
                confirm = await _dialogService.ConfirmAsync("Sei veramente sicuro di voler cancellare il tuo account?",
                    "Conferma eliminazione / 2");
            }
            if (confirm == true)
            {
                var query = new Dictionary<string, string>();
                // The query carries only what is known. With a valid Id and a blank Email it holds
                // just "id", and with both missing it is empty and the DELETE is sent without
                // parameters.
                if (_model.Id != Guid.Empty) query.Add("id", _model.IdString);
                if (!string.IsNullOrWhiteSpace(_model.Email)) query.Add("email", _model.Email);

                // Sends an HTTP DELETE to the "utenti" endpoint with the id/email query. Only
                // Success == true counts as deleted.
                var result = await _apiClient.JsonSendAsync("utenti", HttpMethod.Delete, query);
                if (result.Success == true)
                {
                    await _dialogService.AlertAsync("Eliminazione effettuata.", "Utente eliminato");
                    // After a successful delete the user is sent to logout, because the current
                    // session belongs to an account that no longer exists, and then to the home page.
                    _navMan.NavigateToLogout("authentication/logout", "/");
                }
                else
                {
                    // The message is set, but this method does not call StateHasChanged; the
                    // banner updates when Blazor re-renders after the click handler finishes.
                    _requestError = true;
                    _requestMessage = "Eliminazione non riuscita";
                }
            }
        }
    }
}
