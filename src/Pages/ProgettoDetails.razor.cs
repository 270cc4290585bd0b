/*
 * Shows one project's detail page, for users in the UtenteRegistrato role, with four switchable
 * panels: general information, bill of quantities, spreadsheet and a 3D IFC model viewer.
 * OnInitializedAsync fetches the project and then its parent work through the API client, which
 * fills the title, header and breadcrumbs or sets an error message. The active panel is held in
 * _pageSelected, and the header's hamburger menu changes it. Each card is hidden or shown against
 * that value rather than removed, so the viewer and the bill-of-quantities module stay alive and
 * can pass a GlobalIdPair selection to each other through the page.
 */
#pragma warning disable 1591

namespace JoinWebUI.Pages
{
    #line default
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Net.Http.Json;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.AspNetCore.Components.Authorization;
    using System.Net;
    using System.Net.Http.Headers;
    using System.Text.Json;
    using System.Collections;
    using System.Security.Claims;
    using ModelData;
    using ModelData.Model;
    using ModelData.Dto;
    using ModelData.Enums;
    using Microsoft.AspNetCore.Authorization;
    using Blazored.LocalStorage;
    using Blazored.SessionStorage;
    using JoinWebUI.Components;
    using JoinWebUI.Layout;
    using Syncfusion.Blazor.BarcodeGenerator;
    using AutoMapper;
    using JoinWebUI.Services;
    using global::Microsoft.AspNetCore.Authorization;
    using global::Microsoft.AspNetCore.Components;
    using global::Microsoft.AspNetCore.Components.Forms;
    using global::Microsoft.AspNetCore.Components.Routing;
    using global::Microsoft.AspNetCore.Components.Web;
    using global::Microsoft.AspNetCore.Components.Web.Virtualization;
    using global::Syncfusion.Blazor.Popups;
    #nullable enable
    [global::Microsoft.AspNetCore.Authorization.AuthorizeAttribute(Roles = "UtenteRegistrato")]
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/progetti/{ProgettoId:guid}")]
    public partial class ProgettoDetails : Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the page markup on every render. The integer passed to each builder call is a
        /// sequence number that the renderer uses to match nodes between renders, so each number
        /// must stay fixed for its position.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Sets the browser tab title; until the project loads, _progettoNome is empty and the
            // title reads just "JoinWeb - Progetto ".
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(2, "JoinWeb - Progetto ");
                __builder2.AddContent(3, 
#nullable restore
#line 284 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
             _progettoNome

#line default
#line hidden
#nullable disable
                );
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(4, "\r\n\r\n");
            __builder.OpenComponent<JoinWebUI.Components.PageHeader>(5);
            // Falls back to a generic title while the name is still empty, that is before loading
            // ends or after the project request failed; a successful load always sets at least
            // "[nome sconosciuto]".
            __builder.AddComponentParameter(6, "Title", (object?)(
#nullable restore
#line 288 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                   string.IsNullOrWhiteSpace(_progettoNome) ? "Dettaglio progetto" : _progettoNome

#line default
#line hidden
#nullable disable
            ));
            __builder.AddComponentParameter(7, "ObjectType", (object?)(
#nullable restore
#line 289 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                    "Progetto"

#line default
#line hidden
#nullable disable
            ));
            __builder.AddComponentParameter(8, "ObjectName", (object?)(
#nullable restore
#line 290 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                    _progettoNome

#line default
#line hidden
#nullable disable
            ));
            __builder.AddComponentParameter(9, "Breadcrumbs", (object?)(
#nullable restore
#line 291 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                    _breadcrumbs

#line default
#line hidden
#nullable disable
            ));
            __builder.AddComponentParameter(10, "RequestError", (object?)(
#nullable restore
#line 292 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                    _requestError

#line default
#line hidden
#nullable disable
            ));
            __builder.AddComponentParameter(11, "RequestMessage", (object?)(
#nullable restore
#line 293 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                    _requestErrorMessage

#line default
#line hidden
#nullable disable
            ));
            __builder.AddComponentParameter(12, "ShowRightMenu", (object?)(
#nullable restore
#line 294 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                    true

#line default
#line hidden
#nullable disable
            ));
            // GetElencoElementi is re-evaluated on each render, so the Selected flag of every menu
            // entry follows the current _pageSelected.
            __builder.AddComponentParameter(13, "DataElementsMenu", (object?)(
#nullable restore
#line 295 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                    GetElencoElementi()

#line default
#line hidden
#nullable disable
            ));
            __builder.AddComponentParameter(14, "ShowAggiornaButton", (object?)(
#nullable restore
#line 296 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                    true

#line default
#line hidden
#nullable disable
            ));
            // The same list instance is also cascaded to the panels below under the name
            // "OnInteractWithProjectDetails", so the header and the panels refer to one shared
            // list.
            __builder.AddComponentParameter(15, "InteractWithProjectDetails", (object?)(
#nullable restore
#line 297 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                    OnInteractWithProjectDetails

#line default
#line hidden
#nullable disable
            ));
            // An EventCallback created with this page as receiver re-renders the page once
            // HamburgerItemSelected returns, which makes the new _pageSelected take effect.
            __builder.AddComponentParameter(16, "OnHamburgerItemSelectedMenu", (object?)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Syncfusion.Blazor.SplitButtons.MenuEventArgs>(this, 
#nullable restore
#line 298 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                                                HamburgerItemSelected

#line default
#line hidden
#nullable disable
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(17, "\r\n\r\n");
            // Loading card: it is visible only while _pageSelected is None, and it holds the
            // spinner.
            __builder.OpenComponent<Syncfusion.Blazor.Cards.SfCard>(18);
            __builder.AddComponentParameter(19, "CssClass", (object?)"project-card-info-computo-foglioelettronico");
            __builder.AddComponentParameter(20, "id", (object?)"cardInfo");
            __builder.AddComponentParameter(21, "hidden", (object?)(
#nullable restore
#line 311 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                           _pageSelected != PageNames.None

#line default
#line hidden
#nullable disable
            ));
            __builder.AddAttribute(22, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenElement(23, "div");
                // The spinner's container gets its sized box class only while loading; otherwise
                // "d-none" collapses it.
                __builder2.AddAttribute(24, "class", 
#nullable restore
#line 313 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                   _isDataLoading ? "spinnercontainer" : "d-none"

#line default
#line hidden
#nullable disable
                );
                __builder2.OpenComponent<Syncfusion.Blazor.Spinner.SfSpinner>(25);
                __builder2.AddComponentParameter(26, "Size", (object?)"30");
                __builder2.AddComponentParameter(27, "Type", (object?)
#nullable restore
#line 314 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                    Syncfusion.Blazor.Spinner.SpinnerType.Bootstrap5

#line default
#line hidden
#nullable disable
                );
                __builder2.AddComponentParameter(28, "Label", (object?)"Attendere il caricamento dei dati...");
                __builder2.AddComponentParameter(29, "Visible", (object?)(
#nullable restore
#line 316 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                              _isDataLoading

#line default
#line hidden
#nullable disable
                ));
                // Two-way binding: when the spinner reports a visibility change, the new value is
                // written back into _isDataLoading.
                __builder2.AddComponentParameter(30, "VisibleChanged", (object?)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Boolean>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, 
#nullable restore
#line 316 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                                                                    __value => _isDataLoading = __value, _isDataLoading)));
                __builder2.CloseComponent();
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(31, "\r\n");
            // Wraps the four panel cards in a CascadingValue named "OnInteractWithProjectDetails",
            // so any descendant can receive the shared list by that name.
            __Blazor.JoinWebUI.Pages.ProgettoDetails.TypeInference.CreateCascadingValue_0(__builder, 32, 33, 
#nullable restore
#line 322 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                                  OnInteractWithProjectDetails

#line default
#line hidden
#nullable disable
            , 34, "OnInteractWithProjectDetails", 35, (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<Syncfusion.Blazor.Cards.SfCard>(36);
                __builder2.AddComponentParameter(37, "CssClass", (object?)"project-card-info-computo-foglioelettronico");
                __builder2.AddComponentParameter(38, "id", (object?)"cardInfo");
                // Panels are hidden through the hidden flag instead of being left out of the tree.
                // This keeps each module's state when the user switches tabs, and it keeps the
                // captured references _computo and _3d valid while their panels are not shown.
                __builder2.AddComponentParameter(39, "hidden", (object?)(
#nullable restore
#line 324 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
               _pageSelected != PageNames.Informazioni

#line default
#line hidden
#nullable disable
                ));
                __builder2.AddAttribute(40, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<JoinWebUI.Components.ModuloProgettoInformazioni>(41);
                    __builder3.AddComponentParameter(42, "ProgettoId", (object?)(
#nullable restore
#line 325 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                          ProgettoId

#line default
#line hidden
#nullable disable
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(43, "\r\n    ");
                __builder2.OpenComponent<Syncfusion.Blazor.Cards.SfCard>(44);
                __builder2.AddComponentParameter(45, "CssClass", (object?)"project-card-info-computo-foglioelettronico");
                __builder2.AddComponentParameter(46, "id", (object?)"cardComputo");
                __builder2.AddComponentParameter(47, "hidden", (object?)(
#nullable restore
#line 329 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
               _pageSelected != PageNames.Computo

#line default
#line hidden
#nullable disable
                ));
                __builder2.AddAttribute(48, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<JoinWebUI.Components.ModuloProgettoComputo>(49);
                    __builder3.AddComponentParameter(50, "ProgettoId", (object?)(
#nullable restore
#line 330 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                          ProgettoId

#line default
#line hidden
#nullable disable
                    ));
                    // The bill-of-quantities module calls ShowIn3D with its selection, which
                    // highlights the elements in the viewer and switches to the model panel.
                    __builder3.AddComponentParameter(51, "OnShowIn3D", (object?)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Collections.Generic.List<ModelData.Model.GlobalIdPair>>(this, 
#nullable restore
#line 330 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                                                                    ShowIn3D

#line default
#line hidden
#nullable disable
                    ));
                    // The reference is assigned after the component is rendered, so _computo is
                    // null until the first render has completed; ShowInBoQ depends on it.
                    __builder3.AddComponentReferenceCapture(52, (__value) => {
#nullable restore
#line 330 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                                                                                  _computo = (JoinWebUI.Components.ModuloProgettoComputo)__value;

#line default
#line hidden
#nullable disable
                    }
                    );
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(53, "    \r\n    ");
                __builder2.OpenComponent<Syncfusion.Blazor.Cards.SfCard>(54);
                __builder2.AddComponentParameter(55, "CssClass", (object?)"project-card-info-computo-foglioelettronico");
                __builder2.AddComponentParameter(56, "id", (object?)"cardFoglioElettronico");
                __builder2.AddComponentParameter(57, "hidden", (object?)(
#nullable restore
#line 332 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
               _pageSelected != PageNames.FoglioElettronico

#line default
#line hidden
#nullable disable
                ));
                __builder2.AddAttribute(58, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<JoinWebUI.Components.ModuloProgettoFoglioDiCalcolo>(59);
                    __builder3.AddComponentParameter(60, "ProgettoId", (object?)(
#nullable restore
#line 333 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                          ProgettoId

#line default
#line hidden
#nullable disable
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(61, "\r\n    ");
                __builder2.OpenComponent<Syncfusion.Blazor.Cards.SfCard>(62);
                __builder2.AddComponentParameter(63, "CssClass", (object?)"project-card-ifc");
                __builder2.AddComponentParameter(64, "id", (object?)"cardIfc");
                __builder2.AddComponentParameter(65, "hidden", (object?)(
#nullable restore
#line 335 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
               _pageSelected != PageNames.Modello

#line default
#line hidden
#nullable disable
                ));
                __builder2.AddAttribute(66, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<JoinWebUI.Components.IfcViewerWrapper>(67);
                    __builder3.AddComponentParameter(68, "DivId", (object?)"openBimViewer");
                    __builder3.AddComponentParameter(69, "OperaId", (object?)(
#nullable restore
#line 337 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                        _operaId

#line default
#line hidden
#nullable disable
                    ));
                    __builder3.AddComponentParameter(70, "ProgettoId", (object?)(
#nullable restore
#line 338 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                          ProgettoId

#line default
#line hidden
#nullable disable
                    ));
                    // Visible is true only on the Modello panel, so the viewer learns when it is
                    // actually on screen.
                    __builder3.AddComponentParameter(71, "Visible", (object?)(
#nullable restore
#line 340 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                        IfcVisible

#line default
#line hidden
#nullable disable
                    ));
                    // The viewer calls ShowInBoQ with its selection, which filters the bill of
                    // quantities and switches to the Computo panel.
                    __builder3.AddComponentParameter(72, "OnShowInBoQ", (object?)Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Collections.Generic.List<ModelData.Model.GlobalIdPair>>(this, 
#nullable restore
#line 341 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                                               ShowInBoQ

#line default
#line hidden
#nullable disable
                    ));
                    // Captured the same way as _computo; ShowIn3D calls the viewer through this
                    // reference.
                    __builder3.AddComponentReferenceCapture(73, (__value) => {
#nullable restore
#line 339 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
                        _3d = (JoinWebUI.Components.IfcViewerWrapper)__value;

#line default
#line hidden
#nullable disable
                    }
                    );
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.AddMarkupContent(74, "\r\n\r\n\r\n");
            // The viewer card takes the full width and the height left after 95px for the header,
            // and it scrolls vertically. The :empty rule hides a panel card that has no child
            // nodes.
            __builder.AddMarkupContent(75, "<style>\r\n\r\n    .project-card-ifc {\r\n        width: 100%;\r\n        height: calc(100% - 95px);\r\n        border-radius: 0px !important;\r\n        border: none;\r\n        overflow-y: auto;\r\n    }\r\n\r\n    .project-card-info-computo-foglioelettronico {\r\n        width: 100%;\r\n        height: max-content;\r\n        margin-bottom: 2rem;\r\n        border-radius: 5px !important;\r\n        border: none;\r\n        transform: none\r\n    }\r\n\r\n        .project-card-info-computo-foglioelettronico:empty {\r\n            display: none;\r\n        }\r\n\r\n    .spinnercontainer {\r\n        width: 25rem;\r\n        height: 10rem;\r\n        z-index: 20;\r\n        border-radius: 1px;\r\n        overflow: hidden;\r\n        white-space: nowrap;\r\n        text-overflow: ellipsis;\r\n    }\r\n</style>");
        }
        #pragma warning restore 1998
#nullable restore
#line 209 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
       
    private DateTime _createdUTC;
    /// <summary>
    /// References to the viewer and the bill-of-quantities components, set by the reference
    /// captures in the render tree, used to forward selections between them.
    /// </summary>
    private JoinWebUI.Components.IfcViewerWrapper _3d;
    private JoinWebUI.Components.ModuloProgettoComputo _computo;

    /// <summary>
    /// Filled from the route; the ":guid" constraint means a URL whose last segment is not a GUID
    /// does not reach this page.
    /// </summary>
    [Parameter] public Guid ProgettoId { get; set; }

    private bool IfcVisible
    {
        get
        {
            return _pageSelected == PageNames.Modello;
        }
    }

    /// <summary>
    /// Underlying values run from None = 0 to FoglioElettronico = 4; None shows the loading card
    /// and hides every panel.
    /// </summary>
    public enum PageNames
    {
        None,
        Informazioni,
        Computo,
        Modello,
        FoglioElettronico
    }
    private PageNames _pageSelected = PageNames.Informazioni;
    /// <summary>
    /// Stays an empty sequence until both the project request and the work request succeed.
    /// </summary>
    private IEnumerable<(string @Name, string @Url)> _breadcrumbs = new List<(string @Name, string @Url)>();
    private string _progettoNome = "";
    private Guid _operaId = Guid.Empty;
    private bool _requestError = false;
    private string _requestErrorMessage = "";
    /// <summary>
    /// Shared list of asynchronous bool-to-bool-task delegates, handed both to the header and, by
    /// cascading, to the panels.
    /// </summary>
    public List<Func<bool, Task<bool>>> OnInteractWithProjectDetails { get; set; } = new List<Func<bool, Task<bool>>> { };
    private int ID = 0;

    /// <summary>
    /// Loads the page data in two dependent requests: the project gives the work id, and that id is
    /// needed for the second request. Each failure sets _requestError with a message naming the
    /// step that failed, then stops.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (_pageSelected.Equals(PageNames.None) || _pageSelected.Equals(PageNames.Modello))
        {
            // Il modello verrà scaricato solo quando verrà mostrato, perciò la prima tab visibile sarà invece la tab generale informazioni --> "None" | "Modello"
            _pageSelected = PageNames.Informazioni;
        }

        _requestError = false;
        _requestErrorMessage = "";

        // chiamata al service x chiamate HTTP
        var progettoResult = await _apiClient.JsonGetAsync<ProgettoDto?>("progetti", ProgettoId.ToString(), null);
        // On a failed request, or an answer without a valid opera id, the method returns early.
        // The name, breadcrumbs and opera id keep the values they had before, and the header
        // shows _requestErrorMessage.
        if (!progettoResult.Success || !Guid.TryParse(progettoResult.ResponseContentData?.OperaId, out Guid operaId))
        {
            _requestError = true;
            _requestErrorMessage = "Errore scaricamento dati - progetto";
            return;
        }

        // A missing or whitespace-only project name is shown as "[nome sconosciuto]".
        _progettoNome = string.IsNullOrWhiteSpace(progettoResult.ResponseContentData?.Nome)
            ? "[nome sconosciuto]"
            : progettoResult.ResponseContentData.Nome;

        // OperaId was checked above as a valid GUID string. The parent work id is needed here
        // both for the second request and for the breadcrumb link.
        _operaId = operaId;
        // Runs only after the project request succeeded. If this request fails, _progettoNome and
        // _operaId are already set, so the title and the viewer's OperaId still show the project
        // while the breadcrumbs stay empty.
        var operaResult = await _apiClient.JsonGetAsync<OperaDto?>("opere", _operaId.ToString(), null);
        if (!operaResult.Success)
        {
            _requestError = true;
            _requestErrorMessage = "Errore scaricamento dati - opera";
            return;
        }

        string operaNome = string.IsNullOrWhiteSpace(operaResult.ResponseContentData?.Nome)
            ? "[nome sconosciuto]"
            : operaResult.ResponseContentData.Nome;

        // Breadcrumb trail from the work list down to this project; for a work named "Ponte", the
        // middle entry is ("Ponte", "/opere/" followed by the work GUID).
        _breadcrumbs = new List<(string Name, string Url)>
        {
            ("Opere", "/opere"),
            (operaNome, "/opere/" + _operaId.ToString()),
            (_progettoNome, "/progetti/" + ProgettoId.ToString())
        };

        // Reached only on full success; both early returns leave _isDataLoading as it was.
        _isDataLoading = false;
        Log.Information("Accesso alla pagina di riepilogo dei progetti.");
    }

    /// <summary>
    /// The finally block runs after the try on every render, so _isDataLoading is false when the
    /// method returns, whatever firstRender is.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            if (!firstRender is true)
            {
                _isDataLoading = true;
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex.Message);
        }
        finally
        {
            _isDataLoading = false;
        }
    }

    /// <summary>
    /// Switches the visible panel from the id of the chosen hamburger menu item.
    /// </summary>
    private void HamburgerItemSelected(Syncfusion.Blazor.SplitButtons.MenuEventArgs args)
    {
        try
        {
            // The parse ignores case and also accepts numeric strings: "modello" or "3" both
            // select Modello. If parsing fails, the out parameter receives the default value None,
            // and the loading card is shown in place of the panels.
            Enum.TryParse(args.Item.Id, true, out _pageSelected);
        }
        catch (Exception ex)
        {
            Log.Error(ex.Message);
        }
    }

    /// <summary>
    /// Menu entries as (text, id, icon class, selected) tuples. Each id equals the underlying value
    /// of its PageNames member, 1 to 4. The spreadsheet entry's text is the display label "Foglio
    /// di calcolo", not the enum name.
    /// </summary>
    public IEnumerable<(string Value, int ID, string Icon, bool Selected)> GetElencoElementi()
    {
        yield return (PageNames.Informazioni.ToString(), 1, "e-icons icon-progetto", _pageSelected == PageNames.Informazioni);
        yield return (PageNames.Computo.ToString(), 2, "e-icons icon-computo", _pageSelected == PageNames.Computo);
        yield return (PageNames.Modello.ToString(), 3, "e-icons icon-modello-ifc", _pageSelected == PageNames.Modello);
        yield return ("Foglio di calcolo", 4, "e-icons icon-import-excel", _pageSelected == PageNames.FoglioElettronico);
    }

    /// <summary>
    /// Starts true, so the spinner is shown from the first render until loading ends.
    /// </summary>
    private volatile bool _isDataLoading = true;

    /// <summary>
    /// Applies the 3D selection as a filter in the bill of quantities, then shows that panel. The
    /// panel changes only if the filter call completed.
    /// </summary>
    public async Task ShowInBoQ(List<GlobalIdPair> selection)
    {
        try
        {
            await _computo.OnFilterAggregatoShow(selection);
            _pageSelected = PageNames.Computo;
        }
        catch (Exception ex)
        {
            Log.Error($"Errore nell'invocazione dell'Event Callback su Computo, dettaglio: {ex.Message}.");
            // After logging, the exception is thrown again, so it reaches the EventCallback
            // invocation that called this method.
            throw;
        }
    }

    /// <summary>
    /// Highlights the selected elements in the viewer, then switches to the model panel; as in
    /// ShowInBoQ, the switch happens only if the highlight call completed.
    /// </summary>
    public async Task ShowIn3D(List<GlobalIdPair> selection)
    {
        try
        {
            await _3d.HighlightByGlobalIDs(selection);
            _pageSelected = PageNames.Modello;
        }
        catch (Exception ex)
        {
            Log.Error($"Errore nell'invocazione dell'Event Callback su modello 3D, dettaglio: {ex.Message}.");
            throw;
        }
    }

#nullable restore
#line default
#line hidden
#nullable disable
        /// <summary>
        /// These services are injected before OnInitializedAsync runs; "= default!" only satisfies
        /// the nullable checks until injection.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private JoinWebUI.Utilities.Log Log { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private ILocalStorageService LocalStorage { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private ISessionStorageService SessionStorage { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private SfDialogService _dialogService { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private Microsoft.Extensions.Configuration.IConfiguration _configuration { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private NavigationManager _navigation { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private IMapper _mapper { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private JoinWebUI.Services.JoinWebApiClient _apiClient { get; set; } = default!;
    }
}
namespace __Blazor.JoinWebUI.Pages.ProgettoDetails
{
    #line hidden
    /// <summary>
    /// Holds a generic helper, so the CascadingValue type argument is taken from the argument
    /// passed in rather than written out at the call site.
    /// </summary>
    internal static class TypeInference
    {
#nullable restore
        #nullable disable
        /// <summary>
        /// Opens a CascadingValue&lt;T&gt; with the given Value, Name and child content, using the
        /// caller's sequence numbers. Here T is the List of Func&lt;bool, Task&lt;bool&gt;&gt;
        /// passed as OnInteractWithProjectDetails.
        /// </summary>
        public static void CreateCascadingValue_0<T>(
#nullable restore
#line 1 "/src/JoinWebUI/Pages/ProgettoDetails.razor"
this Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, T __arg0, int __seq1, global::System.String __arg1, int __seq2, global::Microsoft.AspNetCore.Components.RenderFragment __arg2)
        {
            __builder.OpenComponent<Microsoft.AspNetCore.Components.CascadingValue<T>>(seq);
            __builder.AddComponentParameter(__seq0, "Value", __arg0);
            __builder.AddComponentParameter(__seq1, "Name", __arg1);
            __builder.AddComponentParameter(__seq2, "ChildContent", __arg2);
            __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
