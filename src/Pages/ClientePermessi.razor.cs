/*
 * Loads one client's organisation and permissions from the web API and lets the user view and edit
 * them in two tabs. OnInitializedAsync fetches the client, then GetAuxDataSoggetti builds two
 * in-memory trees: subjects (client teams, plus settori → opere → user groups) and objects
 * (cliente → settori → opere → progetti); GetPermessi loads the flat permission list. When a tree
 * grid binds or a row is selected, the PermessiTreeNode trees on the right are rebuilt from that
 * list. One tab shows where a subject has roles, the other which subjects have roles on an object,
 * marking roles as explicit or inherited. Edits, deletes, the user filter and window resizes
 * update this shared state and redraw.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using BlazorPro.BlazorSize;
using JoinWebUI.Components;
using JoinWebUI.Models;
using JoinWebUI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Notifications;
using Syncfusion.Blazor.Layouts;
using Syncfusion.Blazor.TreeGrid;
using Syncfusion.Blazor.Navigations;

namespace JoinWebUI.Pages
{
    /// <summary>
    /// The guid constraint means only a well-formed GUID in the path reaches this page; the value
    /// is bound to ClienteId.
    /// </summary>
    [Route("/clienti/{ClienteId:guid}/permessi")]
    [Authorize(Roles = "UtenteRegistrato")]
    public class ClientePermessi : ComponentBase, IDisposable
    {
        /// <summary>
        /// Bound from the route; used for the client fetch and to build the breadcrumb URLs.
        /// </summary>
        [Parameter] public Guid ClienteId { get; set; }

        // Line of breadcrumbs at the top of the page
        IEnumerable<(string Title, string Url)> _breadcrumbs = new List<(string Title, string Url)>();

        // Error message at the top of the page
        bool _requestError = false;
        /// <summary>
        /// Set with a numbered code (#0 to #7) by whichever API call fails first; loading stops at
        /// that point and PageHeader shows the message.
        /// </summary>
        string _requestErrorMessage = "";

        // Cliente dei soggetti e degli oggetti da visualizzare
        private ClienteModel _cliente = new ClienteModel();

        // Tutti i Settori, Opere, Progetti, Teams e GruppiUtenti del _cliente
        private List<SettoreModel> _settoriAll = new List<SettoreModel>();
        /// <summary>
        /// Flat lists filled by GetAuxDataSoggetti and passed to the permission editor; every call
        /// empties them and fills them again. _teamsAll gets only the client-level teams, not teams
        /// found inside groups, while _gruppiAll gets every group even when the user filter leaves
        /// it out of the subject tree.
        /// </summary>
        private List<OperaModel> _opereAll = new List<OperaModel>();
        private List<ProgettoModel> _progettiAll = new List<ProgettoModel>();
        private List<TeamModel> _teamsAll = new List<TeamModel>();
        private List<GruppoUtentiModel> _gruppiAll = new List<GruppoUtentiModel>();

        // Tutti i ruoli
        private List<RuoloModel> _ruoli = new List<RuoloModel>();

        // Tutti i permessi del _cliente
        private List<PermessoModel> _permessi = new List<PermessoModel>();

        private List<UtenteModel> _utenti = new List<UtenteModel>();

        // Albero di tutti i soggetti
        private ObservableCollection<EntitaPermessiModel> _soggettiTopLevel = new ObservableCollection<EntitaPermessiModel>();

        // Soggetto selezionato (è uno dei _soggettiTopLevel da cui discendono i "Children")
        private EntitaPermessiModel? _selectedSoggetto = null;

        /// <summary>
        /// Right-hand data of the subjects tab: holds at most one root, the selected subject with a
        /// child node per object that carries roles, starting from _cliente.
        /// </summary>
        private ObservableCollection<PermessiTreeNode> _permessiSoggetto = new ObservableCollection<PermessiTreeNode>();

        /// <summary>
        /// Rows currently selected in the subject-permissions grid; replaced wholesale from the
        /// grid on every row selection and emptied whenever the left selection changes.
        /// </summary>
        private List<PermessiTreeNode> _selectedPermessiSoggetto = new List<PermessiTreeNode>();

        //Elementi per gestione tab Oggetti

        //Lista oggetti da visualizzare
        private ObservableCollection<EntitaPermessiModel> _oggettiTopLevel = new ObservableCollection<EntitaPermessiModel>();

        // Elenco completo degli oggetti; serve per recupero degli antenati
        private List<EntitaPermessiModel> _oggettiAll = new List<EntitaPermessiModel>();

        // Oggetto selezionato (è uno dei _oggettiTopLevel da cui discendono i "Children")
        private EntitaPermessiModel? _selectedOggetto = null;

        /// <summary>
        /// Right-hand data of the objects tab: one root per top-level subject whose tree holds any
        /// role on the selected object.
        /// </summary>
        private ObservableCollection<PermessiTreeNode> _permessiOggetto = new ObservableCollection<PermessiTreeNode>();

        /// <summary>
        /// Rows selected in the object-permissions grid; the Edit and Delete button states for that
        /// tab are computed from this list.
        /// </summary>
        private List<PermessiTreeNode> _selectedPermessiOggetto = new List<PermessiTreeNode>();

        // Handles to treegrid objects
        private SfTreeGrid<EntitaPermessiModel>? _treeGridSoggetti;
        /// <summary>
        /// Filled by AddComponentReferenceCapture during rendering, so they stay null until the
        /// grids have rendered once; the selection handlers dereference them when called with null
        /// args.
        /// </summary>
        private SfTreeGrid<PermessiTreeNode>? _treeGridPermessiSoggetto;
        private SfTreeGrid<EntitaPermessiModel>? _treeGridOggetti;
        private SfTreeGrid<PermessiTreeNode>? _treeGridPermessiOggetto;
        private SfTab? _tabs;
        private SfTextBox? _userBox;

        // Widths of the grid panes
        private int _leftWidth;
        /// <summary>
        /// Pixel widths of the left and right panes, set by ComputeGridWidth on load and on every
        /// window resize.
        /// </summary>
        private int _rightWidth;

        // UI disabled logic for permission buttons
        private bool DisableNewPermessoSoggetto
        {
            get
            {
                // Also used to disable the Refresh button of the subject-permissions card, since
                // there is nothing to rebuild without a selected subject.
                return (_selectedSoggetto == null);
            }
        }
        private bool DisableEditPermessoSoggetto
        {
            get
            {
                // Editing needs exactly one selected row; a null list also disables the button,
                // because the lifted comparison null != 1 is true.
                return (_selectedPermessiSoggetto?.Count() != 1);
            }
        }
        private bool DisableDeletePermessoSoggetto
        {
            get
            {
                // Delete stays enabled as soon as one or more rows are selected.
                return (_selectedPermessiSoggetto?.Count() == 0);
            }
        }

        private bool DisableNewPermessoOggetto
        {
            get
            {
                return (_selectedOggetto == null);
            }
        }
        private bool DisableEditPermessoOggetto
        {
            get
            {
                // In the objects tab, Edit needs exactly one selected row, and that row's subject
                // Type must be "GruppoUtentiModel" or "TeamModel". Selecting a single Settore row
                // therefore leaves Edit disabled.
                return (_selectedPermessiOggetto?.Count() != 1 || _selectedPermessiOggetto?.Count(x=>x.Soggetto.Type == "GruppoUtentiModel" || x.Soggetto.Type == "TeamModel") != 1);
            }
        }
        private bool DisableDeletePermessoOggetto
        {
            get
            {
                // Delete is disabled when nothing is selected or when any selected row's subject
                // is neither a group nor a team. For example, a team row together with a settore
                // row disables it.
                return (_selectedPermessiOggetto?.Count() == 0 || _selectedPermessiOggetto?.Count(x => x.Soggetto.Type != "GruppoUtentiModel" && x.Soggetto.Type != "TeamModel") > 0);
            }
        }
        /// <summary>
        /// Drives the IsVisible parameter of FindUserDialog; SearchUsers sets it, and both dialog
        /// callbacks clear it.
        /// </summary>
        bool _showUserSearch = false;

        // Permission editor pane control
        PermessiTreeNode? _editingTreeNode = null;
        /// <summary>
        /// Node handed to AddEditPermesso as PreSelectedTreeNode; it is either a fresh node from a
        /// New click or the single selected row from an Edit click.
        /// </summary>
        bool _showEditor = false;

        // Needed injected services
        [Inject] IJSRuntime _jsRuntime { get; set; } = null!;
        /// <summary>
        /// Raises OnResized on browser window resizes; subscribed in OnAfterRender on the first
        /// render and unsubscribed in Dispose.
        /// </summary>
        [Inject] IResizeListener _listener { get; set; } = null!;
        [Inject] IMapper _mapper { get; set; } = null!;
        [Inject] JoinWebApiClient _apiClient { get; set; } = null!;
        [Inject] NavigationManager _navigation { get; set; } = null!;

        string LeftWidth
        {
            // For example, a _leftWidth of 396 gives "396px".
            get => _leftWidth.ToString() + "px";
        }
        string RightWidth
        {
            get => _rightWidth.ToString() + "px";
        }

        // Page layout
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The integers are Blazor sequence numbers that the renderer uses to diff frames; each
            // number identifies a fixed call site. Nested RenderFragment lambdas get their own
            // builder, so their numbering restarts at 0.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "JoinWeb - Gestione permessi")));
            builder.CloseComponent();

            builder.OpenComponent<PageHeader>(3);
            builder.AddAttribute(4, "Title", "Gestione permessi");
            builder.AddAttribute(5, "Breadcrumbs", _breadcrumbs);
            // Error flag and message are re-read on every render, so a failure set during loading
            // appears on the next render.
            builder.AddAttribute(6, "RequestError", _requestError);
            builder.AddAttribute(7, "RequestMessage", _requestErrorMessage);
            builder.CloseComponent();

            // Filtro per utente
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "mb-4 d-flex justify-content-between align-items-center");
            builder.AddAttribute(10, "style", "max-width:1280px ");
            builder.AddAttribute(11, "id", "mainDiv");

            builder.OpenComponent<SfIcon>(12);
            builder.AddAttribute(13, "IconCss", "e-inherit e-icons e-normal-icon pe-sm-3 icon-filtri");
            builder.CloseComponent();

            builder.OpenComponent<SfTextBox>(14);
            builder.AddAttribute(15, "CssClass", "e-input me-1");
            builder.AddAttribute(16, "Placeholder", "Filtra per utente");
            builder.AddAttribute(17, "FloatLabelType", FloatLabelType.Never);
            // Read-only, so its text changes only through ClearUser and OnUserDialogOk, which
            // write _userBox.Value.
            builder.AddAttribute(18, "Readonly", true);
            // Captures the textbox so the handlers can set its Value directly.
            builder.AddComponentReferenceCapture(19, value => _userBox = (SfTextBox)value);
            builder.CloseComponent();

            builder.OpenComponent<SfButton>(20);
            builder.AddAttribute(21, "CssClass", "e-btn-blue mx-1");
            builder.AddAttribute(22, "IconCss", "e-icons icon-chiudi ");
            builder.AddAttribute(23, "IconPosition", Syncfusion.Blazor.Buttons.IconPosition.Left);
            // Clear button: empties the filter and reloads the full subject tree.
            builder.AddAttribute(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearUser));
            builder.CloseComponent();

            builder.OpenComponent<SfButton>(25);
            builder.AddAttribute(26, "CssClass", "e-btn-blue mx-1");
            builder.AddAttribute(27, "IconCss", "e-icons icon-trova ");
            builder.AddAttribute(28, "IconPosition", Syncfusion.Blazor.Buttons.IconPosition.Left);
            // Search button: opens FindUserDialog; a confirmed choice then filters the subject
            // tree to that user.
            builder.AddAttribute(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchUsers));
            builder.CloseComponent();

            builder.CloseElement();

            // Tabs: visualizzazione per soggetti e per oggetti
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "style", "height:stretch");
            // Its SelectedItem index (0 for subjects, 1 for objects) is read by OnEditOk and
            // RefreshTab to decide which tab to rebuild.
            builder.OpenComponent<SfTab>(32);
            builder.AddAttribute(33, "ID", "tab");
            builder.AddAttribute(34, "HeaderPlacement", HeaderPosition.Top);
            builder.AddAttribute(35, "CssClass", "e-fill");
            builder.AddAttribute(36, "Height", "100%");
            builder.AddAttribute(37, "ChildContent", (RenderFragment)(tab =>
            {
                tab.OpenComponent<TabItems>(0);
                tab.AddAttribute(1, "ChildContent", (RenderFragment)(items =>
                {
                    items.OpenComponent<TabItem>(0);
                    items.AddAttribute(1, "ChildContent", (RenderFragment)(header =>
                    {
                        header.OpenComponent<TabHeader>(0);
                        header.AddAttribute(1, "Text", "Vis. per Soggetti");
                        header.CloseComponent();
                    }));
                    // The two tabs' bodies are method groups cast to RenderFragment, each with its
                    // own sequence numbering.
                    items.AddAttribute(2, "ContentTemplate", (RenderFragment)RenderSoggettiTab);
                    items.CloseComponent();

                    items.OpenComponent<TabItem>(3);
                    items.AddAttribute(4, "ChildContent", (RenderFragment)(header =>
                    {
                        header.OpenComponent<TabHeader>(0);
                        header.AddAttribute(1, "Text", "Vis. per Oggetti");
                        header.CloseComponent();
                    }));
                    items.AddAttribute(5, "ContentTemplate", (RenderFragment)RenderOggettiTab);
                    items.CloseComponent();
                }));
                tab.CloseComponent();
            }));
            // Captured so OnEditOk and RefreshTab can read which tab is selected.
            builder.AddComponentReferenceCapture(38, value => _tabs = (SfTab)value);
            builder.CloseComponent();
            builder.CloseElement();

            // Dialogs
            builder.OpenComponent<FindUserDialog>(39);
            // Shown while _showUserSearch is true; OK returns the chosen UtenteModel to
            // OnUserDialogOk.
            builder.AddAttribute(40, "IsVisible", _showUserSearch);
            builder.AddAttribute(41, "OkCallback", EventCallback.Factory.Create<UtenteModel>(this, OnUserDialogOk));
            builder.AddAttribute(42, "CancelCallback", EventCallback.Factory.Create(this, OnUserDialogCancel));
            builder.CloseComponent();

            // The permission editor gets every entity list plus the current permissions; its OK
            // callback returns the saved PermessoModel, which OnEditOk merges into _permessi.
            builder.OpenComponent<AddEditPermesso>(43);
            builder.AddAttribute(44, "OkCallback", EventCallback.Factory.Create<PermessoModel>(this, OnEditOk));
            builder.AddAttribute(45, "CancelCallback", EventCallback.Factory.Create(this, OnEditCancel));
            builder.AddAttribute(46, "IsVisible", _showEditor);
            builder.AddAttribute(47, "Cliente", _cliente);
            builder.AddAttribute(48, "Settori", _settoriAll);
            builder.AddAttribute(49, "Opere", _opereAll);
            builder.AddAttribute(50, "Progetti", _progettiAll);
            builder.AddAttribute(51, "Teams", _teamsAll);
            builder.AddAttribute(52, "Gruppi", _gruppiAll);
            builder.AddAttribute(53, "Ruoli", _ruoli);
            builder.AddAttribute(54, "Permessi", _permessi);
            // Null until New or Edit is clicked; after that it keeps the last node even while the
            // dialog is hidden.
            builder.AddAttribute(55, "PreSelectedTreeNode", _editingTreeNode);
            builder.CloseComponent();
        }

        // Tab "Vis. per Soggetti": soggetti a sinistra, permessi del soggetto a destra
        private void RenderSoggettiTab(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "oggetti");
            builder.AddAttribute(2, "class", "control-section row");
            builder.AddAttribute(3, "style", "height:stretch");

            builder.OpenComponent<GenericCard>(4);
            builder.AddAttribute(5, "Title", "Soggetti di permesso");
            builder.AddAttribute(6, "HideNew", true);
            builder.AddAttribute(7, "HideEdit", true);
            builder.AddAttribute(8, "HideDelete", true);
            // Refresh in the subjects card reloads all entities from the server; _permessi is left
            // as it is.
            builder.AddAttribute(9, "OnClickRefresh", EventCallback.Factory.Create(this, OnClickSoggettiRefresh));
            builder.AddAttribute(10, "Content", (RenderFragment)(content =>
            {
                content.OpenComponent<SfTreeGrid<EntitaPermessiModel>>(0);
                // Rows come from _soggettiTopLevel and nest via SoggettiChildren: settori → opere
                // → groups. Teams are given no SoggettiChildren here, so they appear as leaves,
                // and their users show only inside the Nome template.
                content.AddAttribute(1, "DataSource", _soggettiTopLevel);
                content.AddAttribute(2, "ChildMapping", "SoggettiChildren");
                content.AddAttribute(3, "TreeColumnIndex", 0);
                content.AddAttribute(4, "AllowPaging", false);
                content.AddAttribute(5, "AllowSelection", true);
                content.AddAttribute(6, "Width", "100%");
                content.AddAttribute(7, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<TreeGridSelectionSettings>(0);
                    // Single-row selection, so _selectedSoggetto is always one subject or none.
                    grid.AddAttribute(1, "Type", SelectionType.Single);
                    grid.AddAttribute(2, "Mode", Syncfusion.Blazor.Grids.SelectionMode.Row);
                    grid.CloseComponent();

                    grid.OpenComponent<TreeGridEvents<EntitaPermessiModel>>(3);
                    grid.AddAttribute(4, "RowSelected", EventCallback.Factory.Create<RowSelectEventArgs<EntitaPermessiModel>>(this, OnSelectedSoggettiChanged));
                    // After each data bind the right-hand tree is rebuilt from whatever row the
                    // grid still reports as selected.
                    grid.AddAttribute(5, "OnDataBound", EventCallback.Factory.Create<BeforeDataBoundArgs<EntitaPermessiModel>>(this, OnDataBoundSoggetti));
                    grid.CloseComponent();

                    grid.OpenComponent<TreeGridColumns>(6);
                    grid.AddAttribute(7, "ChildContent", (RenderFragment)(columns =>
                    {
                        columns.OpenComponent<TreeGridColumn>(0);
                        columns.AddAttribute(1, "HeaderText", "Nome");
                        columns.AddAttribute(2, "Width", "70%");
                        columns.AddAttribute(3, "AllowEditing", false);
                        // Templated column, because the Nome cell lists member users and teams
                        // under the subject and italicises navigational subjects.
                        columns.AddAttribute(4, "Template", SoggettoInfoTemplate(context => context as EntitaPermessiModel));
                        columns.CloseComponent();

                        columns.OpenComponent<TreeGridColumn>(5);
                        columns.AddAttribute(6, "HeaderText", "Tipo");
                        columns.AddAttribute(7, "Width", "30%");
                        columns.AddAttribute(8, "AllowEditing", false);
                        columns.AddAttribute(9, "Template", TypeDescriptionTemplate(context => context as EntitaPermessiModel));
                        columns.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                content.AddComponentReferenceCapture(8, value => _treeGridSoggetti = (SfTreeGrid<EntitaPermessiModel>)value);
                content.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<GenericCard>(11);
            builder.AddAttribute(12, "Title", "Oggetti su cui il soggetto selezionato ha permessi");
            // These flags are evaluated on each render, so the buttons follow the latest selection
            // after StateHasChanged.
            builder.AddAttribute(13, "DisableNew", DisableNewPermessoSoggetto);
            builder.AddAttribute(14, "OnClickNew", EventCallback.Factory.Create(this, OnClickPermessiSoggettoNew));
            builder.AddAttribute(15, "DisableEdit", DisableEditPermessoSoggetto);
            builder.AddAttribute(16, "OnClickEdit", EventCallback.Factory.Create(this, OnClickPermessiSoggettoEdit));
            builder.AddAttribute(17, "DisableDelete", DisableDeletePermessoSoggetto);
            builder.AddAttribute(18, "OnClickDelete", EventCallback.Factory.Create(this, OnClickPermessiSoggettoDelete));
            builder.AddAttribute(19, "DisableRefresh", DisableNewPermessoSoggetto);
            builder.AddAttribute(20, "OnClickRefresh", EventCallback.Factory.Create(this, OnClickPermessiSoggettoRefresh));
            builder.AddAttribute(21, "Content", (RenderFragment)(content =>
            {
                content.OpenComponent<SfTreeGrid<PermessiTreeNode>>(0);
                // Right grid nests PermessiTreeNode.Children, which follow the object hierarchy
                // below the client.
                content.AddAttribute(1, "DataSource", _permessiSoggetto);
                content.AddAttribute(2, "ChildMapping", "Children");
                content.AddAttribute(3, "TreeColumnIndex", 0);
                content.AddAttribute(4, "AllowPaging", false);
                content.AddAttribute(5, "AllowSelection", true);
                content.AddAttribute(6, "Width", "100%");
                content.AddAttribute(7, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<TreeGridSelectionSettings>(0);
                    // Multiple selection here is what lets Delete be enabled with several rows,
                    // while Edit still needs exactly one.
                    grid.AddAttribute(1, "Type", SelectionType.Multiple);
                    grid.AddAttribute(2, "Mode", Syncfusion.Blazor.Grids.SelectionMode.Row);
                    grid.CloseComponent();

                    grid.OpenComponent<TreeGridEvents<PermessiTreeNode>>(3);
                    grid.AddAttribute(4, "RowSelected", EventCallback.Factory.Create<RowSelectEventArgs<PermessiTreeNode>>(this, OnSelectedPermessiSoggettoChanged));
                    grid.CloseComponent();

                    grid.OpenComponent<TreeGridColumns>(5);
                    grid.AddAttribute(6, "ChildContent", (RenderFragment)(columns =>
                    {
                        columns.OpenComponent<TreeGridColumn>(0);
                        // Dotted field path: the grid reads node.Oggetto.Info for display.
                        columns.AddAttribute(1, "Field", "Oggetto.Info");
                        columns.AddAttribute(2, "HeaderText", "Nome");
                        columns.AddAttribute(3, "Width", "45%");
                        columns.AddAttribute(4, "AllowEditing", false);
                        columns.CloseComponent();

                        columns.OpenComponent<TreeGridColumn>(5);
                        columns.AddAttribute(6, "Field", "Oggetto.TypeDescription");
                        columns.AddAttribute(7, "HeaderText", "Tipo");
                        columns.AddAttribute(8, "Width", "15%");
                        columns.AddAttribute(9, "AllowEditing", false);
                        columns.CloseComponent();

                        // One tick column per visible role, in _ruoli order. _ruoli starts empty,
                        // so these columns appear only after loading. Each iteration reuses
                        // sequence numbers 10–14, which Blazor accepts for loop bodies.
                        foreach (var ruolo in _ruoli)
                        {
                            columns.OpenComponent<TreeGridColumn>(10);
                            columns.AddAttribute(11, "HeaderText", ruolo.Name);
                            columns.AddAttribute(12, "Width", "8%");
                            columns.AddAttribute(13, "AllowEditing", false);
                            // true wraps the tick in a div in this tab; the objects tab passes
                            // false.
                            columns.AddAttribute(14, "Template", RuoloTemplate(ruolo, true));
                            columns.CloseComponent();
                        }
                    }));
                    grid.CloseComponent();
                }));
                // Sequence 8 here because 0–7 are taken by the attributes above.
                content.AddComponentReferenceCapture(8, value => _treeGridPermessiSoggetto = (SfTreeGrid<PermessiTreeNode>)value);
                content.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        // Tab "Vis. per Oggetti": oggetti a sinistra, soggetti con permessi sull'oggetto a destra
        private void RenderOggettiTab(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "oggetti");
            builder.AddAttribute(2, "class", "control-section row");
            builder.AddAttribute(3, "style", "height:stretch");

            builder.OpenComponent<GenericCard>(4);
            builder.AddAttribute(5, "Title", "Oggetti di permesso");
            builder.AddAttribute(6, "HideNew", true);
            builder.AddAttribute(7, "HideEdit", true);
            builder.AddAttribute(8, "HideDelete", true);
            builder.AddAttribute(9, "OnClickRefresh", EventCallback.Factory.Create(this, OnClickOggettiRefresh));
            builder.AddAttribute(10, "Content", (RenderFragment)(content =>
            {
                content.OpenComponent<SfTreeGrid<EntitaPermessiModel>>(0);
                content.AddAttribute(1, "DataSource", _oggettiTopLevel);
                // Object rows nest via OggettiChildren: cliente → settori → opere → progetti, with
                // progetti as leaves.
                content.AddAttribute(2, "ChildMapping", "OggettiChildren");
                content.AddAttribute(3, "TreeColumnIndex", 0);
                content.AddAttribute(4, "AllowPaging", false);
                content.AddAttribute(5, "AllowSelection", true);
                content.AddAttribute(6, "Width", "100%");
                // This tab also sets Height, which shifts ChildContent to 8 and the reference
                // capture to 9.
                content.AddAttribute(7, "Height", "100%");
                content.AddAttribute(8, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<TreeGridSelectionSettings>(0);
                    grid.AddAttribute(1, "Type", SelectionType.Single);
                    grid.AddAttribute(2, "Mode", Syncfusion.Blazor.Grids.SelectionMode.Row);
                    grid.CloseComponent();

                    grid.OpenComponent<TreeGridEvents<EntitaPermessiModel>>(3);
                    grid.AddAttribute(4, "RowSelected", EventCallback.Factory.Create<RowSelectEventArgs<EntitaPermessiModel>>(this, OnSelectedOggettiChanged));
                    grid.AddAttribute(5, "OnDataBound", EventCallback.Factory.Create<BeforeDataBoundArgs<EntitaPermessiModel>>(this, OnDataBoundOggetti));
                    grid.CloseComponent();

                    grid.OpenComponent<TreeGridColumns>(6);
                    grid.AddAttribute(7, "ChildContent", (RenderFragment)(columns =>
                    {
                        columns.OpenComponent<TreeGridColumn>(0);
                        columns.AddAttribute(1, "Field", "Info");
                        columns.AddAttribute(2, "HeaderText", "Nome");
                        columns.AddAttribute(3, "Width", "70%");
                        columns.AddAttribute(4, "AllowEditing", false);
                        columns.CloseComponent();

                        columns.OpenComponent<TreeGridColumn>(5);
                        columns.AddAttribute(6, "Field", "TypeDescription");
                        columns.AddAttribute(7, "HeaderText", "Tipo");
                        columns.AddAttribute(8, "Width", "30%");
                        columns.AddAttribute(9, "AllowEditing", false);
                        columns.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                // Captured so OnSelectedOggettiChanged can ask for the selected record when called
                // without event args.
                content.AddComponentReferenceCapture(9, value => _treeGridOggetti = (SfTreeGrid<EntitaPermessiModel>)value);
                content.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<GenericCard>(11);
            builder.AddAttribute(12, "Title", "Soggetti con permessi sull'oggetto selezionato");
            builder.AddAttribute(13, "DisableNew", DisableNewPermessoOggetto);
            builder.AddAttribute(14, "OnClickNew", EventCallback.Factory.Create(this, OnClickPermessiOggettoNew));
            builder.AddAttribute(15, "DisableEdit", DisableEditPermessoOggetto);
            builder.AddAttribute(16, "OnClickEdit", EventCallback.Factory.Create(this, OnClickPermessiOggettoEdit));
            builder.AddAttribute(17, "DisableDelete", DisableDeletePermessoOggetto);
            builder.AddAttribute(18, "OnClickDelete", EventCallback.Factory.Create(this, OnClickPermessiOggettoDelete));
            builder.AddAttribute(19, "DisableRefresh", DisableNewPermessoOggetto);
            builder.AddAttribute(20, "OnClickRefresh", EventCallback.Factory.Create(this, OnClickPermessiOggettoRefresh));
            builder.AddAttribute(21, "Content", (RenderFragment)(content =>
            {
                content.OpenComponent<SfTreeGrid<PermessiTreeNode>>(0);
                content.AddAttribute(1, "DataSource", _permessiOggetto);
                content.AddAttribute(2, "ChildMapping", "Children");
                content.AddAttribute(3, "TreeColumnIndex", 0);
                content.AddAttribute(4, "AllowPaging", false);
                content.AddAttribute(5, "AllowSelection", true);
                content.AddAttribute(6, "Width", "100%");
                content.AddAttribute(7, "Height", "100%");
                content.AddAttribute(8, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<TreeGridSelectionSettings>(0);
                    grid.AddAttribute(1, "Type", SelectionType.Multiple);
                    grid.AddAttribute(2, "Mode", Syncfusion.Blazor.Grids.SelectionMode.Row);
                    grid.CloseComponent();

                    grid.OpenComponent<TreeGridEvents<PermessiTreeNode>>(3);
                    grid.AddAttribute(4, "RowSelected", EventCallback.Factory.Create<RowSelectEventArgs<PermessiTreeNode>>(this, OnSelectedPermessiOggettoChanged));
                    grid.CloseComponent();

                    grid.OpenComponent<TreeGridColumns>(5);
                    grid.AddAttribute(6, "ChildContent", (RenderFragment)(columns =>
                    {
                        columns.OpenComponent<TreeGridColumn>(0);
                        columns.AddAttribute(1, "HeaderText", "Nome");
                        columns.AddAttribute(2, "Width", "45%");
                        columns.AddAttribute(3, "AllowEditing", false);
                        // The object-permissions grid rows are PermessiTreeNode, so the template
                        // reads the subject from each node.
                        columns.AddAttribute(4, "Template", SoggettoInfoTemplate(context => (context as PermessiTreeNode)!.Soggetto));
                        columns.CloseComponent();

                        columns.OpenComponent<TreeGridColumn>(5);
                        columns.AddAttribute(6, "HeaderText", "Tipo");
                        columns.AddAttribute(7, "Width", "15%");
                        columns.AddAttribute(8, "AllowEditing", false);
                        columns.AddAttribute(9, "Template", TypeDescriptionTemplate(context => (context as PermessiTreeNode)!.Soggetto));
                        columns.CloseComponent();

                        foreach (var ruolo in _ruoli)
                        {
                            columns.OpenComponent<TreeGridColumn>(10);
                            columns.AddAttribute(11, "HeaderText", ruolo.Name);
                            columns.AddAttribute(12, "Width", "8%");
                            columns.AddAttribute(13, "AllowEditing", false);
                            // No wrapping div in this tab; the icon is emitted directly into the
                            // cell.
                            columns.AddAttribute(14, "Template", RuoloTemplate(ruolo, false));
                            columns.CloseComponent();
                        }
                    }));
                    grid.CloseComponent();
                }));
                content.AddComponentReferenceCapture(9, value => _treeGridPermessiOggetto = (SfTreeGrid<PermessiTreeNode>)value);
                content.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        // Nome di un soggetto seguito dai suoi membri e dai membri dei membri;
        // i soggetti solo navigazionali sono in corsivo
        private static RenderFragment<object> SoggettoInfoTemplate(Func<object, EntitaPermessiModel?> select) => context => builder =>
        {
            // The null-forgiving operator relies on both callers passing rows whose selected
            // entity exists.
            var entita = select(context)!;
            // Navigational subjects are shown in italics: member-only teams (nested in a group)
            // and container-only entities.
            if (entita.IsContainerOnly || entita.IsMemberOnly)
            {
                builder.OpenElement(0, "div");
                builder.OpenElement(1, "span");
                builder.AddAttribute(2, "class", "fst-italic");
                builder.AddContent(3, entita.Info);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(4, "div");
                builder.AddContent(5, entita.Info);
                builder.CloseElement();
            }
            // Shows two levels of members. For a group G holding team T with user U, the cell
            // reads G, then "   T", then "      U". For a team, only its users appear.
            foreach (var member in entita.SoggettiMembers)
            {
                builder.OpenElement(6, "div");
                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "fs-small fst-italic");
                // Non-breaking spaces (U+00A0) are used because HTML would collapse ordinary
                // spaces; three per level of depth.
                builder.AddContent(9, "\u00A0\u00A0\u00A0");
                builder.AddContent(10, member.Info);
                builder.CloseElement();
                builder.CloseElement();
                foreach (var subMember in member.SoggettiMembers)
                {
                    builder.OpenElement(11, "div");
                    builder.OpenElement(12, "span");
                    builder.AddAttribute(13, "class", "fs-small fst-italic");
                    builder.AddContent(14, "\u00A0\u00A0\u00A0\u00A0\u00A0\u00A0");
                    builder.AddContent(15, subMember.Info);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
        };

        // Tipo di un'entità; le entità solo navigazionali sono in corsivo
        private static RenderFragment<object> TypeDescriptionTemplate(Func<object, EntitaPermessiModel?> select) => context => builder =>
        {
            var entita = select(context)!;
            if (entita.IsContainerOnly || entita.IsMemberOnly)
            {
                builder.OpenElement(0, "div");
                builder.OpenElement(1, "span");
                builder.AddAttribute(2, "class", "fst-italic");
                builder.AddContent(3, entita.TypeDescription);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(4, "div");
                builder.AddContent(5, entita.TypeDescription);
                builder.CloseElement();
            }
        };

        // Spunta per un ruolo: verde se esplicito, grigia se ereditato
        private static RenderFragment<object> RuoloTemplate(RuoloModel ruolo, bool wrapInDiv) => context => builder =>
        {
            // Non-PermessiTreeNode contexts give a null node and draw nothing.
            var node = context as PermessiTreeNode;
            var soggetto = node?.Soggetto;
            // Navigational subjects never get ticks, even if the node carries roles.
            if (soggetto == null || soggetto.IsContainerOnly || soggetto.IsMemberOnly)
                return;
            // A role absent from the node's dictionary leaves the cell empty.
            if (node!.Ruoli == null || !node.Ruoli.TryGetValue(ruolo.Id, out var value))
                return;

            string color;
            // Explicit roles (Inheritable or NotInheritable) are green and inherited ones grey;
            // any other RuoloValues value draws nothing.
            if (value == RuoloValues.Inheritable || value == RuoloValues.NotInheritable)
                color = "color-green";
            else if (value == RuoloValues.Inherited)
                color = "color-secondary";
            else
                return;

            // Only the soggetti tab wraps the icon in a div; both branches must agree so the
            // element is closed.
            if (wrapInDiv)
                builder.OpenElement(0, "div");
            builder.OpenComponent<SfIcon>(1);
            builder.AddAttribute(2, "IconCss", "e-inherit e-icons pe-sm-3 icon-conferma e-grid-tick " + color);
            builder.CloseComponent();
            if (wrapInDiv)
                builder.CloseElement();
        };

        // Computiamo e mostriamo il 33% a sinistra, il rimanente a destra.
        private async Task ComputeGridWidth()
        {
            // Calls the JS function window.getElementDimensions for the element with id "tab" and
            // reads its size as a BrowserWindowSize.
            BrowserWindowSize size = await _jsRuntime.InvokeAsync<BrowserWindowSize>(
                "window.getElementDimensions", "tab");
            // 48 px are kept for padding, then a third goes left: a width of 1248 gives
            // (1248−48)·0.33 = 396 on the left and 1200−396 = 804 on the right.
            _leftWidth = (int)Math.Round((size.Width - 48) * .33);
            _rightWidth = size.Width - 48 - _leftWidth;
            // Triggers a render because this may run from the resize event rather than from a
            // Blazor lifecycle method.
            StateHasChanged();
        }

        // Serve a prendere in carico i dati dal server
        protected override async Task OnInitializedAsync()
        {
            // Ottieni Cliente
            JoinWebApiClient.RequestResult<ModelData.Dto.ClienteDto> resCliente =
                await _apiClient.JsonGetAsync<ModelData.Dto.ClienteDto>("clienti", ClienteId.ToString());
            // Without the client nothing else can load, so the page stops with only the error
            // shown.
            if (!resCliente.Success)
            {
                _requestError = true;
                _requestErrorMessage = "Errore #1 - Cliente";
                return;
            }
            // _cliente becomes the root of the object tree and supplies IdString for every later
            // query.
            _cliente = _mapper.Map<ClienteModel>(resCliente.ResponseContentData);

            // Breadcrumbs
            _breadcrumbs = new List<(string Title, string Url)> {
                ("Amministrazione Clienti", "/clienti"),
                (_cliente.Info, "/clienti/" + ClienteId.ToString()),
                ("Permessi", "/clienti/"+ClienteId.ToString()+"/permessi")
            };

            // Not awaited: it runs up to its first await, and loading continues while the JS call
            // is pending.
            ComputeGridWidth();

            // Prendi tutti i dati preliminari
            await GetAuxDataSoggetti();

            // Prendi tutti i permessi
            await GetPermessi();

            // By now the entity trees and _permessi are both loaded, so the grids' data-bound
            // handlers can build permission trees from them.
            StateHasChanged();
        }

        // Serve a leggere tutte le entità del Cliente dal server
        private async Task GetAuxDataSoggetti(Guid? utenteId = null)
        {
           // Shared query for the client-scoped calls (teams and settori); nested calls build
           // their own dictionaries.
           var query = new Dictionary<string, string>()
            {
                { "clienteId", _cliente.IdString }
            };

            // Only the Success of this call is checked; a failure stops before any list is
            // cleared, so the previous trees stay intact.
            var resCurrent =
                await _apiClient.JsonGetAsync<ModelData.Dto.UtenteDto>("utenti/get-utente-attuale");
            if (!resCurrent.Success)
            {
                _requestError = true;
                _requestErrorMessage = "Errore #0 - Utente corrente";
                return;
            }

            // Rebuild from scratch: every entity list and both top-level collections are emptied;
            // _permessi is not touched. Clearing the ObservableCollections also updates the bound
            // grids.
            _oggettiAll.Clear();
            _settoriAll.Clear();
            _opereAll.Clear();
            _progettiAll.Clear();
            _teamsAll.Clear();
            _gruppiAll.Clear();
            _soggettiTopLevel.Clear();
            _oggettiTopLevel.Clear();

            // Teams
            var resTeams =
                await _apiClient.JsonGetAsync<IEnumerable<ModelData.Dto.TeamDto>>("teams/get-by-cliente", query: query);
            // A failure here or later returns with the trees only partly rebuilt.
            if (!resTeams.Success)
            {
                _requestError = true;
                _requestErrorMessage = "Errore #2 - Teams";
                return;
            }
            // OrderBy is deferred and enumerated once by the loop below, so teams are added in
            // name order.
            var teams = _mapper.Map<List<TeamModel>>(resTeams.ResponseContentData).OrderBy(x => x.Nome);

            // Populate (ordered) _soggettiTopLevel from utenti and teams
            foreach (var t in teams)
            {
                // For the team tree grid

                t.SoggettiMembers = new List<EntitaPermessiModel>();

                // Needed later to build permission tree for object
                _teamsAll.Add(t);

                // List of users belonging to the team
                var resUtentiTeam = await _apiClient.JsonGetAsync<IEnumerable<ModelData.Dto.UtenteDto>>(
                                        "utenti/get-by-team",
                                        query: new Dictionary<string,string>() {
                                            {"teamId", t.IdString}
                                        });
                // The whole load stops if any single team's members cannot be fetched.
                if (!resUtentiTeam.Success)
                {
                    _requestError = true;
                    _requestErrorMessage = "Errore #2a - Utenti del Team";
                    return;
                }
                // Members are ordered by surname.
                var utenti = _mapper.Map<List<UtenteModel>>(resUtentiTeam.ResponseContentData).OrderBy(x => x.Cognome);
                // Disabled users are left out. The filter right after this keeps a team only when
                // no user was requested or one of its enabled members matches.
                foreach (var u in utenti.Where(u => !u.Disabled))
                {
                    t.SoggettiMembers.Add(u);
                }
                // Use this team iff
                // 1. Request is for whole tree, or
                // 2. Requested user's team
                if (!utenteId.HasValue || t.SoggettiMembers.Any(x => x.Id == utenteId))
                    _soggettiTopLevel.Add(t);
            }

            // Build tree of entities: start from "Cliente"
            _cliente.OggettiChildren = new List<EntitaPermessiModel>();
            // The client is the single root of the object tree and the first entry of _oggettiAll,
            // which GetAntenati searches.
            _oggettiTopLevel.Add(_cliente);
            _oggettiAll.Add(_cliente);

            // "Settori" of "Cliente"
            var resSettori = await _apiClient.JsonGetAsync<IEnumerable<ModelData.Dto.SettoreDto>>("settori/get-by-cliente", query: query);
            if (!resSettori.Success)
            {
                _requestError = true;
                _requestErrorMessage = "Errore #3 - Settori";
                return;
            }
            // Settori are added to _soggettiTopLevel after all teams, so the left grid lists teams
            // first, then settori, each group in name order.
            var settori = _mapper.Map<List<SettoreModel>>(resSettori.ResponseContentData).OrderBy(x => x.Nome);
            foreach (var s in settori)
            {
                _oggettiAll.Add(s);
                _settoriAll.Add(s);
                // Every settore enters the object tree, but it enters the subject tree only if
                // some group below it survives the filter.
                _cliente.OggettiChildren.Add(s);

                // Each settore gets two separate child lists: OggettiChildren for the object tree
                // and SoggettiChildren for the subject tree.
                s.OggettiChildren = new List<EntitaPermessiModel>();
                s.SoggettiChildren = new List<EntitaPermessiModel>();

                // "Opere" of "Settore"
                var resOpere = await _apiClient.JsonGetAsync<IEnumerable<ModelData.Dto.OperaDto>>(
                    "opere/get-by-settore", query: new Dictionary<string, string>() { { "settoreId", s.IdString } });
                if (!resOpere.Success)
                {
                    _requestError = true;
                    _requestErrorMessage = "Errore #4 - Opere";
                    return;
                }
                // Opere are handled the same way, nested under their settore in both trees.
                var opere = _mapper.Map<List<OperaModel>>(resOpere.ResponseContentData).OrderBy(x => x.Nome);
                foreach (var o in opere)
                {
                    _oggettiAll.Add(o);
                    _opereAll.Add(o);
                    s.OggettiChildren.Add(o);

                    // As for settori, the object-tree children are always filled, while the
                    // subject-tree children get only kept groups.
                    o.OggettiChildren = new List<EntitaPermessiModel>();
                    o.SoggettiChildren = new List<EntitaPermessiModel>();

                    // "Progetti" of "Opera"
                    var resProgetti = await _apiClient.JsonGetAsync<IEnumerable<ProgettoModel>> ("progetti",
                        query: new Dictionary<string, string>() { { "operaId", o.IdString } });
                    // A failed project fetch for any opera stops the whole load.
                    if (!resProgetti.Success)
                    {
                        _requestError = true;
                        _requestErrorMessage = "Errore #4a - Progetti dell'Opera"; 
                        return;
                    }
                    // Projects are mapped and ordered by name before being attached.
                    var progetti = _mapper.Map<List<ProgettoModel>>(resProgetti.ResponseContentData).OrderBy(x => x.Nome);
                    foreach (var p in progetti)
                    {
                        _oggettiAll.Add(p);
                        _progettiAll.Add(p);

                        // Build children here, since we may later want to change this
                        // project's permissions or the permissions of one of its descendants.
                        o.OggettiChildren.Add(p);
                        // Projects get an empty child list, so the object recursion ends at them.
                        p.OggettiChildren = new List<EntitaPermessiModel>();
                    }

                    // "GruppoUtenti" of "Opera"
                    var resGruppi = await _apiClient.JsonGetAsync<IEnumerable<ModelData.Dto.GruppoUtentiDto>>(
                        "gruppiutenti/get-by-opera", query: new Dictionary<string, string>() { { "operaId", o.IdString } });
                    // Groups belong to an opera and appear in the subject tree only, under that
                    // opera.
                    if (!resGruppi.Success)
                    {
                        _requestError = true;
                        _requestErrorMessage = "Errore #4d - Gruppi utenti dell'Opera"; 
                        return;
                    }
                    // Groups are ordered by name.
                    var gruppi = _mapper.Map<List<GruppoUtentiModel>>(resGruppi.ResponseContentData).OrderBy(x => x.Nome);
                    foreach (var g in gruppi)
                    {
                        // Needed later to build permission tree for object
                        _gruppiAll.Add(g);
                        // A group's users and teams go in SoggettiMembers, used for display, not
                        // in SoggettiChildren, so groups are leaves of the subject tree.
                        g.SoggettiMembers = new List<EntitaPermessiModel>();

                        // UtenteId non inizializzato: già sappiamo che userà l'albero
                        bool found = (utenteId == null ? true : false);

                        // UtentiModels del GruppoUtenti
                        var resUtentiGruppo = await _apiClient.JsonGetAsync<IEnumerable<ModelData.Dto.UtenteDto>>(
                            "utenti/get-by-gruppo", query: new Dictionary<string, string>() { { "gruppoId", g.IdString } });
                        // Group membership is fetched per group; a failure stops the load with
                        // partial trees.
                        if (!resUtentiGruppo.Success)
                        {
                            _requestError = true;
                            _requestErrorMessage = "Errore #4e - Utenti del Gruppo";
                            return;
                        }
                        var utenti = _mapper.Map<List<UtenteModel>>(resUtentiGruppo.ResponseContentData).OrderBy(x => x.Cognome);
                        // found starts true when no user is requested; otherwise it becomes true
                        // once any enabled direct member has the requested Id.
                        foreach (var u in utenti.Where(u=>!u.Disabled))
                        {
                            g.SoggettiMembers.Add(u);
                            found = found || u.Id == utenteId;
                        }

                        // Members: TeamModels of GruppoUtenti
                        var resTeamsGruppo =
                            await _apiClient.JsonGetAsync<IEnumerable<ModelData.Dto.TeamDto>> (
                                                                "teams/get-by-gruppo",
                                                                query: new Dictionary<string, string>() {
                                                                    { "gruppoId", g.IdString } });
                        if (!resTeamsGruppo.Success)
                        {
                            _requestError = true;
                            _requestErrorMessage = "Errore #4f - Teams del Gruppo";
                            return;
                        }
                        // Teams that belong to this group are mapped and ordered by name.
                        var teamsGruppo = _mapper.Map<List<TeamModel>>(resTeamsGruppo.ResponseContentData).OrderBy(x => x.Nome);
                        foreach (var t in teamsGruppo)
                        {
                            // Members: true labels a team as a member team of a group, which means
                            // we don't list the team's users in the user permission tree
                            t.IsMemberOnly = true;
                            // Each group fetch yields fresh TeamModel instances, separate from the
                            // client-level teams in _teamsAll.
                            t.SoggettiMembers = new List<EntitaPermessiModel>();
                            // UtentiModels del Team
                            var resUtentiTeam = await _apiClient.JsonGetAsync<IEnumerable<ModelData.Dto.UtenteDto>>(
                                                    "utenti/get-by-team", query: new Dictionary<string, string>() { { "teamId", t.IdString } });
                            // Uses the same error code as the client-level team member fetch.
                            if (!resUtentiTeam.Success)
                            {
                                _requestError = true;
                                _requestErrorMessage = "Errore #2a - Utenti del Team";
                                return;
                            }
                            var utentiTeam = _mapper.Map<List<UtenteModel>>(resUtentiTeam.ResponseContentData).OrderBy(x => x.Cognome);
                            // As with direct team and group members, disabled users are left out.
                            foreach (var u in utentiTeam.Where(u => !u.Disabled))
                            {
                                t.SoggettiMembers.Add(u);
                                // A user reached through a member team also counts, so a group is
                                // kept if the requested user sits in any of its teams.
                                found = found || u.Id == utenteId;
                            }
                            // Teams are added as group members after their own users, so the Nome
                            // template can show the two levels.
                            g.SoggettiMembers.Add(t);
                        }

                        // Use this group iff
                        // 1. Request is for whole tree, or
                        // 2. Requested user is a user of this group
                        // 3. Requested user is a user of a team of this group
                        if (found)
                            o.SoggettiChildren.Add(g);
                    }

                    // Use this opera iff there is at least one descendant child containing
                    // the requested user. It's faster to do this here than in the next block
                    if (o.SoggettiChildren.Count > 0)
                        s.SoggettiChildren.Add(o);
                }

                // Example with a filter: if user U belongs only to a group under opera O of
                // settore S, then S, O and that group are kept, and sibling opere with no matching
                // group are dropped.
                if (s.SoggettiChildren.Count > 0)
                    _soggettiTopLevel.Add(s);
            }

            // Ruoli, escluso quelli a visibilità ristretta
            var resRuoli = await _apiClient.JsonGetAsync<IEnumerable<ModelData.Dto.RuoloDto>>("ruoli");
            // Roles are global and not scoped to the client.
            if (!resRuoli.Success)
            {
                _requestError = true;
                _requestErrorMessage = "Errore #6 - Ruolo";
                return;
            }
            _ruoli = _mapper.Map<List<RuoloModel>>(resRuoli.ResponseContentData);
            // Roles whose actions include LettoreRestrictedVisibility are removed, so they get no
            // grid column, and permission lookups that join on _ruoli ignore them.
            _ruoli = _ruoli.Where(x => !x.Azioni.Contains(ModelData.Utilities.Azioni.LettoreRestrictedVisibility)).ToList();
            // Re-renders so the role columns and refreshed trees appear.
            StateHasChanged();
        }

        // Data una lista di tutti i permessi, costruisce la sotto-lista
        // limitata ai permessi relativi al cliente assegnato al componente
        private async Task GetPermessi()
        {
            // Ottieni permessi dal server
            var query = new Dictionary<string, string>()
            {
                { "clienteId", _cliente.IdString }
            };
            // Permissions are fetched per client; the subject and object permission trees look up
            // their entries in this list.
            var resPermessi =
                await _apiClient.JsonGetAsync<IEnumerable<PermessoModel>>("permessi/get-by-cliente", query: query);
            if (!resPermessi.Success)
            {
                _requestError = true;
                _requestErrorMessage = "Errore #7 - Permessi";
                return;
            }
            // Replaces the whole list; later edits and deletes change it locally instead of
            // refetching.
            _permessi = _mapper.Map<List<PermessoModel>>(resPermessi.ResponseContentData);
        }

        // Serve a produrre l'albero dei permessi, funzione di:
        // 1. l'insieme di SoggettiUtentiModel (e relativi teams) del cliente
        // 2. l'insieme di Ruoli
        // 3. l'insieme dei permessi concessi
        // e a visualizzare l'albero.

        private void OnDataBoundSoggetti()
        {
            // Called after each bind of the subject grid; with null it reads the selection back
            // from the grid. The returned task is not awaited.
            OnSelectedSoggettiChanged(null);
        }

        // Update visible permissions for selected subject
        private async Task OnSelectedSoggettiChanged(RowSelectEventArgs<EntitaPermessiModel>? args)
        {
            // A row click provides the entity directly; otherwise the captured grid is asked for
            // its selected records, so _treeGridSoggetti must already be set.
            if (args != null)
                _selectedSoggetto = args.Data;
            else
            {
                var records = await _treeGridSoggetti.GetSelectedRecordsAsync();
                _selectedSoggetto = records?.FirstOrDefault();
            }

            // Prepara disegno permessi per il soggetto
            _selectedPermessiSoggetto.Clear();
            // Clearing the ObservableCollection empties the right-hand grid before it is rebuilt.
            _permessiSoggetto.Clear();

            // Scarta i soggetti navigazionali
            if (_selectedSoggetto != null && !_selectedSoggetto.IsMemberOnly)
            {
                // albero dei permessi per il soggetto
                var node = new PermessiTreeNode(_selectedSoggetto, _cliente, null);

                // costruisci i nodi dell'albero oggetti
                GetPermessiSoggetto(ref node);

                // Mostra solo se c'è qualcosa interessante
                if (node.Children.Count > 0 || node.Ruoli.Count > 0)
                    _permessiSoggetto.Add(node);
            }
            // Re-renders so the button states and right grid follow the new selection.
            StateHasChanged();
        }

        // Determines inherited abilities for (allowed/denied) role r on (subject) s for (entity) k
        private void GetPermessiSoggetto(ref PermessiTreeNode node)
        {
            // Nodes built with a null role map get an empty one, so recursion can always index
            // Ruoli.
            if (node.Ruoli == null)
                node.Ruoli = new Dictionary<Guid, RuoloValues>();

            PermessoModel? p = null;
            // Both ends of the permission are required; a node missing either throws.
            if (node.Soggetto != null && node.Oggetto != null)
            {
                // A new node finds its permission by the (subject, object) pair; a node that
                // already knows its permission Id looks it up by Id. FirstOrDefault takes the
                // first match in list order.
                if (node.Id == null)
                {
                    var sogg = node.Soggetto.Id;
                    var ogg = node.Oggetto.Id;
                    p = _permessi.Where(qp => qp.SoggettoId == sogg && qp.OggettoId == ogg).FirstOrDefault();
                }
                else
                {
                    Guid id = node.Id.Value;
                    p = _permessi.Where(qp => qp.Id == id).FirstOrDefault();
                }
            }
            else
            {
                throw new Exception("invalid permission data");
            }

            // Permessi espliciti sul soggetto e l'oggetto
            if(p != null )
            {
                node.Id = p.Id;
                // Joining with _ruoli drops role ids that are not visible; each kept role is then
                // marked as an explicit grant.
                foreach (Guid ruoloId in _ruoli.Join(p.RuoliIds, r => r.Id, pr => pr, (r, pr) => r.Id))
                {
                    // An explicit grant overwrites an inherited mark for the same role. The role's
                    // Inheritable flag decides whether it propagates down the objects.
                    node.Ruoli[ruoloId] = (_ruoli.Where(x => x.Id == ruoloId).First().Inheritable ? RuoloValues.Inheritable : RuoloValues.NotInheritable);
                }
            }

            // Crea sottoalbero
            node.Children = new List<PermessiTreeNode>();

            // Recurses down the object tree; member-only objects and objects with no child list
            // end the recursion.
            if (!node.Oggetto.IsMemberOnly && node.Oggetto.OggettiChildren != null)
            {
                foreach (var child in node.Oggetto.OggettiChildren)
                {
                    // A child starts with every inheritable or inherited role of its parent,
                    // marked Inherited. A parent with R1 Inheritable, R2 NotInheritable and R3
                    // Inherited gives the child R1 and R3 as Inherited, and not R2.
                    var childNode = new PermessiTreeNode(node.Soggetto, child,
                        node.Ruoli.Where(entry => entry.Value == RuoloValues.Inheritable || entry.Value == RuoloValues.Inherited).
                        ToDictionary(entry => entry.Key, entry => RuoloValues.Inherited));
                    GetPermessiSoggetto(ref childNode);
                    // Subtrees with no roles anywhere are pruned, so only objects that matter stay
                    // in the grid.
                    if (childNode.Children.Count > 0 || childNode.Ruoli.Count > 0)
                        node.Children.Add(childNode);
                }
            }
        }

        // Allow managing selected permission for subject
        private async Task OnSelectedPermessiSoggettoChanged(RowSelectEventArgs<PermessiTreeNode>? args)
        {
            // Multiple selection is read back from the grid rather than taken from args.
            _selectedPermessiSoggetto = await _treeGridPermessiSoggetto.GetSelectedRecordsAsync();
            StateHasChanged();
        }

        // Tree grid and permission management for subjects
        private void OnClickSoggettiRefresh()
        {
            // Not awaited; the reload goes on in the background and updates the bound collections
            // as it proceeds.
            GetAuxDataSoggetti();
        }

        void OnClickPermessiSoggettoNew()
        {
            // The new node is built from the selected subject; the objects tab passes true with
            // the selected object instead.
            _editingTreeNode = new PermessiTreeNode(false, _selectedSoggetto);
            _showEditor = true;
        }

        void OnClickPermessiSoggettoEdit()
        {
            // The Edit button is enabled only with exactly one selected row, which this reads.
            _editingTreeNode = _selectedPermessiSoggetto[0];
            _showEditor = true;
        }

        private async Task OnClickPermessiSoggettoDelete()
        {
            // Deletes on the server the permission of the first selected row, using its IdString.
            var result =
                await _apiClient.JsonDeleteAsync("permessi", _selectedPermessiSoggetto[0].IdString);
            if (result.Success)
            {
                // Update permissions set
                var toRemove = _permessi.First(p=>p.Id == _selectedPermessiSoggetto[0].Id);
                // On success the same entry is removed from the local list, so the rebuild below
                // no longer shows it without a refetch.
                _permessi.Remove(toRemove);
            } else
            {
                // On failure nothing changes and the tree is not rebuilt.
                return;
            }

            // Rebuilds the right-hand tree from the updated list and clears the selection.
            OnSelectedSoggettiChanged(null);
        }

        private void OnClickPermessiSoggettoRefresh()
        {
            OnSelectedSoggettiChanged(null);
        }

        //Metodi relativi a GestionePermessi per Oggetti
        private void OnDataBoundOggetti()
        {
            // Same pattern as the subject grid: after binding, rebuild from whatever object is
            // still selected.
            OnSelectedOggettiChanged(null);
        }

        // Update visible permissions for selected object
        private async Task OnSelectedOggettiChanged(RowSelectEventArgs<EntitaPermessiModel>? args)
        {
            // As in the subject tab, a null args value means the selection is read back from
            // _treeGridOggetti.
            if (args != null)
                _selectedOggetto = args.Data;
            else
            {
                var records = await _treeGridOggetti.GetSelectedRecordsAsync();
                _selectedOggetto = records?.FirstOrDefault();
            }

            // Prepara disegno permessi per l'oggetto
            _selectedPermessiOggetto.Clear();
            _permessiOggetto.Clear();

            // One candidate root per top-level subject (teams and settori), each expanded over its
            // subject children.
            if (_selectedOggetto != null)
            {
                foreach (var soggTopLevel in _soggettiTopLevel)
                {
                    // albero dei permessi per il soggetto
                    var node = new PermessiTreeNode(soggTopLevel, _selectedOggetto, null);

                    // costruisci i nodi dell'albero soggetti
                    GetPermessiOggetto(ref node);

                    // Mostra solo se c'è qualcosa interessante
                    if (node.Children.Count > 0 || node.Ruoli.ContainsValue(RuoloValues.Inheritable) ||
                            node.Ruoli.ContainsValue(RuoloValues.NotInheritable) || node.Ruoli.ContainsValue(RuoloValues.Inherited))
                        _permessiOggetto.Add(node);
                }
            }
            StateHasChanged();
        }

        // Determines inherited abilities for (allowed/denied) role r on (subject) s for (entity) k
        private void GetPermessiOggetto(ref PermessiTreeNode node)
        {
            // Makes sure the role map exists before it is filled.
            if (node.Ruoli == null)
                node.Ruoli = new Dictionary<Guid, RuoloValues>();

            // Both subject and object are required; a node missing either throws.
            if (node.Soggetto == null || node.Oggetto == null)
            {
                throw new Exception("invalid permission data");
            }

            PermessoModel? p = null;
            // Only real subjects get roles resolved; settori, opere and member-only teams act
            // purely as containers here.
            if (!node.Soggetto.IsContainerOnly && !node.Soggetto.IsMemberOnly)
            {
                var sogg = node.Soggetto.Id;
                var ogg = node.Oggetto.Id;
                if (node.Id == null)
                {
                    p = _permessi.Where(qp => qp.SoggettoId == sogg && qp.OggettoId == ogg).FirstOrDefault();
                }
                else
                {
                    Guid id = node.Id.Value;
                    p = _permessi.Where(qp => qp.Id == id).FirstOrDefault();
                }
                // Storing the Id lets a node used for editing point at its permission.
                if(p != null)
                    node.Id = p.Id;

                // Antenati
                var antenatiOggetti = GetAntenati(node.Oggetto);

                // Permessi ereditabili sugli antenati dell'oggetto
                var pInherited = _permessi.SelectMany(qp => antenatiOggetti, (qp, ant) => new { qp, ant })
                        .SelectMany(a => _ruoli, (a, ru) => new { a, ru })
                        .Where(a => a.a.qp.SoggettoId == sogg &&
                                    a.a.qp.OggettoId == a.a.ant.Id &&
                                    a.ru.Inheritable &&
                                    a.a.qp.RuoliIds.Contains(a.ru.Id))
                        .Select(a => a.a.qp).Distinct();
                // For each visible role, an explicit grant on this object wins. Otherwise an
                // inheritable role granted to the same subject on any ancestor gives Inherited.
                // pInherited is a deferred query, so it is evaluated anew for each role checked.
                foreach (RuoloModel r in _ruoli)
                {
                    if (p != null && p.RuoliIds.Contains(r.Id))
                    {
                        // The explicit grant is marked Inheritable or NotInheritable according to
                        // the role's own flag.
                        node.Ruoli[r.Id] = (_ruoli.Where(x => x.Id == r.Id).First().Inheritable ? RuoloValues.Inheritable : RuoloValues.NotInheritable);
                    }
                    else if (r.Inheritable && pInherited.SelectMany(x => x.RuoliIds).Contains(r.Id))
                    {
                        // Example: group G holds inheritable R1 on settore S, and the selected
                        // object is progetto P under S; with no permission of G on P, R1 shows as
                        // Inherited.
                        node.Ruoli[r.Id] = RuoloValues.Inherited;
                    }
                }
            }

            // Crea sottoalbero
            node.Children = new List<PermessiTreeNode>();
            // Recursion follows SoggettiChildren only. Roles are not handed down from parent
            // subjects, so inheritance here runs only along the object's ancestors.
            if (!node.Soggetto.IsMemberOnly && node.Soggetto.SoggettiChildren != null)
            {
                foreach (var child in node.Soggetto.SoggettiChildren)
                {
                    var childNode = new PermessiTreeNode(child, node.Oggetto, null);
                    GetPermessiOggetto(ref childNode);
                    // Subjects with no roles and no kept children are dropped.
                    if (childNode.Children.Count > 0 || childNode.Ruoli.Count > 0)
                        node.Children.Add(childNode);
                }
            }
        }

        private List<EntitaPermessiModel> GetAntenati(EntitaPermessiModel oggetto)
        {
            // Walks ParentId links upward through _oggettiAll, nearest first. For a progetto this
            // yields its opera, settore and cliente; the walk stops early if a parent is not among
            // the loaded objects.
            var ant = new List<EntitaPermessiModel>();
            while (oggetto != null && oggetto.ParentId != null)
            {
                var temp = _oggettiAll.Find(o => o.Id == oggetto.ParentId);
                if (temp != null)
                {
                    ant.Add(temp);
                    oggetto = temp;
                }
                else
                {
                    break;
                }
            }
            return ant;
        }

        // Allow managing selected permission for object
        private async Task OnSelectedPermessiOggettoChanged(RowSelectEventArgs<PermessiTreeNode>? args)
        {
            // Reads the multiple selection back from the grid.
            _selectedPermessiOggetto = await _treeGridPermessiOggetto.GetSelectedRecordsAsync();
            StateHasChanged();
        }

        // Tree grid and permission management for objects
        private void OnClickOggettiRefresh()
        {
            // Same full entity reload as the subjects tab; permissions are kept.
            GetAuxDataSoggetti();
        }

        void OnClickPermessiOggettoNew()
        {
            // Pre-selects the object, so the editor opens for a new permission on it.
            _editingTreeNode = new PermessiTreeNode(true, _selectedOggetto);
            _showEditor = true;
        }

        void OnClickPermessiOggettoEdit()
        {
            // Edit is enabled only when this single row belongs to a group or team.
            _editingTreeNode = _selectedPermessiOggetto[0];
            _showEditor = true;
        }

        private async Task OnClickPermessiOggettoDelete()
        {
            // Same delete flow as the subjects tab, acting on the first selected row.
            var result =
                await _apiClient.JsonDeleteAsync("permessi", _selectedPermessiOggetto[0].IdString);
            if (result.Success)
            {
                // Update permissions set
                var toRemove = _permessi.First(p=>p.Id == _selectedPermessiOggetto[0].Id);
                // The matching entry is removed from the local list only after the server confirms
                // the delete.
                _permessi.Remove(toRemove);
            } else
            {
                // On failure nothing changes and the tree is not rebuilt.
                return;
            }

            // Rebuilds the object-tab tree from the updated list.
            OnSelectedOggettiChanged(null);
        }

        private void OnClickPermessiOggettoRefresh()
        {
            OnSelectedOggettiChanged(null);
        }

        // Search users dialog
        private void SearchUsers(MouseEventArgs args)
        {
            // Only opens the dialog; filtering happens when it returns OK.
            _showUserSearch = true;
        }

        private void ClearUser(MouseEventArgs args)
        {
            // Empties the filter text, then reloads the unfiltered subject tree without awaiting
            // it.
            _userBox.Value = string.Empty;
            GetAuxDataSoggetti();
        }

        private void OnUserDialogOk(UtenteModel utente)
        {
            _showUserSearch = false;
            // Shows the chosen user and reloads entities with that user's Id, so the subject tree
            // keeps only teams and groups that contain that user.
            _userBox.Value = utente.Info;

            GetAuxDataSoggetti(utente.Id);
        }

        private void OnUserDialogCancel()
        {
            _showUserSearch = false;
        }

        // Edit single permission dialog
        private async Task OnEditOk(PermessoModel updatedPermesso)
        {
            // The dialog is hidden before the local data is updated.
            _showEditor = false;

            // Upsert by Id: an unknown Id means a new permission and is appended; otherwise the
            // entry is replaced in place.
            var index = _permessi.FindIndex(x => x.Id == updatedPermesso.Id);
            if (index < 0) {
                _permessi.Add(updatedPermesso);
            } else {
                _permessi[index] = updatedPermesso;
            }

            // Rebuilds only the visible tab's right-hand tree; index 0 is the subjects tab and 1
            // the objects tab.
            switch (_tabs.SelectedItem)
            {
                case 0:
                    OnSelectedSoggettiChanged(null);
                    break;
                case 1:
                    OnSelectedOggettiChanged(null);
                    break;
            }
        }

        private void OnEditCancel()
        {
            _showEditor = false;
        }

        /// <summary>
        /// Reloads the entity trees for whichever tab is selected.
        /// </summary>
        private void RefreshTab()
        {
            switch (_tabs.SelectedItem)
            {
                case 0:
                    OnClickSoggettiRefresh();
                    break;
                case 1:
                    OnClickOggettiRefresh();
                    break;
            }
            StateHasChanged();
        }

        // automatically resize treegrids when window changes
        protected override void OnAfterRender(bool firstRender)
        {
            // Subscribes once; later renders must not add the handler again.
            if (firstRender)
            {
                _listener.OnResized += WindowResized;
            }
        }

        /// <summary>
        /// Unsubscribing stops the listener from calling into a disposed component.
        /// </summary>
        void IDisposable.Dispose() => _listener.OnResized -= WindowResized;

        /// <summary>
        /// async void because it is an event handler; it recomputes the pane widths from the tab
        /// element's new size.
        /// </summary>
        private async void WindowResized(object? _, BrowserWindowSize window)
        {
            await ComputeGridWidth();
        }
    }
}
