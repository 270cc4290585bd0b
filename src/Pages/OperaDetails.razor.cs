/*
 * Builds the page for one opera: a header, an edit and a users-and-groups button, a search box,
 * and a Progetti tab and an Allegati tab, each with a companion panel. OnInitializedAsync loads
 * the opera name first. It then loads the project list and the attachment list from the API into
 * full lists, which feed the observable collections the grids are bound to; the search box narrows
 * those collections by name. A single selected project fills the panel of its attachments, and a
 * single selected attachment fills the panel of the projects that use it. Uploads go through two
 * modal dialogs whose uploaders send chunked files, with OnBeforeUpload adding the bearer token
 * and form fields; a successful upload reloads the matching list. Failed API requests set
 * _requestError and a message that PageHeader shows.
 */
using AutoMapper;
using Blazored.LocalStorage;
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using ModelData.Dto;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.TreeGrid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using JoinWebUI.Components;
using JoinWebUI.Models;
using JoinWebUI.Services;
using JoinWebUI.Utilities;
using System.Net.Http.Json;

namespace JoinWebUI.Pages
{
    /// <summary>
    /// Only users in the UtenteRegistrato role reach the page. The guid constraint means a path
    /// whose last segment is not a GUID does not match this route; the matched value binds to
    /// OperaId.
    /// </summary>
    [Authorize(Roles = "UtenteRegistrato")]
    [Route("/opere/{OperaId:guid}")]
    public class OperaDetails : ComponentBase
    {
        /// <summary>
        /// Filled from the route; every API query, download link and navigation URL on the page is
        /// built from it.
        /// </summary>
        [Parameter]
        public Guid OperaId { get; set; }
        /// <summary>
        /// Appends the path straight to the ServerBaseUrl setting with no separator, so the setting
        /// must end with "/" for the result to be base + "allegati/upload".
        /// </summary>
        private string UploadAllegatiUrl
        {
            get
            {
                return _configuration["JoinApiSettings:ServerBaseUrl"] + "allegati/upload";
            }
        }
        /// <summary>
        /// Built the same way as UploadAllegatiUrl, so it relies on the same trailing "/" in
        /// ServerBaseUrl.
        /// </summary>
        private string UploadProgettiUrl
        {
            get
            {
                return _configuration["JoinApiSettings:ServerBaseUrl"] + "progetti/upload";
            }
        }
        /// <summary>
        /// The injected properties are set by the framework before the lifecycle methods run; the
        /// null! initializers only silence nullable warnings until then.
        /// </summary>
        [Inject]
        private Log Log { get; set; } = null!;
        [Inject]
        private IJSRuntime _jsRuntime { get; set; } = null!;
        [Inject]
        private SfDialogService _dialogService { get; set; } = null!;
        [Inject]
        private IConfiguration _configuration { get; set; } = null!;
        [Inject]
        private NavigationManager _navigation { get; set; } = null!;
        [Inject]
        private IMapper _mapper { get; set; } = null!;
        [Inject]
        private JoinWebApiClient _apiClient { get; set; } = null!;
        /// <summary>
        /// Bound to the Visible attribute of the two upload dialogs. The "New" handlers set them to
        /// true, and the dialog close icon and the Chiudi button set them back to false.
        /// </summary>
        private bool _uploadAllegatiPopupVisible = false;
        private bool _uploadProgettiPopupVisible = false;
        /// <summary>
        /// Stays empty until OnInitializedAsync has loaded the opera, so PageHeader gets no
        /// breadcrumbs if that first request fails.
        /// </summary>
        private IEnumerable<(string Text, string Url)> _breadcrumbs = new List<(string, string)>();
        private string _operaNome = "";
        /// <summary>
        /// Full project list from the last successful refresh; _filteredProgetti is rebuilt from it
        /// on each filter change.
        /// </summary>
        private List<ProgettoModel> _progetti = new List<ProgettoModel>();
        /// <summary>
        /// The collection instance the project grid is bound to; it is cleared and refilled in
        /// place, never replaced, so the grid keeps the same source.
        /// </summary>
        private ObservableCollection<ProgettoModel> _filteredProgetti = new ObservableCollection<ProgettoModel>();
        /// <summary>
        /// Holds instances taken from _filteredProgetti. It drives whether Edit and Delete are
        /// enabled and which projects fill the attachments panel.
        /// </summary>
        private List<ProgettoModel> _selectedProgetti = new List<ProgettoModel>();
        /// <summary>
        /// A placeholder until the tree grid renders; the reference capture in AllegatiTreeGrid
        /// then replaces it with the rendered grid, whose selection
        /// OnProgettoAllegatiSelectionChanged reads.
        /// </summary>
        private SfTreeGrid<AllegatoModel> _treeGridProgettoAllegati = new SfTreeGrid<AllegatoModel>();
        /// <summary>
        /// Root rows of the "Allegati del progetto selezionato" panel, filled by
        /// RefreshListProgettoAllegati.
        /// </summary>
        private ObservableCollection<AllegatoModel> _progettoAllegati = new ObservableCollection<AllegatoModel>();
        private List<AllegatoModel> _selectedProgettoAllegati = new List<AllegatoModel>();
        /// <summary>
        /// Replaced by the rendered grid in the same way as _treeGridProgettoAllegati;
        /// OnAllegatiSelectionChanged reads its selection.
        /// </summary>
        private SfTreeGrid<AllegatoModel> _treeGridAllegati = new SfTreeGrid<AllegatoModel>();
        /// <summary>
        /// Every attachment of the opera, children included. The selection handlers match selected
        /// rows against it because the filtered collection only holds root rows.
        /// </summary>
        private List<AllegatoModel> _allegati = new List<AllegatoModel>();
        private ObservableCollection<AllegatoModel> _filteredAllegati = new ObservableCollection<AllegatoModel>();
        private List<AllegatoModel> _selectedAllegati = new List<AllegatoModel>();
        /// <summary>
        /// Projects that list the single selected attachment, filled by
        /// RefreshListAllegatoProgetti.
        /// </summary>
        private ObservableCollection<ProgettoModel> _allegatoProgetti = new ObservableCollection<ProgettoModel>();
        private List<ProgettoModel> _selectedAllegatoProgetti = new List<ProgettoModel>();
        /// <summary>
        /// Set by the component reference captures in the two upload dialogs once they have
        /// rendered.
        /// </summary>
        private SfUploader _uploaderAllegati;
        private SfUploader _uploaderProgetti;
        private int _fileChunkSize = 1000000; // 1 MB circa
        private string? _currentFilter;

        /// <summary>
        /// Static column layout shared by both project grids: the name at 40% width and the
        /// description at 60%.
        /// </summary>
        private static DataGridCard.VisibleColumnsList _projectColumnInfo = new DataGridCard.VisibleColumnsList
        {
            new DataGridCard.ColumnDefinition("Nome", "Nome progetto", "40%"),
            new DataGridCard.ColumnDefinition("Descrizione", "Descrizione", "60%")
        };

        /// <summary>
        /// Gives "/opere/{OperaId}/edit", the target of the Modifica button.
        /// </summary>
        private string OperaEditUrl
        {
            get { return "/opere/" + OperaId.ToString() + "/edit"; }
        }

        /// <summary>
        /// Gives "/opere/{OperaId}/gruppi", the target of the Utenti e Gruppi button.
        /// </summary>
        private string OperaGruppiUtentiUrl
        {
            get { return "/opere/" + OperaId.ToString() + "/gruppi"; }
        }

