/*
 * Renders a modal dialog, built by hand with a RenderTreeBuilder, that creates or edits a
 * permission linking a subject (a team or a user group) to an object (client, settore, opera or
 * progetto) together with a set of roles. When the parent makes it visible, OnParametersSet reads
 * PreSelectedTreeNode, decides which drop-downs are read-only, and replays the change handlers
 * from settore downward so that each list is filtered by the level above it. Each change handler
 * ends in UpdateRuoli, which looks up an existing permission for the current subject and the
 * deepest chosen object and rebuilds the role rows from it. OK sends a PUT when such a permission
 * exists and a POST otherwise, then passes the mapped result to OkCallback.
 */
using AutoMapper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ModelData.Dto;
using ModelData.Utilities;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Syncfusion.Blazor.Buttons;
using JoinWebUI.Models;
using JoinWebUI.Services;

namespace JoinWebUI.Components;

public class AddEditPermesso : ComponentBase
{
    #region Componenti Syncfusion
    /// <summary>
    /// Component references are filled in during rendering by AddComponentReferenceCapture, so they
    /// are null before the first render.
    /// </summary>
    private SfDropDownList<string, KeyValuePair<string, string>> _tipoSoggettoCombo = null;
    private SfDropDownList<Guid?, EntitaPermessiModel> _soggettoCombo = null;
    /// <summary>
    /// The selected ids are bound two-way to the drop-downs through Value and ValueChanged; null
    /// means nothing is chosen at that level.
    /// </summary>
    private Guid? _selectedSoggetto;
    private SfDropDownList<Guid? ,SettoreModel> _settoreCombo = null;
    private Guid? _selectedSettore;
    private SfDropDownList<Guid?, OperaModel> _operaCombo = null;
    private Guid? _selectedOpera;
    private SfDropDownList<Guid?, ProgettoModel> _progettoCombo = null;
    private Guid? _selectedProgetto;
    private Guid? _selectedComputoItem;
    private SfGrid<RuoloListItem> _gridRuoli = null;

    /// <summary>
    /// Read-only flags are set in OnParametersSet from what PreSelectedTreeNode already fixes; a
    /// read-only combo also hides its clear button.
    /// </summary>
    private bool _tipoSoggettoRO = false;
    /// <summary>
    /// Default subject type; it must match a key of the type drop-down's data source, Team or
    /// Gruppo.
    /// </summary>
    private string _tipoSoggetto = "Team";
    private bool _soggettoRO = false;
    private bool _settoreRO = false;
    private bool _operaRO = false;
    private bool _progettoRO = false;
    private bool _computoItemRO = false;
    #endregion

    [Inject]
    private IMapper _mapper { get; set; } = null;
    [Inject]
    private JoinWebApiClient _apiClient { get; set; } = null;

    [Parameter]
    public bool IsVisible { get; set; } = false;
    [Parameter]
    public EventCallback<PermessoModel> OkCallback { get; set; }
    [Parameter]
    public EventCallback CancelCallback { get; set; }
    [Parameter]
    public List<PermessoModel> Permessi { get; set; } = null;
    [Parameter]
    public ClienteModel Cliente { get; set; }
    [Parameter]
    public List<SettoreModel> Settori { get; set; }
    [Parameter]
    public List<OperaModel> Opere { get; set; }
    [Parameter]
    public List<ProgettoModel> Progetti { get; set; }
    [Parameter]
    public List<TeamModel> Teams { get; set; }
    [Parameter]
    public List<GruppoUtentiModel> Gruppi { get; set; }
    [Parameter]
    public List<RuoloModel> Ruoli { get; set; }
    [Parameter]
    public PermessiTreeNode PreSelectedTreeNode { get; set; }
    /// <summary>
    /// True only when the preselected node carries both a subject and an object; it shows the
    /// Ereditato column and lets UpdateRuoli fill the inherited flags.
    /// </summary>
    private bool Editing { get; set; }

    #region Template
    private string Header => Editing ?  "Modifica permesso" : "Nuovo permesso";
    /// <summary>
    /// OK stays disabled until a client is set, a subject is chosen and at least one role row is
    /// checked; while _markedRuoli is still null the count is taken as 0.
    /// </summary>
    private bool InvalidInput => Cliente == null || !_selectedSoggetto.HasValue || (_markedRuoli?.Count(x => x.Value) ?? 0) <= 0;

    /// <summary>
    /// The tree uses fixed literal sequence numbers, which Blazor's diffing relies on to match
    /// frames across renders, so a new frame needs a fresh number rather than a renumbering of the
    /// others.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Width", "480px");
        builder.AddComponentParameter(2, "CloseOnEscape", true);
        builder.AddComponentParameter(3, "ShowCloseIcon", true);
        builder.AddComponentParameter(4, "Visible", IsVisible);
        // Closing through Escape or the close icon only updates the local IsVisible; neither
        // OkCallback nor CancelCallback is raised.
        builder.AddComponentParameter(5, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => IsVisible = value));
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(7);
            dialog.AddAttribute(8, "Header", (RenderFragment)(header => header.AddContent(9, Header)));
            dialog.AddAttribute(10, "Content", (RenderFragment)BuildDialogContent);
            dialog.CloseComponent();

            dialog.OpenComponent<DialogButtons>(192);
            dialog.AddAttribute(193, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<DialogButton>(194);
                buttons.AddComponentParameter(195, "CssClass", "e-btn-yellow");
                buttons.AddComponentParameter(196, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OkClick));
                buttons.AddComponentParameter(197, "Content", "OK");
                buttons.AddComponentParameter(198, "IsPrimary", true);
                // Disabled is recomputed from InvalidInput on each render, so the button follows
                // checkbox and subject changes once the component re-renders.
                buttons.AddComponentParameter(199, "Disabled", InvalidInput);
                buttons.CloseComponent();

                buttons.OpenComponent<DialogButton>(201);
                buttons.AddComponentParameter(202, "CssClass", "e-btn-blue");
                buttons.AddComponentParameter(203, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelClick));
                buttons.AddComponentParameter(204, "Content", "Annulla");
                buttons.CloseComponent();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the dialog body: an object section with the client label and three cascading
    /// drop-downs, a subject section with the type and subject drop-downs, and the role grid.
    /// Cliente.Info is read directly, so Cliente must be set before the dialog renders.
    /// </summary>
    private void BuildDialogContent(RenderTreeBuilder content)
    {
        content.AddMarkupContent(11, "<div class=\"mt-0 mb-1\"><span><b>OGGETTO</b></span></div>");
        content.OpenElement(12, "div");
        content.AddAttribute(13, "class", "mt-0 mb-1");
        content.OpenElement(14, "span");
        content.AddContent(15, "Cliente: ");
        content.AddContent(16, Cliente.Info);
        content.CloseElement();
        content.CloseElement();

        // Settore
        content.OpenElement(18, "div");
        content.AddAttribute(19, "class", "mt-0 mb-1 d-flex justify-content-between align-items-center");
        content.AddMarkupContent(20, "<span>Settore:</span>");
        content.OpenComponent<SfDropDownList<Guid?, SettoreModel>>(21);
        content.AddComponentParameter(22, "DataSource", Settori);
        content.AddComponentParameter(23, "SortOrder", Syncfusion.Blazor.DropDowns.SortOrder.Ascending);
        content.AddComponentParameter(24, "Width", "70%");
        content.AddComponentParameter(25, "ShowClearButton", !_settoreRO);
        content.AddComponentParameter(26, "Readonly", _settoreRO);
        content.AddComponentParameter(27, "Value", _selectedSettore);
        // ValueChanged keeps the field in sync, while the ValueChange event registered below runs
        // the cascade handler for the level.
        content.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _selectedSettore = value));
        content.AddComponentParameter(29, "ValueExpression", (Expression<Func<Guid?>>)(() => _selectedSettore));
        content.AddAttribute(30, "ChildContent", (RenderFragment)(combo =>
        {
            combo.OpenComponent<DropDownListFieldSettings>(31);
            // Items are keyed by their Id and displayed by their Info text.
            combo.AddComponentParameter(32, "Value", "Id");
            combo.AddComponentParameter(33, "Text", "Info");
            combo.CloseComponent();
            combo.OpenComponent<DropDownListEvents<Guid?, SettoreModel>>(35);
            combo.AddComponentParameter(36, "ValueChange", EventCallback.Factory.Create<ChangeEventArgs<Guid?, SettoreModel>>(this, OnSettoreValueChange));
            combo.CloseComponent();
        }));
        content.AddComponentReferenceCapture(37, value => _settoreCombo = (SfDropDownList<Guid?, SettoreModel>)value);
        content.CloseComponent();
        content.CloseElement();

        // Opera
        content.OpenElement(39, "div");
        content.AddAttribute(40, "class", "mt-0 mb-1 d-flex justify-content-between align-items-center");
        content.AddMarkupContent(41, "<span>Opera:</span>");
        content.OpenComponent<SfDropDownList<Guid?, OperaModel>>(42);
        // FilteredOpere and FilteredProgetti are swapped for new collections by the handlers, so
        // the new instance reaches the combo on the next render.
        content.AddComponentParameter(43, "DataSource", FilteredOpere);
        content.AddComponentParameter(44, "SortOrder", Syncfusion.Blazor.DropDowns.SortOrder.Ascending);
        content.AddComponentParameter(45, "Width", "70%");
        content.AddComponentParameter(46, "ShowClearButton", !_operaRO);
        content.AddComponentParameter(47, "Readonly", _operaRO);
        content.AddComponentParameter(48, "Value", _selectedOpera);
        content.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _selectedOpera = value));
        content.AddComponentParameter(50, "ValueExpression", (Expression<Func<Guid?>>)(() => _selectedOpera));
        content.AddAttribute(51, "ChildContent", (RenderFragment)(combo =>
        {
            combo.OpenComponent<DropDownListFieldSettings>(52);
            combo.AddComponentParameter(53, "Value", "Id");
            combo.AddComponentParameter(54, "Text", "Info");
            combo.CloseComponent();
            combo.OpenComponent<DropDownListEvents<Guid?, OperaModel>>(56);
            combo.AddComponentParameter(57, "ValueChange", EventCallback.Factory.Create<ChangeEventArgs<Guid?, OperaModel>>(this, OnOperaValueChange));
            combo.CloseComponent();
        }));
        content.AddComponentReferenceCapture(58, value => _operaCombo = (SfDropDownList<Guid?, OperaModel>)value);
        content.CloseComponent();
        content.CloseElement();

        // Progetto
        content.OpenElement(60, "div");
        content.AddAttribute(61, "class", "mt-0 mb-1 d-flex justify-content-between align-items-center");
        content.AddMarkupContent(62, "<span>Progetto:</span>");
        content.OpenComponent<SfDropDownList<Guid?, ProgettoModel>>(63);
        content.AddComponentParameter(64, "DataSource", FilteredProgetti);
        content.AddComponentParameter(65, "SortOrder", Syncfusion.Blazor.DropDowns.SortOrder.Ascending);
        content.AddComponentParameter(66, "Width", "70%");
        content.AddComponentParameter(67, "ShowClearButton", !_progettoRO);
        content.AddComponentParameter(68, "Readonly", _progettoRO);
        content.AddComponentParameter(69, "Value", _selectedProgetto);
        content.AddComponentParameter(70, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _selectedProgetto = value));
        content.AddComponentParameter(71, "ValueExpression", (Expression<Func<Guid?>>)(() => _selectedProgetto));
        content.AddAttribute(72, "ChildContent", (RenderFragment)(combo =>
        {
            combo.OpenComponent<DropDownListFieldSettings>(73);
            combo.AddComponentParameter(74, "Value", "Id");
            combo.AddComponentParameter(75, "Text", "Info");
            combo.CloseComponent();
            combo.OpenComponent<DropDownListEvents<Guid?, ProgettoModel>>(77);
            combo.AddComponentParameter(78, "ValueChange", EventCallback.Factory.Create<ChangeEventArgs<Guid?, ProgettoModel>>(this, OnProgettoValueChange));
            combo.CloseComponent();
        }));
        content.AddComponentReferenceCapture(79, value => _progettoCombo = (SfDropDownList<Guid?, ProgettoModel>)value);
        content.CloseComponent();
        content.CloseElement();

        content.AddMarkupContent(81, "<div class=\"mt-4 mb-1\"><span><b>SOGGETTO</b></span></div>");

        // Tipo soggetto
        content.OpenElement(82, "div");
        content.AddAttribute(83, "class", "mt-0 mb-1 d-flex justify-content-between align-items-center");
        content.AddMarkupContent(84, "<span>Tipo:</span>");
        content.OpenComponent<SfDropDownList<string, KeyValuePair<string, string>>>(85);
        // A new dictionary is built on each render; its keys are the values stored in
        // _tipoSoggetto and compared in OnTipoSoggettoValueChange.
        content.AddComponentParameter(86, "DataSource", new Dictionary<string, string> { { "Team", "Team" }, { "Gruppo", "Gruppo" } });
        content.AddComponentParameter(87, "SortOrder", Syncfusion.Blazor.DropDowns.SortOrder.Ascending);
        content.AddComponentParameter(88, "Width", "70%");
        content.AddComponentParameter(89, "Readonly", _tipoSoggettoRO);
        content.AddComponentParameter(90, "Value", _tipoSoggetto);
        content.AddComponentParameter(91, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _tipoSoggetto = value));
        content.AddComponentParameter(92, "ValueExpression", (Expression<Func<string>>)(() => _tipoSoggetto));
        content.AddAttribute(93, "ChildContent", (RenderFragment)(combo =>
        {
            combo.OpenComponent<DropDownListFieldSettings>(94);
            combo.AddComponentParameter(95, "Value", "Key");
            combo.AddComponentParameter(96, "Text", "Value");
            combo.CloseComponent();
            combo.OpenComponent<DropDownListEvents<string, KeyValuePair<string, string>>>(98);
            combo.AddComponentParameter(99, "ValueChange", EventCallback.Factory.Create<ChangeEventArgs<string, KeyValuePair<string, string>>>(this, OnTipoSoggettoValueChange));
            combo.CloseComponent();
        }));
        content.AddComponentReferenceCapture(100, value => _tipoSoggettoCombo = (SfDropDownList<string, KeyValuePair<string, string>>)value);
        content.CloseComponent();
        content.CloseElement();

        // Soggetto
        content.OpenElement(102, "div");
        content.AddAttribute(103, "class", "mt-0 mb-1 d-flex justify-content-between align-items-center");
        content.AddMarkupContent(104, "<span>Soggetto:</span>");
        content.OpenComponent<SfDropDownList<Guid?, EntitaPermessiModel>>(105);
        content.AddComponentParameter(106, "DataSource", FilteredSoggetti);
        content.AddComponentParameter(107, "SortOrder", Syncfusion.Blazor.DropDowns.SortOrder.Ascending);
        content.AddComponentParameter(108, "Width", "70%");
        content.AddComponentParameter(109, "ShowClearButton", !_soggettoRO);
        content.AddComponentParameter(110, "Readonly", _soggettoRO);
        content.AddComponentParameter(111, "Value", _selectedSoggetto);
        content.AddComponentParameter(112, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _selectedSoggetto = value));
        content.AddComponentParameter(113, "ValueExpression", (Expression<Func<Guid?>>)(() => _selectedSoggetto));
        content.AddAttribute(114, "ChildContent", (RenderFragment)(combo =>
        {
            combo.OpenComponent<DropDownListFieldSettings>(115);
            combo.AddComponentParameter(116, "Value", "Id");
            combo.AddComponentParameter(117, "Text", "Info");
            combo.CloseComponent();
            combo.OpenComponent<DropDownListEvents<Guid?, EntitaPermessiModel>>(119);
            combo.AddComponentParameter(120, "ValueChange", EventCallback.Factory.Create<ChangeEventArgs<Guid?, EntitaPermessiModel>>(this, OnSoggettoValueChange));
            combo.CloseComponent();
        }));
        content.AddComponentReferenceCapture(121, value => _soggettoCombo = (SfDropDownList<Guid?, EntitaPermessiModel>)value);
        content.CloseComponent();
        content.CloseElement();

        // Griglia ruoli
        content.OpenElement(123, "div");
        content.AddAttribute(124, "class", "mt-4 mb-0");
        content.OpenComponent<SfGrid<RuoloListItem>>(125);
        // UpdateRuoli replaces _markedRuoli on each change, so the grid is handed a new list
        // rather than one updated in place.
        content.AddComponentParameter(126, "DataSource", _markedRuoli);
        content.AddComponentParameter(127, "AllowSelection", true);
        content.AddComponentParameter(128, "AllowGrouping", false);
        content.AddComponentParameter(129, "AllowFiltering", false);
        content.AddComponentParameter(130, "AllowReordering", false);
        content.AddComponentParameter(131, "AllowResizing", false);
        content.AddComponentParameter(132, "AllowSorting", false);
        content.AddComponentParameter(133, "AllowMultiSorting", false);
        // Passes the disable attribute, which UpdateRuoli sets to yes when no subject is chosen
        // and to no otherwise.
        content.AddMultipleAttributes(134, GridRuoliAttributes);
        content.AddAttribute(135, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<GridSelectionSettings>(136);
            grid.AddComponentParameter(137, "Type", Syncfusion.Blazor.Grids.SelectionType.Single);
            grid.AddComponentParameter(138, "EnableSimpleMultiRowSelection", false);
            grid.AddComponentParameter(139, "CheckboxOnly", false);
            grid.AddComponentParameter(140, "Mode", Syncfusion.Blazor.Grids.SelectionMode.Both);
            grid.CloseComponent();

            grid.OpenComponent<GridEditSettings>(142);
            grid.AddComponentParameter(143, "AllowAdding", false);
            grid.AddComponentParameter(144, "AllowDeleting", false);
            grid.AddComponentParameter(145, "AllowEditing", false);
            grid.AddComponentParameter(146, "ShowDeleteConfirmDialog", true);
            grid.AddComponentParameter(147, "Mode", Syncfusion.Blazor.Grids.EditMode.Batch);
            grid.AddComponentParameter(148, "AllowEditOnDblClick", false);
            grid.CloseComponent();

            grid.OpenComponent<GridEvents<RuoloListItem>>(150);
            // Cell clicks go to OnRuoliCellSelected.
            grid.AddComponentParameter(151, "CellSelected", EventCallback.Factory.Create<CellSelectEventArgs<RuoloListItem>>(this, OnRuoliCellSelected));
            grid.CloseComponent();

            grid.OpenComponent<GridColumns>(153);
            grid.AddAttribute(154, "ChildContent", (RenderFragment)(columns =>
            {
                columns.OpenComponent<GridColumn>(155);
                columns.AddComponentParameter(156, "Field", "RuoloId");
                columns.AddComponentParameter(157, "IsPrimaryKey", true);
                columns.AddComponentParameter(158, "AllowEditing", false);
                columns.AddComponentParameter(159, "Visible", false);
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(161);
                columns.AddComponentParameter(162, "Field", "RuoloNome");
                columns.AddComponentParameter(163, "HeaderText", "RUOLI");
                columns.AddComponentParameter(164, "Type", Syncfusion.Blazor.Grids.ColumnType.String);
                columns.AddComponentParameter(165, "AllowEditing", false);
                columns.AddComponentParameter(166, "Width", "auto");
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(168);
                columns.AddComponentParameter(169, "Field", "Inherited");
                columns.AddComponentParameter(170, "HeaderText", "Ereditato");
                columns.AddComponentParameter(171, "Type", Syncfusion.Blazor.Grids.ColumnType.Boolean);
                columns.AddComponentParameter(172, "AllowEditing", false);
                columns.AddComponentParameter(173, "DisplayAsCheckBox", true);
                columns.AddComponentParameter(174, "Width", "15%");
                // The Ereditato column is shown only while editing, the only case in which
                // UpdateRuoli can set Inherited.
                columns.AddComponentParameter(175, "Visible", Editing);
                columns.AddAttribute(176, "Template", (RenderFragment<object>)(context => cell =>
                {
                    // Draws a tick icon only for rows whose Inherited flag is set; the cast yields
                    // null for any other type, and the cell is then left empty.
                    if ((context as RuoloListItem)?.Inherited ?? false)
                    {
                        cell.OpenComponent<SfIcon>(177);
                        cell.AddComponentParameter(178, "IconCss", "e-inherit e-icons pe-sm-3 icon-conferma e-grid-tick color-secondary");
                        cell.CloseComponent();
                    }
                }));
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(180);
                columns.AddComponentParameter(181, "HeaderText", "Assegnato");
                columns.AddComponentParameter(182, "Type", Syncfusion.Blazor.Grids.ColumnType.Boolean);
                columns.AddComponentParameter(183, "Width", "15%");
                columns.AddAttribute(184, "Template", (RenderFragment<object>)(context => cell =>
                {
                    var item = context as RuoloListItem;
                    cell.OpenComponent<SfCheckBox<bool>>(185);
                    cell.AddComponentParameter(186, "CssClass", "e-large");
                    cell.AddComponentParameter(187, "Checked", item.Value);
                    // The checkbox writes straight into the row object, and OkClick later reads
                    // Value from these same objects in _markedRuoli.
                    cell.AddComponentParameter(188, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => item.Value = value));
                    cell.AddComponentParameter(189, "CheckedExpression", (Expression<Func<bool>>)(() => item.Value));
                    cell.CloseComponent();
                }));
                columns.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        content.AddComponentReferenceCapture(190, value => _gridRuoli = (SfGrid<RuoloListItem>)value);
        content.CloseComponent();
        content.CloseElement();
    }
    #endregion

    #region Pagina
    private PermessoModel _selectedPermesso = null;
    /// <summary>
    /// FilteredSoggetti is cleared and refilled in place, while FilteredOpere and FilteredProgetti
    /// are replaced with new collections by their handlers.
    /// </summary>
    private ObservableCollection<EntitaPermessiModel> FilteredSoggetti { get; set; } = new ObservableCollection<EntitaPermessiModel>();
    private ObservableCollection<OperaModel> FilteredOpere { get; set; } = new ObservableCollection<OperaModel>();
    private ObservableCollection<ProgettoModel> FilteredProgetti { get; set; } = new ObservableCollection<ProgettoModel>();

    private Dictionary<string, object> GridRuoliAttributes { get; set; } = new Dictionary<string, object> {
        { "disable", "yes" }
    };

    protected override void OnParametersSet() // Si aggiorna ad ogni cambio di un parametro - https://learn.microsoft.com/it-it/aspnet/core/blazor/components/lifecycle?view=aspnetcore-7.0#setting-parameters
    {
        base.OnParametersSet();

        // All preselection work runs only while the dialog is visible; a hidden dialog keeps its
        // last state but is still re-rendered below.
        if (IsVisible)
        {   //Preó il soggetto
            Editing = PreSelectedTreeNode?.Soggetto != null && PreSelectedTreeNode?.Oggetto != null;
            // A preselected subject locks both subject combos, and a preselected object locks the
            // three object combos.
            _tipoSoggettoRO=_soggettoRO=PreSelectedTreeNode?.Soggetto != null;
            _settoreRO=_operaRO=_progettoRO= PreSelectedTreeNode?.Oggetto != null;

            _selectedSoggetto = null;
            _selectedSettore = _selectedOpera = _selectedProgetto = null;
            Guid? chkOperaId = null;
            if(PreSelectedTreeNode?.Soggetto != null)
            {
                // A group subject belongs to one opera, its ParentId. When no object was
                // preselected, that opera becomes the object, and the ??= writes it into the node
                // object passed as a parameter.
                if (PreSelectedTreeNode.Soggetto.Type == "GruppoUtentiModel")
                {
                    chkOperaId = PreSelectedTreeNode.Soggetto.ParentId;
                    PreSelectedTreeNode.Oggetto ??= Opere.FirstOrDefault(o => o.Id == chkOperaId);

                }
            }

            // Walks up from the preselected object: a progetto leads to its opera through
            // ParentId, and an opera leads to its settore, recording the ids on the way. For a
            // progetto P under opera O under settore S this gives preSelectedProgettoId=P,
            // preSelectedOperaId=O and _selectedSettore=S; an opera preselected directly leaves
            // the progetto id null.
            if (PreSelectedTreeNode?.Oggetto != null)
            {
                Guid? preSelectedProgettoId = null;
                Guid? preSelectedOperaId = null;
                EntitaPermessiModel pre = PreSelectedTreeNode.Oggetto;
                if(pre != null && pre.Type=="ProgettoModel")
                {
                    preSelectedProgettoId = pre.Id; //v. sotto
                    pre = Opere.FirstOrDefault(entry => entry.Id == pre.ParentId);
                }
                if (pre != null && pre.Type=="OperaModel")
                {
                    if (chkOperaId.HasValue)
                        if (pre.Id != chkOperaId) throw new Exception("Opera non coerente");
                    preSelectedOperaId = pre.Id; //v. sotto
                    pre = Settori.FirstOrDefault(entry => entry.Id == pre.ParentId);
                }
                if (pre != null && pre.Type=="SettoreModel")
                    _selectedSettore = pre.Id;

                // The handlers are replayed top-down because each one rebuilds the list below it.
                // OnSettoreValueChange clears _selectedOpera and _selectedProgetto, so the opera
                // id is assigned only afterwards, inside the next initializer, and the progetto id
                // likewise after OnOperaValueChange. These args carry no PreviousItemData, so a
                // non-null value counts as a change; with no settore resolved, null equals null
                // and the opera list is not rebuilt.
                var s = new ChangeEventArgs<Guid?, SettoreModel>(){Value=_selectedSettore};
                OnSettoreValueChange(s); //on setter
                
                var o = new ChangeEventArgs<Guid?, OperaModel>(){Value = _selectedOpera=preSelectedOperaId};
                OnOperaValueChange(o); //on setter

                var p = new ChangeEventArgs<Guid?, ProgettoModel>(){Value = _selectedProgetto=preSelectedProgettoId};
                OnProgettoValueChange(p);
            }

            // The type handler runs in both branches so that FilteredSoggetti is rebuilt for the
            // chosen type and, for Gruppo, for the opera set above.
            var t = new ChangeEventArgs<string,KeyValuePair<string,string>>();
            if(PreSelectedTreeNode?.Soggetto != null)
            {
                EntitaPermessiModel soggetto = PreSelectedTreeNode.Soggetto;
                // Any type other than TeamModel is treated as a group.
                if (soggetto.Type=="TeamModel")
                    _tipoSoggetto="Team";
                else
                    _tipoSoggetto = "Gruppo";
                t.Value = _tipoSoggetto;
                OnTipoSoggettoValueChange(t); //on setter

                // The subject id is set after the type handler, so only the final UpdateRuoli sees
                // it.
                _selectedSoggetto = soggetto.Id;
            }
            else
            {
                _tipoSoggetto="Team";
                t.Value = _tipoSoggetto;
                OnTipoSoggettoValueChange(t); //on setter
            }
            // Final rebuild with subject and object both in place; the handlers above ran it with
            // partial state.
            UpdateRuoli();
        }

        // Runs whether or not the dialog is visible.
        StateHasChanged(); //forzatura del refresh della pagina
    }

    private void OnTipoSoggettoValueChange(ChangeEventArgs<string, KeyValuePair<string, string>> e)
    {
        if(e.Value != e.PreviousItemData.Key) //perche' scatta anche al primo giro (quando si inizializza e quindi e' sempre diverso (tranne al caso in cui necessita di essere inizializzato con Team (v. caso editing)
        {
            // Args built in code leave PreviousItemData at its default, whose Key is null, so a
            // Team or Gruppo value differs from it and the list is rebuilt.
            FilteredSoggetti.Clear();
            if(e.Value == "Team") // quindi caso radio Team Selezionato
            {
                foreach (var team in Teams) FilteredSoggetti.Add(team);
            }
            else //quindi caso radio Gruppo selezionato che e' dal 2do valore della DDL al momento quindi necessita di modifiche se aumentano i valori
            {
                // With Gruppo but no opera chosen, the subject list stays empty; otherwise only
                // groups whose OperaId equals the chosen opera are listed.
                if (e.Value == "Gruppo" && _selectedOpera.HasValue && _selectedOpera!=Guid.Empty)
                {
                    foreach (var gruppo in Gruppi) if (gruppo.OperaId == _selectedOpera) FilteredSoggetti.Add(gruppo);
                }
            }
        }

        UpdateRuoli();
    }

    private void OnSoggettoValueChange(ChangeEventArgs<Guid?, EntitaPermessiModel> e)
    {
        UpdateRuoli();
    }

    private void OnSettoreValueChange(ChangeEventArgs<Guid?, SettoreModel> e)
    {
        if (e.Value != e.PreviousItemData?.Id) // Valore realmente cambiato
        {
            // No progetto can be offered until an opera is chosen again.
            FilteredProgetti.Clear();
            // Opere are narrowed to the new settore; a cleared settore (null) keeps only opere
            // whose SettoreId is null.
            FilteredOpere = new ObservableCollection<OperaModel>(Opere.Where(o => o.SettoreId == e.Value!));
            // The opera and progetto chosen under the previous settore are dropped with it.
            OnOperaValueChange(new ChangeEventArgs<Guid?, OperaModel>(){Value = _selectedOpera = _selectedProgetto = null});
        }

        UpdateRuoli();
    }

    private void OnOperaValueChange(ChangeEventArgs<Guid?, OperaModel> e)
    {
        if (e.Value != e.PreviousItemData?.Id) // Valore realmente cambiato
        {
            // Progetti are narrowed to the chosen opera, and the progetto of the previous one is
            // dropped. A null opera matches only progetti whose OperaId is null.
            _selectedProgetto = null;
            FilteredProgetti = new ObservableCollection<ProgettoModel>(Progetti.Where(p => p.OperaId == e.Value!));
        }
        // Groups belong to one opera, so with the Gruppo type the subject list follows the opera
        // and a group chosen under another one is dropped. A preselected subject stays.
        if (_tipoSoggetto == "Gruppo" && !_soggettoRO)
        {
            _selectedSoggetto = null;
            // Re-running the type handler rebuilds FilteredSoggetti from the groups of the new
            // opera.
            OnTipoSoggettoValueChange(new ChangeEventArgs<string, KeyValuePair<string, string>>(){Value = _tipoSoggetto});
        }

        UpdateRuoli();
    }

    private void OnProgettoValueChange(ChangeEventArgs<Guid?, ProgettoModel> e)
    {
        UpdateRuoli();
    }

    private ObservableCollection<RuoloListItem> _markedRuoli = null;
    /// <summary>
    /// Rebuilds the role rows from scratch. The permission looked up is the one for the chosen
    /// subject on the deepest chosen object, falling back to the client: with progetto null, opera
    /// O and settore S the key is (subject, O). Without a subject no permission is looked up, and
    /// every role starts unchecked.
    /// </summary>
    private void UpdateRuoli()
    {
        _markedRuoli = new ObservableCollection<RuoloListItem>();

        if (!_selectedSoggetto.HasValue)
        {
            _selectedPermesso = null;
            GridRuoliAttributes["disable"] = "yes";
        }
        else
        {
            Guid selectedOggetto = _selectedProgetto ?? _selectedOpera ?? _selectedSettore ?? Cliente.Id;
            _selectedPermesso = Permessi.Find(x => x.SoggettoId == _selectedSoggetto.Value && x.OggettoId == selectedOggetto);
            GridRuoliAttributes["disable"] = "no";
        }

        foreach (var item in Ruoli)
        {
            var inherited = false;
            var value = false;

            // A role is checked when the found permission already lists it. Inherited marks come
            // from the preselected node's Ruoli map, and only while editing a permission that was
            // found.
            value = _selectedPermesso != null && _selectedPermesso.RuoliIds.Contains(item.Id);
            if(_selectedPermesso != null && Editing && PreSelectedTreeNode?.Ruoli != null)
                inherited = PreSelectedTreeNode.Ruoli.TryGetValue(item.Id, out RuoloValues v) && v == RuoloValues.Inherited;
            
            _markedRuoli.Add(new RuoloListItem(item.Id, item.Name, inherited, value));
        }
    }

    /// <summary>
    /// Reads the grid's column field names and, when the clicked cell's column is named Value,
    /// replaces that row with a copy whose Value is flipped.
    /// </summary>
    private async Task OnRuoliCellSelected(CellSelectEventArgs<RuoloListItem> args)
    {
        var fields = await _gridRuoli.GetColumnFieldNamesAsync();

        if (fields[args.CellIndex] == "Value")
        {
            await _gridRuoli.UpdateRowAsync(args.RowIndex, new RuoloListItem(args.Data.RuoloId, args.Data.RuoloNome, args.Data.Inherited, !args.Data.Value));
        }
    }

    /// <summary>
    /// One grid row per role: Value tells whether the role is assigned, and Inherited only drives
    /// the tick icon.
    /// </summary>
    private class RuoloListItem
    {
        public Guid RuoloId { get; set; }
        public string RuoloNome { get; set; }
        public bool Inherited { get; set; }
        public bool Value { get; set; }
        public RuoloListItem(Guid id, string nome = null, bool inherited=false,bool value = false)
        {
            RuoloId = id;
            // A null name is shown as the placeholder text.
            RuoloNome = nome ?? "[Non definito]";
            Inherited = inherited;
            Value = value;
        }

        public RuoloListItem()
        {
            // The parameterless constructor gives the row a fresh random id.
            RuoloId = Guid.NewGuid();
            RuoloNome = "[Non definito]";
            Inherited = false;
            Value = false;
        }
    }

    private async Task OkClick()
    {
        // Does nothing while input is invalid, mirroring the disabled OK button.
        if (!InvalidInput)
        {
            bool allOk = false;
            PermessoModel permesso = null;

            PermessoDto permessoDto = new PermessoDto();
            permessoDto.SoggettoId = _selectedSoggetto.Value;
            
            if (_selectedComputoItem.HasValue)
            {
                permessoDto.OggettoTipo = TipiOggettoPermessi.OggettoSecondario;
                permessoDto.OggettoId = _selectedComputoItem.Value;
            }
            // The object type and id follow the deepest chosen level: progetto, then opera, then
            // settore, and otherwise the client itself.
            if (_selectedProgetto.HasValue)
            {
                permessoDto.OggettoTipo = TipiOggettoPermessi.OggettoPrincipale;
                permessoDto.OggettoId = _selectedProgetto.Value;
            }
            else if (_selectedOpera.HasValue)
            {
                permessoDto.OggettoTipo = TipiOggettoPermessi.Aggregazione;
                permessoDto.OggettoId = _selectedOpera.Value;
            }
            else if (_selectedSettore.HasValue)
            {
                permessoDto.OggettoTipo = TipiOggettoPermessi.Settore;
                permessoDto.OggettoId = _selectedSettore.Value;
            }
            else
            {
                permessoDto.OggettoTipo = TipiOggettoPermessi.Cliente;
                permessoDto.OggettoId = Cliente.Id;
            }

            permessoDto.RuoliIds = new List<Guid>();
            // Only rows with Value set become role ids.
            permessoDto.RuoliIds.AddRange(_markedRuoli.Where(r => r.Value).Select(r => r.RuoloId));

            // An existing permission, found by UpdateRuoli for the same subject and object, is
            // updated with a PUT on its IdString; otherwise a new one is posted. After a PUT the
            // model is mapped from the DTO that was sent, and after a POST from the response body.
            if (_selectedPermesso?.Id != null)
            {
                permessoDto.Id = _selectedPermesso.Id;
                var pResultData = await _apiClient.JsonPutAsync<PermessoDto>("permessi", _selectedPermesso.IdString, permessoDto);
                if (pResultData.Success)
                {
                    permesso = _mapper.Map<PermessoModel>(permessoDto);
                    allOk = true;
                }
            }
            else
            {
                var pResultData = await _apiClient.JsonPostAsync<PermessoDto>("permessi", permessoDto);
                if (pResultData.Success)
                {
                    permesso = _mapper.Map<PermessoModel>(pResultData.ResponseContentData);
                    allOk = true;
                }
            }

            // The dialog is hidden only on success and when a parent handles OkCallback; on
            // failure it stays open with its inputs intact.
            if (allOk && OkCallback.HasDelegate)
            {
                OkCallback.InvokeAsync(permesso);
                IsVisible = false;
            }
        }
    }

    /// <summary>
    /// Hides the dialog only when a parent handles CancelCallback.
    /// </summary>
    private void CancelClick()
    {
        if (CancelCallback.HasDelegate)
        {
            CancelCallback.InvokeAsync();
            IsVisible = false;
        }
    }
    #endregion
}