        /// <summary>
        /// Set by every failed request and passed to PageHeader. Only OnInitializedAsync resets
        /// them, so a message stays until the page initializes again.
        /// </summary>
        private bool _requestError = false;
        private string _requestErrorMessage = "";

        /// <summary>
        /// Writes the markup by hand with RenderTreeBuilder. Each sequence number is a fixed
        /// literal, as Blazor's diffing expects, so a re-render matches each element to the same
        /// position. The page title, header, toolbar, tabs and both dialogs all read the current
        /// field values on every render.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            // The title reads "JoinWeb - Opera " followed by the name. The name is empty before
            // loading, so the tab first shows only the prefix.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, "JoinWeb - Opera ");
                title.AddContent(3, _operaNome);
            }));
            builder.CloseComponent();

            builder.OpenComponent<PageHeader>(4);
            // Falls back to "Dettaglio opera" while the name is blank, which covers the time
            // before loading and a failed opera request.
            builder.AddAttribute(5, "Title", string.IsNullOrWhiteSpace(_operaNome) ? "Dettaglio opera" : _operaNome);
            builder.AddAttribute(6, "ObjectType", "Opera");
            builder.AddAttribute(7, "ObjectName", _operaNome);
            builder.AddAttribute(8, "Breadcrumbs", _breadcrumbs);
            builder.AddAttribute(9, "RequestError", _requestError);
            builder.AddAttribute(10, "RequestMessage", _requestErrorMessage);
            builder.CloseComponent();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "mb-4 d-flex justify-content-between align-items-center");
            builder.AddAttribute(13, "id", "mainDiv");

            builder.OpenComponent<SfButton>(14);
            builder.AddAttribute(15, "CssClass", "e-btn-blue me-2");
            builder.AddAttribute(16, "IconCss", "e-icons icon-edita");
            builder.AddAttribute(17, "IconPosition", Syncfusion.Blazor.Buttons.IconPosition.Left);
            // Both toolbar buttons only navigate; the target pages handle editing and the user
            // groups.
            builder.AddAttribute(18, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => _navigation.NavigateTo(OperaEditUrl)));
            builder.AddAttribute(19, "ChildContent", (RenderFragment)(content => content.AddContent(20, "Modifica")));
            builder.CloseComponent();

            builder.OpenComponent<SfButton>(21);
            builder.AddAttribute(22, "CssClass", "e-btn-blue me-5");
            builder.AddAttribute(23, "IconCss", "e-icons icon-contatti");
            builder.AddAttribute(24, "IconPosition", Syncfusion.Blazor.Buttons.IconPosition.Left);
            builder.AddAttribute(25, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => _navigation.NavigateTo(OperaGruppiUtentiUrl)));
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(content => content.AddContent(27, "Utenti e Gruppi")));
            builder.CloseComponent();

            builder.OpenComponent<SfIcon>(28);
            builder.AddAttribute(29, "IconCss", "e-inherit e-icons e-normal-icon pe-sm-3 icon-trova");
            builder.CloseComponent();

            builder.OpenComponent<SfTextBox>(30);
            builder.AddAttribute(31, "ID", "SearchBox");
            builder.AddAttribute(32, "Placeholder", "Filtra progetti e allegati...");
            // Fires on each change of the box text. OnSearchInput stores the text and refilters
            // both tabs at once.
            builder.AddAttribute(33, "Input", EventCallback.Factory.Create<InputEventArgs>(this, OnSearchInput));
            builder.AddAttribute(34, "FloatLabelType", FloatLabelType.Never);
            builder.AddAttribute(35, "ShowClearButton", true);
            builder.CloseComponent();

            builder.CloseElement();

            // Each tab item's ContentTemplate points at a builder method, so every re-render
            // rebuilds the tab bodies from the current collections and selections.
            builder.OpenComponent<SfTab>(36);
            builder.AddAttribute(37, "HeaderPlacement", HeaderPosition.Top);
            builder.AddAttribute(38, "CssClass", "e-fill");
            builder.AddAttribute(39, "ChildContent", (RenderFragment)(tab =>
            {
                tab.OpenComponent<TabItems>(40);
                tab.AddAttribute(41, "ChildContent", (RenderFragment)(items =>
                {
                    items.OpenComponent<TabItem>(42);
                    items.AddAttribute(43, "ChildContent", (RenderFragment)(header =>
                    {
                        header.OpenComponent<TabHeader>(44);
                        header.AddAttribute(45, "Text", "Progetti");
                        header.CloseComponent();
                    }));
                    // Builds the Progetti tab body.
                    items.AddAttribute(46, "ContentTemplate", (RenderFragment)BuildProgettiTab);
                    items.CloseComponent();

                    items.OpenComponent<TabItem>(47);
                    items.AddAttribute(48, "ChildContent", (RenderFragment)(header =>
                    {
                        header.OpenComponent<TabHeader>(49);
                        header.AddAttribute(50, "Text", "Allegati");
                        header.CloseComponent();
                    }));
                    items.AddAttribute(51, "ContentTemplate", (RenderFragment)BuildAllegatiTab);
                    items.CloseComponent();
                }));
                tab.CloseComponent();
            }));
            builder.CloseComponent();

            // Both dialogs are always part of the tree; their Visible attribute, driven by the two
            // popup flags, decides whether they show.
            builder.AddContent(52, (RenderFragment)BuildUploadProgettiDialog);
            builder.AddContent(53, (RenderFragment)BuildUploadAllegatiDialog);
        }

        /// <summary>
        /// Builds the Progetti tab: a project grid on top and, below it, a tree grid with the
        /// attachments of the selected project. The upper grid's selection feeds the lower one
        /// through OnProgettiSelectionChanged.
        /// </summary>
        private void BuildProgettiTab(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "projectsProjects");
            builder.AddAttribute(2, "class", "control-section row");
            builder.AddAttribute(3, "style", "min-height:300px");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col my-3");
            builder.AddAttribute(6, "style", "min-width:100%;max-width:100%;height:stretch;min-height:180px");
            builder.OpenComponent<DataGridCard>(7);
            // The cast passes the same ObservableCollection instance, so the grid sees the Clear
            // and Add calls made in LoadFilteredProgettiItems.
            builder.AddAttribute(8, "DataSource", (IEnumerable<object>)_filteredProgetti);
            builder.AddAttribute(9, "DataType", typeof(ProgettoModel));
            builder.AddAttribute(10, "ColumnInfo", _projectColumnInfo);
            builder.AddAttribute(11, "OnClickNew", EventCallback.Factory.Create(this, OnProgettiClickNew));
            builder.AddAttribute(12, "OnClickEdit", EventCallback.Factory.Create<object>(this, OnProgettiClickEdit));
            // Edit is enabled only with exactly one project selected, and Delete with one or more;
            // Download is never enabled for projects.
            builder.AddAttribute(13, "DisableEdit", !(_selectedProgetti.Count == 1));
            builder.AddAttribute(14, "OnClickDelete", EventCallback.Factory.Create<object[]>(this, OnProgettiClickDelete));
            builder.AddAttribute(15, "DisableDelete", _selectedProgetti.Count == 0);
            builder.AddAttribute(16, "DisableDownload", true);
            // Refresh reloads from the API without the search text, so the grid then lists every
            // project.
            builder.AddAttribute(17, "OnClickRefresh", EventCallback.Factory.Create(this, RefreshListProgetti));
            builder.AddAttribute(18, "MultiSelect", true);
            builder.AddAttribute(19, "OnRowSelectionChanged", EventCallback.Factory.Create<object[]>(this, OnProgettiSelectionChanged));
            // Opens the project page of the double-clicked row.
            builder.AddAttribute(20, "OnRecordDoubleClick", EventCallback.Factory.Create<object>(this, OnProgettiDoubleClick));
            builder.AddAttribute(21, "Title", "Progetti opera");
            builder.AddAttribute(22, "NoRecordsString", "Nessun progetto trovato");
            builder.AddAttribute(23, "MinHeight", "180px");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "id", "projectsAttachments");
            builder.AddAttribute(26, "class", "control-section row");
            builder.AddAttribute(27, "style", "min-height:300px");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "col my-3");
            builder.AddAttribute(30, "style", "min-width:100%;max-width:100%;height:stretch;min-height:180px");
            builder.OpenComponent<GenericCard>(31);
            builder.AddAttribute(32, "Title", "Allegati del progetto selezionato");
            builder.AddAttribute(33, "HideNew", true);
            builder.AddAttribute(34, "HideEdit", true);
            builder.AddAttribute(35, "HideDelete", true);
            builder.AddAttribute(36, "OnClickDownload", EventCallback.Factory.Create(this, OnProgettoAllegatiClickDownload));
            // Download is enabled only when exactly one attachment is selected in this panel.
            builder.AddAttribute(37, "DisableDownload", !(_selectedProgettoAllegati.Count == 1));
            builder.AddAttribute(38, "OnClickRefresh", EventCallback.Factory.Create(this, RefreshListProgettoAllegati));
            builder.AddAttribute(39, "MinHeight", "180px");
            // The lower panel reuses the shared tree-grid fragment. The lambda stores the rendered
            // grid so the selection handlers can query it.
            builder.AddAttribute(40, "Content", AllegatiTreeGrid(_progettoAllegati,
                                                                 OnProgettoAllegatiRowSelected,
                                                                 OnProgettoAllegatiRowDeselected,
                                                                 grid => _treeGridProgettoAllegati = grid));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the Allegati tab: the filtered attachment tree on top and, below it, the projects
        /// that use the single selected attachment.
        /// </summary>
        private void BuildAllegatiTab(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "attachmentsAttachments");
            builder.AddAttribute(2, "class", "control-section row");
            builder.AddAttribute(3, "style", "min-height:300px");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col my-3");
            builder.AddAttribute(6, "style", "min-width:100%;max-width:100%;height:stretch;min-height:180px");
            builder.OpenComponent<GenericCard>(7);
            builder.AddAttribute(8, "Title", "Allegati opera");
            builder.AddAttribute(9, "OnClickNew", EventCallback.Factory.Create(this, OnAllegatiClickNew));
            builder.AddAttribute(10, "HideEdit", true);
            builder.AddAttribute(11, "OnClickDownload", EventCallback.Factory.Create(this, OnAllegatiClickDownload));
            // The same rules as the project grid apply here: Download needs exactly one selection
            // and Delete needs at least one.
            builder.AddAttribute(12, "DisableDownload", !(_selectedAllegati.Count == 1));
            builder.AddAttribute(13, "OnClickDelete", EventCallback.Factory.Create(this, OnAllegatiClickDelete));
            builder.AddAttribute(14, "DisableDelete", _selectedAllegati.Count == 0);
            builder.AddAttribute(15, "OnClickRefresh", EventCallback.Factory.Create(this, RefreshListAllegati));
            builder.AddAttribute(16, "MinHeight", "180px");
            // _filteredAllegati holds only root attachments; child rows appear through the tree
            // grid's Children mapping.
            builder.AddAttribute(17, "Content", AllegatiTreeGrid(_filteredAllegati,
                                                                 OnAllegatiRowSelected,
                                                                 OnAllegatiRowDeselected,
                                                                 grid => _treeGridAllegati = grid));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "id", "attachmentsProjects");
            builder.AddAttribute(20, "class", "control-section row");
            builder.AddAttribute(21, "style", "min-height:300px");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "col my-3");
            builder.AddAttribute(24, "style", "min-width:100%;max-width:100%;height:stretch;min-height:180px");
            builder.OpenComponent<DataGridCard>(25);
            builder.AddAttribute(26, "DataSource", (IEnumerable<object>)_allegatoProgetti);
            builder.AddAttribute(27, "DataType", typeof(ProgettoModel));
            builder.AddAttribute(28, "ColumnInfo", _projectColumnInfo);
            // The projects panel is read-only here: it has no New or Delete, and Edit only
            // navigates to a single selected project.
            builder.AddAttribute(29, "DisableNew", true);
            builder.AddAttribute(30, "DisableDelete", true);
            builder.AddAttribute(31, "OnClickEdit", EventCallback.Factory.Create<object>(this, OnAllegatoProgettiClickEdit));
            builder.AddAttribute(32, "DisableEdit", !(_selectedAllegatoProgetti.Count == 1));
            builder.AddAttribute(33, "DisableDownload", true);
            builder.AddAttribute(34, "OnClickRefresh", EventCallback.Factory.Create(this, RefreshListAllegatoProgetti));
            builder.AddAttribute(35, "MultiSelect", true);
            builder.AddAttribute(36, "OnRowSelectionChanged", EventCallback.Factory.Create<object[]>(this, OnAllegatoProgettiSelectionChanged));
            // Shares the project double-click handler, so a double click opens that project's
            // page.
            builder.AddAttribute(37, "OnRecordDoubleClick", EventCallback.Factory.Create<object>(this, OnProgettiDoubleClick));
            builder.AddAttribute(38, "Title", "Progetti che usano l'allegato selezionato");
            builder.AddAttribute(39, "NoRecordsString", "Nessun progetto trovato");
            builder.AddAttribute(40, "MinHeight", "180px");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Returns the tree-grid fragment used by both tabs. It is parameterized by data source,
        /// selection callbacks and a setter that stores the rendered grid. Both instances share the
        /// double-click download handler and the conversion column template.
        /// </summary>
        private RenderFragment AllegatiTreeGrid(IEnumerable<AllegatoModel> dataSource,
                                                Func<RowSelectEventArgs<AllegatoModel>, Task> onRowSelected,
                                                Func<RowDeselectEventArgs<AllegatoModel>, Task> onRowDeselected,
                                                Action<SfTreeGrid<AllegatoModel>> setReference)
        {
            return builder =>
            {
                builder.OpenComponent<SfTreeGrid<AllegatoModel>>(0);
                builder.AddAttribute(1, "DataSource", dataSource);
                // Nested rows come from each AllegatoModel's Children property, and the expand
                // arrows sit in column 0.
                builder.AddAttribute(2, "ChildMapping", "Children");
                builder.AddAttribute(3, "TreeColumnIndex", 0);
                builder.AddAttribute(4, "AllowPaging", false);
                // Multiple row selection is allowed. Both callbacks re-read the whole selection
                // from the grid rather than tracking single rows.
                builder.AddAttribute(5, "AllowSelection", true);
                builder.AddAttribute(6, "Width", "100%");
                builder.AddAttribute(7, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<TreeGridSelectionSettings>(8);
                    grid.AddAttribute(9, "Type", Syncfusion.Blazor.Grids.SelectionType.Multiple);
                    grid.AddAttribute(10, "Mode", Syncfusion.Blazor.Grids.SelectionMode.Row);
                    grid.CloseComponent();

                    grid.OpenComponent<TreeGridEvents<AllegatoModel>>(11);
                    grid.AddAttribute(12, "RowSelected", EventCallback.Factory.Create(this, onRowSelected));
                    grid.AddAttribute(13, "RowDeselected", EventCallback.Factory.Create(this, onRowDeselected));
                    // Double-clicking any row, root or child, downloads that attachment.
                    grid.AddAttribute(14, "OnRecordDoubleClick", EventCallback.Factory.Create<RecordDoubleClickEventArgs<AllegatoModel>>(this, OnAllegatiDoubleClick));
                    grid.CloseComponent();

                    grid.OpenComponent<TreeGridColumns>(15);
                    grid.AddAttribute(16, "ChildContent", (RenderFragment)(columns =>
                    {
                        columns.OpenComponent<TreeGridColumn>(17);
                        columns.AddAttribute(18, "Field", "FileName");
                        columns.AddAttribute(19, "HeaderText", "Nome file");
                        columns.AddAttribute(20, "Width", "50%");
                        columns.AddAttribute(21, "AllowEditing", false);
                        columns.CloseComponent();

                        // The column headed "Dimensione" shows the model's TextLine2 value.
                        columns.OpenComponent<TreeGridColumn>(22);
                        columns.AddAttribute(23, "Field", "TextLine2");
                        columns.AddAttribute(24, "HeaderText", "Dimensione");
                        columns.AddAttribute(25, "Width", "15%");
                        columns.AddAttribute(26, "AllowEditing", false);
                        columns.CloseComponent();

                        columns.OpenComponent<TreeGridColumn>(27);
                        columns.AddAttribute(28, "Field", "UploadDateTime");
                        columns.AddAttribute(29, "HeaderText", "Ultimo upload");
                        columns.AddAttribute(30, "Width", "15%");
                        columns.AddAttribute(31, "AllowEditing", false);
                        columns.CloseComponent();

                        columns.OpenComponent<TreeGridColumn>(32);
                        columns.AddAttribute(33, "HeaderText", "Conversione");
                        columns.AddAttribute(34, "Width", "20%");
                        columns.AddAttribute(35, "AllowEditing", false);
                        // This column has no Field; each cell is drawn by ConversionTemplate from
                        // the row object.
                        columns.AddAttribute(36, "Template", new RenderFragment<object>(ConversionTemplate));
                        columns.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                // Runs after the grid renders and hands the real instance to the caller's setter,
                // which replaces the placeholder field.
                builder.AddComponentReferenceCapture(37, reference => setReference((SfTreeGrid<AllegatoModel>)reference));
                builder.CloseComponent();
            };
        }

        /// <summary>
        /// Draws the conversion cell for one row from its ConversionState. ToConvert shows a blue
        /// icon and a Converti button. Converting shows only an icon. Converted and Failed show a
        /// green or red icon and a button that calls OnAllegatiClickDeconverti. Any other state
        /// gives an empty div.
        /// </summary>
        private RenderFragment ConversionTemplate(object context)
        {
            return builder =>
            {
                // The row object arrives as object and is cast back to AllegatoModel to read its
                // state and Id.
                AllegatoConversionState state = (context as AllegatoModel).ConversionState;
                // The Id is captured in a local so each row's button lambda calls the handler with
                // its own attachment.
                Guid guid = (context as AllegatoModel).Id;
                // The trailing space keeps the appended colour a separate class, for example "...
                // e-grid-tick color-green".
                string iconCss = "e-inherit e-icons pe-sm-3 icon-sostituisci-file-ifc e-grid-tick ";
                string colorCss = "";
                try
                {
                    // Each branch uses its own range of sequence numbers (0–9, 10–12, 13–20,
                    // 21–28, 29), so a change of state is diffed as different content rather than
                    // patched in place.
                    switch (state)
                    {
                        case AllegatoConversionState.ToConvert:
                            colorCss = "color-primary";
                            builder.OpenElement(0, "div");
                            builder.OpenComponent<SfIcon>(1);
                            builder.AddAttribute(2, "IconCss", iconCss + colorCss);
                            builder.CloseComponent();
                            builder.OpenComponent<SfButton>(3);
                            builder.AddAttribute(4, "CssClass", "e-btn-blue");
                            builder.AddAttribute(5, "IconCss", "e-icons icon-impostazioni");
                            builder.AddAttribute(6, "IconPosition", Syncfusion.Blazor.Buttons.IconPosition.Left);
                            // Starts a server-side conversion of this attachment.
                            builder.AddAttribute(7, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, e => OnAllegatiClickConverti(guid)));
                            builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddContent(9, "Converti")));
                            builder.CloseComponent();
                            builder.CloseElement();
                            break;
                        case AllegatoConversionState.Converting:
                            colorCss = "color-secondary";
                            builder.OpenElement(10, "div");
                            builder.OpenComponent<SfIcon>(11);
                            builder.AddAttribute(12, "IconCss", iconCss + colorCss);
                            builder.CloseComponent();
                            builder.CloseElement();
                            break;
                        case AllegatoConversionState.Converted:
                            colorCss = "color-green";
                            builder.OpenElement(13, "div");
                            builder.OpenComponent<SfIcon>(14);
                            builder.AddAttribute(15, "IconCss", iconCss + colorCss);
                            builder.CloseComponent();
                            builder.OpenComponent<SfButton>(16);
                            builder.AddAttribute(17, "CssClass", "e-btn-blue");
                            builder.AddAttribute(18, "IconCss", "e-icons icon-annulla-azione");
                            builder.AddAttribute(19, "IconPosition", Syncfusion.Blazor.Buttons.IconPosition.Left);
                            // Both Converted and Failed rows get the same button, which asks the
                            // server to undo the conversion.
                            builder.AddAttribute(20, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, e => OnAllegatiClickDeconverti(guid)));
                            builder.CloseComponent();
                            builder.CloseElement();
                            break;
                        case AllegatoConversionState.Failed:
                            colorCss = "color-red";
                            builder.OpenElement(21, "div");
                            builder.OpenComponent<SfIcon>(22);
                            builder.AddAttribute(23, "IconCss", iconCss + colorCss);
                            builder.CloseComponent();
                            builder.OpenComponent<SfButton>(24);
                            builder.AddAttribute(25, "CssClass", "e-btn-blue");
                            builder.AddAttribute(26, "IconCss", "e-icons icon-annulla-azione");
                            builder.AddAttribute(27, "IconPosition", Syncfusion.Blazor.Buttons.IconPosition.Left);
                            builder.AddAttribute(28, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, e => OnAllegatiClickDeconverti(guid)));
                            builder.CloseComponent();
                            builder.CloseElement();
                            break;
                        default:
                            builder.AddMarkupContent(29, "<div></div>");
                            break;
                    }
                }
                catch
                {
                }
            };
        }

        /// <summary>
        /// The project upload dialog is modal and 400px wide. Its uploader waits for the user to
        /// start the upload, sends files in chunks to UploadProgettiUrl, reloads projects on
        /// success and alerts on failure.
        /// </summary>
        private void BuildUploadProgettiDialog(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfDialog>(0);
            builder.AddAttribute(1, "Width", "400px");
            builder.AddAttribute(2, "Visible", _uploadProgettiPopupVisible);
            builder.AddAttribute(3, "ShowCloseIcon", true);
            builder.AddAttribute(4, "IsModal", true);
            // Resets the flag when the dialog closes itself. The next "New" click then flips it
            // from false to true, which shows the dialog again.
            builder.AddAttribute(5, "onclose", new Func<bool>(() => _uploadProgettiPopupVisible = false));
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<DialogTemplates>(7);
                dialog.AddAttribute(8, "Header", (RenderFragment)(header => header.AddContent(9, "Upload Progetti")));
                dialog.AddAttribute(10, "Content", (RenderFragment)(content =>
                {
                    content.OpenComponent<SfUploader>(11);
                    content.AddAttribute(12, "ID", "uploaderProgetti");
                    content.AddAttribute(13, "AllowMultiple", true);
                    content.AddAttribute(14, "ShowProgressBar", true);
                    // Setting double.MaxValue as the limit puts no practical size cap on files on
                    // the client side.
                    content.AddAttribute(15, "MaxFileSize", double.MaxValue);
                    // Selected files are not sent until the user starts the upload from the
                    // uploader.
                    content.AddAttribute(16, "AutoUpload", false);
                    content.AddAttribute(17, "ChildContent", (RenderFragment)(uploader =>
                    {
                        uploader.OpenComponent<UploaderEvents>(18);
                        // Both uploaders use OnBeforeUpload to add the token and form fields
                        // before sending.
                        uploader.AddAttribute(19, "BeforeUpload", EventCallback.Factory.Create<BeforeUploadEventArgs>(this, OnBeforeUpload));
                        uploader.AddAttribute(20, "Success", EventCallback.Factory.Create<SuccessEventArgs>(this, OnUploadProgettiSuccess));
                        uploader.AddAttribute(21, "OnFailure", EventCallback.Factory.Create<FailureEventArgs>(this, OnUploadProgettiFailure));
                        uploader.CloseComponent();

                        uploader.OpenComponent<UploaderAsyncSettings>(22);
                        uploader.AddAttribute(23, "SaveUrl", UploadProgettiUrl);
                        // Project files are sent in chunks of _fileChunkSize bytes, the chunk size
                        // OnBeforeUpload tells the server. For example, a 12 MB file goes in 12 requests.
                        uploader.AddAttribute(24, "ChunkSize", (double)_fileChunkSize);
                        uploader.CloseComponent();
                    }));
                    // Stores the rendered uploader instance in _uploaderProgetti.
                    content.AddComponentReferenceCapture(25, reference => _uploaderProgetti = (SfUploader)reference);
                    content.CloseComponent();
                }));
                dialog.CloseComponent();

                dialog.OpenComponent<DialogButtons>(26);
                dialog.AddAttribute(27, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<DialogButton>(28);
                    buttons.AddAttribute(29, "CssClass", "e-btn-blue");
                    buttons.AddAttribute(30, "Content", "Chiudi");
                    // Chiudi only hides the dialog; files already sent are not affected.
                    buttons.AddAttribute(31, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => _uploadProgettiPopupVisible = false));
                    buttons.CloseComponent();
                }));
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The attachment upload dialog is built like the project one, but also hooks the start,
        /// chunk and file-selection events. A chunk failure is sent to the same handler as a
        /// whole-file failure.
        /// </summary>
        private void BuildUploadAllegatiDialog(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfDialog>(0);
            builder.AddAttribute(1, "Width", "400px");
            builder.AddAttribute(2, "Visible", _uploadAllegatiPopupVisible);
            builder.AddAttribute(3, "ShowCloseIcon", true);
            builder.AddAttribute(4, "IsModal", true);
            builder.AddAttribute(5, "onclose", new Func<bool>(() => _uploadAllegatiPopupVisible = false));
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<DialogTemplates>(7);
                dialog.AddAttribute(8, "Header", (RenderFragment)(header => header.AddContent(9, "Upload Allegati")));
                dialog.AddAttribute(10, "Content", (RenderFragment)(content =>
                {
                    content.OpenComponent<SfUploader>(11);
                    content.AddAttribute(12, "ID", "uploadFiles");
                    content.AddAttribute(13, "AllowMultiple", true);
                    content.AddAttribute(14, "ShowProgressBar", true);
                    content.AddAttribute(15, "MaxFileSize", double.MaxValue);
                    content.AddAttribute(16, "AutoUpload", false);
                    content.AddAttribute(17, "ChildContent", (RenderFragment)(uploader =>
                    {
                        uploader.OpenComponent<UploaderEvents>(18);
                        uploader.AddAttribute(19, "BeforeUpload", EventCallback.Factory.Create<BeforeUploadEventArgs>(this, OnBeforeUpload));
                        // These three events go to handlers with empty bodies.
                        uploader.AddAttribute(20, "OnUploadStart", EventCallback.Factory.Create<UploadingEventArgs>(this, OnUploadStart));
                        uploader.AddAttribute(21, "OnChunkUploadStart", EventCallback.Factory.Create<UploadingEventArgs>(this, OnChunkUploadStart));
                        uploader.AddAttribute(22, "FileSelected", EventCallback.Factory.Create<SelectedEventArgs>(this, OnFileSelected));
                        uploader.AddAttribute(23, "Success", EventCallback.Factory.Create<SuccessEventArgs>(this, OnUploadAllegatiSuccess));
                        uploader.AddAttribute(24, "OnFailure", EventCallback.Factory.Create<FailureEventArgs>(this, OnUploadAllegatiFailure));
                        // A failing chunk raises the same alert as a failed file, so the user sees
                        // an alert for each failure event.
                        uploader.AddAttribute(25, "OnChunkFailure", EventCallback.Factory.Create<FailureEventArgs>(this, OnUploadAllegatiFailure));
                        uploader.CloseComponent();

                        uploader.OpenComponent<UploaderAsyncSettings>(26);
                        uploader.AddAttribute(27, "SaveUrl", UploadAllegatiUrl);
                        // Uses the same chunk size that OnBeforeUpload reports to the server in
                        // the chunkSize field.
                        uploader.AddAttribute(28, "ChunkSize", (double)_fileChunkSize);
                        uploader.CloseComponent();
                    }));
                    content.AddComponentReferenceCapture(29, reference => _uploaderAllegati = (SfUploader)reference);
                    content.CloseComponent();
                }));
                dialog.CloseComponent();

                dialog.OpenComponent<DialogButtons>(30);
                dialog.AddAttribute(31, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<DialogButton>(32);
                    buttons.AddAttribute(33, "CssClass", "e-btn-blue");
                    buttons.AddAttribute(34, "Content", "Chiudi");
                    buttons.AddAttribute(35, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => _uploadAllegatiPopupVisible = false));
                    buttons.CloseComponent();
                }));
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Clears any earlier error, then loads the opera. If that fails it returns at once,
        /// leaving the name, breadcrumbs and both lists empty. Otherwise it loads projects and then
        /// attachments and applies the current search text.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _requestError = false;
            _requestErrorMessage = "";

            // GET on the "opere" resource with the opera Id as the item key.
            JoinWebApiClient.RequestResult<OperaDto> operaResult = await _apiClient.JsonGetAsync<OperaDto>("opere", OperaId.ToString());
            if (!operaResult.Success)
            {
                _requestError = true;
                _requestErrorMessage = "Errore scaricamento dati - opere";
                return;
            }

            _operaNome = operaResult.ResponseContentData.Nome;

            // The second crumb links back to this page and shows "[nome sconosciuto]" when the
            // loaded name is blank.
            _breadcrumbs = new List<(string, string)>
            {
                new ("Opere", "/opere"),
                new (string.IsNullOrWhiteSpace(_operaNome) ? "[nome sconosciuto]" : _operaNome, "/opere/" + OperaId.ToString())
            };

            // Each refresh sets its own error message on failure. A failing project request does
            // not stop the attachment request, so the later failure's message is the one shown.
            await RefreshListProgetti();
            await RefreshListAllegati();

            // A null argument keeps _filter as it is, initially empty, and rebuilds both filtered
            // collections.
            OnSearchInput(null);

            Log.Information("Accesso alla pagina di riepilogo delle opere.");
        }

        /// <summary>
        /// Has the signature of a NavigationManager.LocationChanged handler and writes the new
        /// location to the log.
        /// </summary>
        private void OnLocationChanged(object? source, LocationChangedEventArgs e)
        {
            Log.Information(e.Location);
        }

        /// <summary>
        /// Fetches the opera's projects with an operaId query parameter and maps them through
        /// AutoMapper. It then refills _progetti in place and rebuilds the grid collection. On
        /// failure it sets the error and keeps the previous list.
        /// </summary>
        private async Task RefreshListProgetti()
        {
            JoinWebApiClient.RequestResult<List<ProgettoModel>> result = await _apiClient.JsonGetAsync<List<ProgettoModel>>("progetti", null,
                new Dictionary<string, string>
                {
                    {"operaId", OperaId.ToString() }
                });
            if (!result.Success)
            {
                _requestError = true;
                _requestErrorMessage = "Errore scaricamento dati - progetti";
                return;
            }

            // The mapper produces a new list, whose items are then copied into the existing
            // _progetti.
            List<ProgettoModel>? converted = _mapper.Map<List<ProgettoModel>>(result.ResponseContentData);

            _progetti.Clear();
            foreach (ProgettoModel p in converted)
            {
                _progetti.Add(p);
            }
            // Called without the search text, so every project shows until the filter is applied
            // again; callers that need it reapply _filter themselves.
            LoadFilteredProgettiItems();
        }
        /// <summary>
        /// Rebuilds the lower panel of the Progetti tab from the attachments already in memory,
        /// with no API call. With zero or several projects selected the panel stays empty.
        /// </summary>
        private void RefreshListProgettoAllegati()
        {
            _progettoAllegati.Clear();
            if(_selectedProgetti.Count() == 1)
            {
                // The search runs over _allegati, the full unfiltered list, so the text filter
                // does not narrow this panel. Child attachments are included whenever their
                // Progetti list contains the project Id, unless their parent is included too: the
                // tree grid already shows them under it through the "Children" mapping.
                Guid progettoId = _selectedProgetti.First().Id;
                // Example: root A and its child B both list project P, so only A is added and B
                // appears under it. If only B lists P, B is added as a root row.
                foreach(AllegatoModel a in _allegati.FindAll(x => x.Progetti.Contains(progettoId)
                                                                  && !_allegati.Any(p => p.Id == x.ParentId && p.Progetti.Contains(progettoId))))
                {
                    _progettoAllegati.Add(a);
                }
            }
            // Re-renders even when the panel was only emptied.
            StateHasChanged();
        }
        /// <summary>
        /// Fetches the opera's attachments with an operaId query parameter, maps the DTOs to
        /// AllegatoModel and refills _allegati in place. On failure it sets the error and keeps the
        /// previous list and selection.
        /// </summary>
        private async Task RefreshListAllegati()
        {
            JoinWebApiClient.RequestResult<List<AllegatoDto>> result = await _apiClient.JsonGetAsync<List<AllegatoDto>>("allegati", null,
                new Dictionary<string, string>
                {
                    {"operaId", OperaId.ToString() }
                });
            if (!result.Success)
            {
                _requestError = true;
                _requestErrorMessage = "Errore scaricamento dati - allegati";
                return;
            }

            List<AllegatoModel>? converted = _mapper.Map<List<AllegatoModel>>(result.ResponseContentData);
            _allegati.Clear();
            foreach (AllegatoModel a in converted)
            {
                _allegati.Add(a);
            }
            // Like the project refresh, this shows every root attachment regardless of the search
            // box.
            LoadFilteredAllegatiItems();
            // The reloaded rows show unselected, so the selection and the panel it fills start empty.
            _selectedAllegati.Clear();
            // With the selection just emptied, this call clears the "projects using the
            // attachment" panel.
            RefreshListAllegatoProgetti();
        }

        /// <summary>
        /// Lists the projects whose Id appears in the single selected attachment's Progetti,
        /// keeping _progetti order. Zero or several selected attachments leave the panel empty. The
        /// search text does not narrow this panel.
        /// </summary>
        private void RefreshListAllegatoProgetti()
        {
            _allegatoProgetti.Clear();
            if (_selectedAllegati.Count() == 1)
            {
                foreach (ProgettoModel p in _progetti.FindAll(x => _selectedAllegati.First().Progetti.Contains(x.Id)))
                {
                    _allegatoProgetti.Add(p);
                }
            }
            StateHasChanged();
        }

        /// <summary>
        /// Rebuilds the project grid collection. A null or whitespace value lists every project
        /// sorted by Nome. Otherwise it keeps names containing the value, ignoring case under the
        /// current culture; for example "nord" matches "Torre Nord", and the matches are sorted by
        /// Nome.
        /// </summary>
        private void LoadFilteredProgettiItems(string? value = null)
        {
            _filteredProgetti.Clear();

            IOrderedEnumerable<ProgettoModel> model = string.IsNullOrWhiteSpace(value)
                    ? _progetti.OrderBy(i => i.Nome)
                    : _progetti.Where(i => i.Nome.Contains(value, StringComparison.CurrentCultureIgnoreCase))
                               .OrderBy(i => i.Nome);

            // Items are added one by one to the same collection, so the bound grid sees each
            // change.
            foreach (ProgettoModel progetto in model)
            {
                _filteredProgetti.Add(progetto);
            }
            StateHasChanged();
        }
        /// <summary>
        /// Rebuilds the attachment tree's root collection with the same filtering rule, using
        /// FileName in place of Nome and then dropping child attachments.
        /// </summary>
        private void LoadFilteredAllegatiItems(string? value = null)
        {
            _filteredAllegati.Clear();

            IOrderedEnumerable<AllegatoModel> model = string.IsNullOrWhiteSpace(value)
                    ? _allegati.OrderBy(i => i.FileName)
                    : _allegati.Where(i => i.FileName.Contains(value, StringComparison.CurrentCultureIgnoreCase))
                               .OrderBy(i => i.FileName);

            foreach (AllegatoModel fileItem in model)
            {
                // Only roots are added, so the filter is tested only against root file names. A
                // child named "b.pdf" under a root "a.dwg" disappears with its root when the
                // filter is "pdf".
                if (fileItem.ParentId == null || fileItem.ParentId == Guid.Empty)
                {
                    _filteredAllegati.Add(fileItem);
                }
            }
            StateHasChanged();
        }

        /// <summary>
        /// The flag alone shows the dialog, because the event callback triggers a re-render.
        /// </summary>
        private void OnProgettiClickNew()
        {
            _uploadProgettiPopupVisible = true;
        }
        
        /// <summary>
        /// The grid passes the row as object; a null value means no row was hit, so nothing
        /// happens.
        /// </summary>
        private void OnProgettiDoubleClick(object value)
        {
            if(value != null)
            {
                ProgettoModel progetto = (ProgettoModel)value;
                // Project pages live at "/progetti/{IdString}".
                string editUrl = "/progetti/" + progetto.IdString;
                _navigation.NavigateTo(editUrl);
            }
        }
        
        /// <summary>
        /// Uses the first selected project. The grid enables Edit only when exactly one is
        /// selected.
        /// </summary>
        private void OnProgettiClickEdit()
        {
            if (_selectedProgetti != null && _selectedProgetti.Count > 0)
            {
                string editUrl = "/progetti/" + _selectedProgetti[0].IdString;
                _navigation.NavigateTo(editUrl);
            }
        }

        /// <summary>
        /// Same as OnProgettiClickEdit, but for the projects panel of the Allegati tab.
        /// </summary>
        private void OnAllegatoProgettiClickEdit()
        {
            if (_selectedAllegatoProgetti != null && _selectedAllegatoProgetti.Count > 0)
            {
                string editUrl = "/progetti/" + _selectedAllegatoProgetti[0].IdString;
                _navigation.NavigateTo(editUrl);
            }
        }
        
        /// <summary>
        /// Deletes the selected projects one request at a time. It stops at the first failure,
        /// keeping deletions that already succeeded. Then it reloads the list and reapplies the
        /// search text.
        /// </summary>
        private async Task OnProgettiClickDelete()
        {
            foreach (ProgettoModel p in _selectedProgetti)
            {
                JoinWebApiClient.RequestResult result = await _apiClient.JsonDeleteAsync("progetti", p.IdString);
                if (!result.Success)
                {
                    _requestError = true;
                    _requestErrorMessage = "Errore eliminazione progetti";
                    break;
                }
            }

            await RefreshListProgetti();
            // Needed because RefreshListProgetti rebuilds the grid collection without the filter.
            LoadFilteredProgettiItems(_filter);
        }

        /// <summary>
        /// Rebuilds _selectedProgetti from the rows the grid reports, ordered by Nome. Only a
        /// non-empty selection refreshes the attachments panel.
        /// </summary>
        private void OnProgettiSelectionChanged(object[] value)
        {
            if (value != null && value.Length > 0)
            {
                // The join matches by Id and yields the instances held in _filteredProgetti rather
                // than the objects the grid passed. Distinct keeps a project from appearing twice.
                _selectedProgetti = _filteredProgetti.Join (
                                value,
                                f => f.Id,
                                v => (v as ProgettoModel).Id,
                                (f, v) => new { f, v }
                            )
                            .OrderBy( a => a.f.Nome)
                            .Select(a => a.f)
                            .Distinct()
                            .ToList();

                RefreshListProgettoAllegati();
            }
            else
            {
                _selectedProgetti.Clear();
            }

            StateHasChanged();
        }

        /// <summary>
        /// Row select and row deselect both recompute the whole selection from the grid.
        /// </summary>
        private async Task OnProgettoAllegatiRowSelected(RowSelectEventArgs<AllegatoModel> args)
        {
            await OnProgettoAllegatiSelectionChanged();
        }
        private async Task OnProgettoAllegatiRowDeselected(RowDeselectEventArgs<AllegatoModel> args)
        {
            await OnProgettoAllegatiSelectionChanged();
        }
        private async Task OnProgettoAllegatiSelectionChanged()
        {

            // Reads the captured grid instance, so it only works after the tree grid has rendered
            // and set _treeGridProgettoAllegati.
            List<AllegatoModel> selection = await _treeGridProgettoAllegati.GetSelectedRecordsAsync();

            if (selection != null && selection.Count > 0)
            {
                // Matched against _allegati, since a child row shown under its parent is not a
                // root of _progettoAllegati.
                _selectedProgettoAllegati = _allegati.Join(
                                selection,
                                a => a.Id,
                                v => v.Id,
                                (a, v) => new { a, v }
                            )
                            .OrderBy(a => a.a.TextLine1)
                            .Select(a => a.a)
                            .Distinct()
                            .ToList();
            }
            else
            {
                // Clearing the selection leaves Download disabled on the next render.
                _selectedProgettoAllegati.Clear();
            }
            
            StateHasChanged();
        }

        /// <summary>
        /// Downloads each selected attachment in turn; the button is enabled only when exactly one
        /// is selected.
        /// </summary>
        private async Task OnProgettoAllegatiClickDownload()
        {
            foreach (AllegatoModel allegato in _selectedProgettoAllegati)
            {
                await DownloadAllegatoToBrowser(allegato);
            }
        }

        /// <summary>
        /// Shows the attachment upload dialog by setting its visibility flag.
        /// </summary>
        private void OnAllegatiClickNew()
        {
            _uploadAllegatiPopupVisible = true;
        }

        /// <summary>
        /// Used by both tree grids. A missing row or missing row data is ignored.
        /// </summary>
        private async Task OnAllegatiDoubleClick(RecordDoubleClickEventArgs<AllegatoModel> args)
        {
            if (args?.RowData != null)
            {
                await DownloadAllegatoToBrowser(args.RowData);
            }
        }
        /// <summary>
        /// Same as the panel download, but over the Allegati tab selection.
        /// </summary>
        private async Task OnAllegatiClickDownload()
        {
            foreach (AllegatoModel allegato in _selectedAllegati)
            {
                await DownloadAllegatoToBrowser(allegato);
            }
        }

        /// <summary>
        /// Calls the browser-side function downloadFileFromUrl with the file name and a download
        /// URL. The URL carries the opera Id, the attachment Id and a decompress flag. Compressed
        /// goes through ToString().ToLower(), so true becomes "true" rather than "True".
        /// </summary>
        private async Task DownloadAllegatoToBrowser(AllegatoModel allegato)
        {
            await _jsRuntime.InvokeVoidAsync(
                "downloadFileFromUrl",
                allegato.FileName,
                _apiClient.GetBaseUrl() + "allegati/download"
                    + "?operaId=" + OperaId.ToString()
                    + "&uploadGuid=" + allegato.IdString
                    + "&decompress=" + allegato.Compressed.ToString().ToLower());
        }

        /// <summary>
        /// Deletes the selected attachments one by one, stopping at the first failure. Then it
        /// reloads the list, which also clears the selection, and reapplies the search text.
        /// </summary>
        private async Task OnAllegatiClickDelete()
        {
            foreach(AllegatoModel a in _selectedAllegati)
            {
                JoinWebApiClient.RequestResult result = await _apiClient.JsonDeleteAsync("allegati", a.IdString);
                if (!result.Success)
                {
                    _requestError = true;
                    _requestErrorMessage = "Errore eliminazione file - allegato";
                    break;
                }
            }

            // The reload empties _selectedAllegati and the projects panel that depends on it.
            await RefreshListAllegati();
            LoadFilteredAllegatiItems(_filter);
        }

        /// <summary>
        /// Like the project panel, select and deselect both re-read the full selection.
        /// </summary>
        private async Task OnAllegatiRowSelected(RowSelectEventArgs<AllegatoModel> args)
        {
            await OnAllegatiSelectionChanged();
        }
        private async Task OnAllegatiRowDeselected(RowDeselectEventArgs<AllegatoModel> args)
        {
            await OnAllegatiSelectionChanged();
        }
        private async Task OnAllegatiSelectionChanged()
        {
            // Depends on _treeGridAllegati holding the rendered grid set by the reference capture.
            List<AllegatoModel> selection = await _treeGridAllegati.GetSelectedRecordsAsync();
            
            if (selection != null && selection.Count > 0)
            {
                // Selected rows are matched by Id against _allegati, which holds child attachments
                // as well as root ones. The result is ordered by TextLine1, and Distinct keeps an
                // attachment from being listed twice.
                _selectedAllegati =_allegati.Join(
                                selection,
                                f => f.Id,
                                v => v.Id,
                                (f, v) => new { f, v }
                            )
                            .OrderBy(a => a.f.TextLine1)
                            .Select(a => a.f)
                            .Distinct()
                            .ToList(); 

                // Only a non-empty selection refreshes the projects panel.
                RefreshListAllegatoProgetti();
            }
            else
            {
                _selectedAllegati.Clear();
            }
            
            StateHasChanged();
        }

        /// <summary>
        /// Rebuilds the selection of the "projects using the attachment" grid by Id, from instances
        /// held in _allegatoProgetti and ordered by Nome.
        /// </summary>
        private void OnAllegatoProgettiSelectionChanged(object[] value)
        {
            if (value != null && value.Length > 0)
            {
                _selectedAllegatoProgetti = _allegatoProgetti.Join(
                                value,
                                p => p.Id,
                                v => (v as ProgettoModel).Id,
                                (p, v) => new { p, v }
                            )
                            .OrderBy(a => a.p.Nome)
                            .Select(a => a.p)
                            .Distinct()
                            .ToList();
            }
            else
            {
                _selectedAllegatoProgetti.Clear();
            }

            StateHasChanged();
        }

        /// <summary>
        /// Sends a PATCH to allegati/convert3D with the attachment Id as the sourceUploadGuid query
        /// parameter and no body. The list is not reloaded here, so the conversion column changes
        /// once the attachments are refreshed.
        /// </summary>
        private async Task OnAllegatiClickConverti(Guid uploadGuid)
        {
            JoinWebApiClient.RequestResult result = await _apiClient.JsonSendAsync("allegati/convert3D", HttpMethod.Patch,
                new Dictionary<string, string>
                {
                    {"sourceUploadGuid", uploadGuid.ToString() }
                }, null);
            if (!result.Success)
            {
                _requestError = true;
                _requestErrorMessage = "Conversione fallita";
            }
        }
        /// <summary>
        /// Sends a PATCH to allegati/unconvert3D in the same way, then reloads the attachments
        /// whether or not the request succeeded, and reapplies the search text.
        /// </summary>
        private async Task OnAllegatiClickDeconverti(Guid uploadGuid)
        {
            JoinWebApiClient.RequestResult result = await _apiClient.JsonSendAsync("allegati/unconvert3D", HttpMethod.Patch,
                new Dictionary<string, string>
                {
                    {"sourceUploadGuid", uploadGuid.ToString() }
                }, null);
            if (!result.Success)
            {
                _requestError = true;
                _requestErrorMessage = "Deconversione fallita";
            }
            await RefreshListAllegati();
            LoadFilteredAllegatiItems(_filter);
        }

        /// <summary>
        /// Runs before each upload starts. It adds a bearer Authorization header from the API
        /// client's token, sends credentials, and attaches form fields: the opera Id, a newly
        /// generated upload Id, the chunk size, and two flags set to false.
        /// </summary>
        private void OnBeforeUpload(BeforeUploadEventArgs args)
        {
            Guid uploadGuid = Guid.NewGuid(); // Il guid deve inseguirlo lato client altrimenti non so come recuperarlo ( args non ritorna il guid a questo punto )
            args.CurrentRequest = new List<object>
                {
                    new { Authorization = $"Bearer {_apiClient.BearerToken}"}
                };
            args.WithCredentials = true;
            // chunkSize comes from _fileChunkSize, the same value both uploaders use as ChunkSize,
            // so the size the server is told matches the chunks it receives.
            args.CustomFormData = new List<object>
                {
                    new { operaId = OperaId },
                    new { uploadGuid = uploadGuid },
                    new { chunkSize = _fileChunkSize },
                    new { isNuovaVersione = false },
                    new { replace_existing_file = false }
                };
        }
        /// <summary>
        /// These handlers have empty bodies, so the events wired to them change nothing on the
        /// page.
        /// </summary>
        private async Task OnUploadStart(UploadingEventArgs args) {  }
        private void OnChunkUploadStart(UploadingEventArgs args) { }
        private void OnProgressing(ProgressEventArgs args) { }
        private async Task OnFileSelected(SelectedEventArgs args) { }
        /// <summary>
        /// Reloads projects after a successful upload; the reload does not reapply the search text.
        /// </summary>
        private async Task OnUploadProgettiSuccess(SuccessEventArgs args)
        {
            await RefreshListProgetti();
        }
        /// <summary>
        /// Shows an alert naming the failed file and the status text returned for the request.
        /// </summary>
        private void OnUploadProgettiFailure(FailureEventArgs args) 
        {
            string failureMessage = "Il progetto " + args.File.Name + " non è stato caricato. "
                                                    + "Informazioni sull errore: "
                                                    + args.StatusText;
            _dialogService.AlertAsync(failureMessage, "Caricamento non riuscito", JoinWebUI.Utilities.DialogOptions.AlertOptions);
        }
        /// <summary>
        /// Reloads attachments after a successful upload, which also clears the attachment
        /// selection.
        /// </summary>
        private async Task OnUploadAllegatiSuccess(SuccessEventArgs args)
        {
            await RefreshListAllegati();
        }
        /// <summary>
        /// Serves both the OnFailure and OnChunkFailure events of the attachment uploader.
        /// </summary>
        private void OnUploadAllegatiFailure(FailureEventArgs args)
        {
            string failureMessage = "Il file " + args.File.Name + " non è stato caricato. "
                                                    + "Informazioni sull errore: "
                                                    + args.StatusText;
            _dialogService.AlertAsync(failureMessage, "Caricamento non riuscito", JoinWebUI.Utilities.DialogOptions.AlertOptions);
        }
        /// <summary>
        /// Only triggers a re-render; the tab index is not used.
        /// </summary>
        private void TabChanged(int activeTabIndex)
        {
            StateHasChanged();
        }

        /// <summary>
        /// Last text typed in the search box. Delete and deconversion reapply it after their
        /// reloads, and OnSearchInput(null) reuses it.
        /// </summary>
        private string _filter = string.Empty;

        /// <summary>
        /// Stores the new text when an event is given, then rebuilds both filtered collections from
        /// it. For example, typing "tor" narrows projects by Nome and root attachments by FileName
        /// at the same time.
        /// </summary>
        private void OnSearchInput(InputEventArgs? args)
        {
            // OnInitializedAsync passes null, so the stored filter is kept rather than
            // overwritten.
            if (args != null)
            {
                _filter = args.Value;
            }

            LoadFilteredProgettiItems(_filter);
            LoadFilteredAllegatiItems(_filter);

            StateHasChanged();
        }
    }
}
