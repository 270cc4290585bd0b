/*
 * Blazor page that creates or edits an opera through a form built by hand with RenderTreeBuilder
 * instead of Razor markup. OnInitializedAsync chooses the mode from OperaId and an optional
 * clienteId query value, then loads clients, sectors and tags from the web API into a per-client
 * cache. OnClienteSelect points the sector and tag lists shown at that client's cached collections
 * and rebuilds the selections from them. On a valid submit the model goes to the API by PUT (edit)
 * or POST (create), and success navigates away. A popup creates tags for the selected client and
 * adds them to the list and selection without a reload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;
using AutoMapper;
using JoinWebUI.Components;
using JoinWebUI.Models;
using JoinWebUI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ModelData.Dto;
using ModelData.Dto.impl;
using Syncfusion.Blazor.DropDowns;
using IconPosition = Syncfusion.Blazor.Buttons.IconPosition;
using SfButton = Syncfusion.Blazor.Buttons.SfButton;
using SfTextBox = Syncfusion.Blazor.Inputs.SfTextBox;

namespace JoinWebUI.Pages
{
    /// <summary>
    /// The edit route binds OperaId as a guid and the create route binds nothing, so
    /// OnInitializedAsync works out the mode from OperaId plus a clienteId query value.
    /// </summary>
    [Route("/opere/{OperaId:guid}/edit")]
    [Route("/opere/create")]
    [Authorize(Roles = "UtenteRegistrato")]
    public class OperaEdit : ComponentBase
    {
        /// <summary>
        /// The same key is read from the page query string and sent as the query key on the settori
        /// and tags requests.
        /// </summary>
        public const string CLIENTE_ID_PARAM_NAME = "clienteId";
        [Parameter] public Guid? OperaId { get; set; }
        /// <summary>
        /// A parseable clienteId query value overwrites this in OnInitializedAsync; initialisation
        /// continues only when exactly one of OperaId and ClienteId is non-empty.
        /// </summary>
        [Parameter] public Guid? ClienteId { get; set; }
        
        /// <summary>
        /// Bound to the EditForm. In edit mode it is replaced by the mapped opera. Submit writes
        /// TagIds, and in create mode also SettoreId and Id, before mapping it to a DTO.
        /// </summary>
        private OperaModel _model = new OperaModel();
        /// <summary>
        /// After OnClienteSelect this refers to the tag collection cached for the selected client,
        /// not a copy, so a tag added here also lands in the cache.
        /// </summary>
        private ObservableCollection<TagModel> _tags = new ObservableCollection<TagModel>();
        /// <summary>
        /// Ids ticked in the tag list box; Submit copies this list into _model.TagIds.
        /// </summary>
        private List<Guid> _selectedTags = new List<Guid>();

        private ObservableCollection<ClienteModel> _clienti = new ObservableCollection<ClienteModel>();
        /// <summary>
        /// Client id -&gt; (sectors, tags sorted by name). Filled once in OnInitializedAsync: one
        /// entry with only the opera's sector in edit mode, one entry per listed client in create
        /// mode. OnClienteSelect reads it by indexer, so the selected id must be a key here.
        /// </summary>
        private Dictionary<Guid, (ObservableCollection<SettoreModel>, ObservableCollection<TagModel>)> _clientiSettoriTags = new Dictionary<Guid, (ObservableCollection<SettoreModel>, ObservableCollection<TagModel>)>();
        /// <summary>
        /// Replaced by the cached sector collection of the selected client, or cleared when no
        /// client is selected.
        /// </summary>
        private ObservableCollection<SettoreModel> _settori = new ObservableCollection<SettoreModel>();

        private bool _editMode;
        private bool _newTagPopupVisible = false;
        private string _newTagPopupValue = string.Empty;
        /// <summary>
        /// Written by the sector dropdown's ValueChanged and by OnClienteSelect; in create mode
        /// Submit copies it into _model.SettoreId.
        /// </summary>
        private Guid? SelectedSettoreId
        {
            get ;
            set ;
        }
        /// <summary>
        /// Changed only through OnClienteSelect, because the client dropdown passes Value without
        /// ValueChanged and reports picks through its OnValueSelect event.
        /// </summary>
        private Guid? SelectedClienteId
        {
            get ;
            set ;
        }

        /// <summary>
        /// Pairs of (label, url) for PageHeader. They are assigned only at the end of a completed
        /// OnInitializedAsync and stay empty when loading aborts early.
        /// </summary>
        private IEnumerable<(string, string)> _breadcrumbs = new List<(string, string)>();

        /// <summary>
        /// Together with _requestErrorMessage this feeds PageHeader. Both are reset at the start of
        /// OnInitializedAsync and Submit, and set by any failed request.
        /// </summary>
        private bool _requestError = false;
        private string _requestErrorMessage = "";

        private Dictionary<string, object> SaveAttr { get; set; } = new Dictionary<string, object>
        {
            { "title", "Salva" },
            { "type", "submit" },
            { "style", "width:150px" }
        };
        private Dictionary<string, object> cancelAttr { get; set; } = new Dictionary<string, object>
        {
            { "title", "Annulla" },
            { "type", "button" },
            { "style", "width:150px" }
        };

        private Dictionary<string, object> TagAttr { get; set; } = new Dictionary<string, object>()
        {
            {"title", "Tag"},
            {"type", "button" }
        };

        /// <summary>
        /// The three injected services are used with the null-forgiving operator, which relies on
        /// the DI container having set them before OnInitializedAsync runs.
        /// </summary>
        [Inject] private NavigationManager? _navMan { get; set; } = null;
        [Inject] private IMapper? _mapper { get; set; } = null;
        [Inject] private JoinWebApiClient? _apiClient { get; set; } = null;

        /// <summary>
        /// Sequence numbers are literals tied to each source position, so the renderer's diff can
        /// match frames between renders; the two header branches use separate ranges (3-9 and
        /// 10-14).
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "JoinWeb - Gestione opere")));
            builder.CloseComponent();

            //Page header
            //
            if (_editMode)
            {
                // Edit mode also passes ObjectName, read from _model, so the header shows the
                // loaded opera's name.
                builder.OpenComponent<PageHeader>(3);
                builder.AddAttribute(4, "Title", "Modifica opera");
                builder.AddAttribute(5, "ObjectType", "Opera");
                builder.AddAttribute(6, "ObjectName", _model.Nome);
                builder.AddAttribute(7, "Breadcrumbs", _breadcrumbs);
                builder.AddAttribute(8, "RequestError", _requestError);
                builder.AddAttribute(9, "RequestMessage", _requestErrorMessage);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<PageHeader>(10);
                builder.AddAttribute(11, "Title", "Nuova opera");
                builder.AddAttribute(12, "Breadcrumbs", _breadcrumbs);
                builder.AddAttribute(13, "RequestError", _requestError);
                builder.AddAttribute(14, "RequestMessage", _requestErrorMessage);
                builder.CloseComponent();
            }

            //Edit form
            //
            builder.OpenComponent<EditForm>(15);
            // EditForm builds its EditContext from _model, and the validators in BuildFormContent
            // check against it.
            builder.AddAttribute(16, "Model", _model);
            // Submit runs only when DataAnnotations validation passes; an invalid form shows the
            // ValidationSummary and messages instead.
            builder.AddAttribute(17, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
            // The EditContext argument is ignored; BuildFormContent renders the fields into the
            // form's own child builder, which is why its sequence numbers start again at 0.
            builder.AddAttribute(18, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder => BuildFormContent(formBuilder)));
            builder.CloseComponent();

            //New tag popup
            //
            builder.OpenComponent<StringInputPopup>(19);
            // Visibility follows _newTagPopupVisible, which NewTagHandler sets and the cancel and
            // submit handlers clear.
            builder.AddAttribute(20, "IsVisible", _newTagPopupVisible);
            builder.AddAttribute(21, "OnSubmit", EventCallback.Factory.Create<string>(this, SubmitNewTagHandlerAsync));
            builder.AddAttribute(22, "OnCancel", EventCallback.Factory.Create(this, CancelNewTagHandler));
            builder.AddAttribute(23, "PopupTitle", "Nuovo tag");
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders, in order, client, sector, name, description and tags fields, then the save and
        /// cancel buttons. Each validated field reserves two sequence numbers for
        /// AddValidationMessage.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(1);
            builder.CloseComponent();

            //Cliente
            //
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "form-group row");
            builder.AddMarkupContent(4, "<label class=\"control-label col-md-12\">Cliente</label>");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "col");
            // Read-only in edit mode because _clienti then holds only the opera's own client.
            builder.OpenComponent<SfDropDownList<Guid?, ClienteModel>>(7);
            builder.AddAttribute(8, "DataSource", _clienti);
            builder.AddAttribute(9, "Value", SelectedClienteId);
            builder.AddAttribute(10, "Placeholder", "Scegli cliente...");
            builder.AddAttribute(11, "Readonly", _editMode);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(dropDown =>
            {
                dropDown.OpenComponent<DropDownListFieldSettings>(13);
                dropDown.AddAttribute(14, "Value", "Id");
                dropDown.AddAttribute(15, "Text", "Nome");
                dropDown.CloseComponent();
                dropDown.OpenComponent<DropDownListEvents<Guid?, ClienteModel>>(16);
                // The explicit Action picks the SelectEventArgs overload of OnClienteSelect from
                // the two overloads that share the name.
                dropDown.AddAttribute(17, "OnValueSelect", EventCallback.Factory.Create<SelectEventArgs<ClienteModel>>(this, new Action<SelectEventArgs<ClienteModel>>(OnClienteSelect)));
                dropDown.CloseComponent();
            }));
            builder.CloseComponent();
            // AddValidationMessage uses 18 and 19, which is why the next literal below is 20.
            AddValidationMessage(builder, 18, () => SelectedClienteId);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(20, "<br>");

            //Settore
            //
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "form-group row");
            builder.AddMarkupContent(23, "<label class=\"control-label col-md-12\">Settore</label>");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "col");
            builder.OpenComponent<SfDropDownList<Guid?, SettoreModel>>(26);
            builder.AddAttribute(27, "DataSource", _settori);
            builder.AddAttribute(28, "Placeholder", "Scegli settore...");
            builder.AddAttribute(29, "Readonly", _editMode);
            builder.AddAttribute(30, "Value", SelectedSettoreId);
            // Two-way binding is spelled out by hand: ValueChanged writes the property back, and
            // ValueExpression lets the component and ValidationMessage identify the field.
            builder.AddAttribute(31, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => SelectedSettoreId = value));
            builder.AddAttribute(32, "ValueExpression", (Expression<Func<Guid?>>)(() => SelectedSettoreId));
            builder.AddAttribute(33, "ChildContent", (RenderFragment)(dropDown =>
            {
                dropDown.OpenComponent<DropDownListFieldSettings>(34);
                dropDown.AddAttribute(35, "Value", "Id");
                dropDown.AddAttribute(36, "Text", "Nome");
                dropDown.CloseComponent();
            }));
            builder.CloseComponent();
            // Uses 37 and 38, so the following markup continues at 39.
            AddValidationMessage(builder, 37, () => SelectedSettoreId);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(39, "<br>");

            //Nome opera
            //
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "form-group row");
            builder.AddMarkupContent(42, "<label class=\"control-label col-md-12\">Nome opera</label>");
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "col");
            builder.OpenComponent<SfTextBox>(45);
            builder.AddAttribute(46, "CssClass", "e-input");
            builder.AddAttribute(47, "Value", _model.Nome);
            builder.AddAttribute(48, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Nome = value));
            // The expression points at _model.Nome, so validation attributes on that model
            // property apply to this box and to the message added next with sequences 50 and 51.
            builder.AddAttribute(49, "ValueExpression", (Expression<Func<string>>)(() => _model.Nome));
            builder.CloseComponent();
            AddValidationMessage(builder, 50, () => _model.Nome);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(52, "<br>");

            //Descrizione
            //
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "form-group row");
            builder.AddMarkupContent(55, "<label class=\"control-label col-md-12\">Descrizione</label>");
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "col");
            builder.OpenComponent<SfTextBox>(58);
            builder.AddAttribute(59, "CssClass", "e-input");
            builder.AddAttribute(60, "Value", _model.Descrizione);
            builder.AddAttribute(61, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Descrizione = value));
            builder.AddAttribute(62, "ValueExpression", (Expression<Func<string>>)(() => _model.Descrizione));
            builder.CloseComponent();
            // The description has no validation message, so no numbers are reserved and the
            // sequence goes straight on to 63.
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(63, "<br>");

            //Tag
            //
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "form-group row");
            builder.AddMarkupContent(66, "<label class=\"control-label col-md-12\">Tag</label>");
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "col");
            // Multi-select list: the bound value is the list of selected tag ids and the items are
            // the current client's TagModels.
            builder.OpenComponent<SfListBox<List<Guid>, TagModel>>(69);
            builder.AddAttribute(70, "DataSource", _tags);
            builder.AddAttribute(71, "style", "min-height:100px; max-height:400px");
            builder.AddAttribute(72, "Value", _selectedTags);
            // The list box hands back a new list, which replaces _selectedTags instead of changing
            // it in place.
            builder.AddAttribute(73, "ValueChanged", EventCallback.Factory.Create<List<Guid>>(this, value => _selectedTags = value));
            builder.AddAttribute(74, "ValueExpression", (Expression<Func<List<Guid>>>)(() => _selectedTags));
            builder.AddAttribute(75, "ChildContent", (RenderFragment)(listBox =>
            {
                listBox.OpenComponent<ListBoxFieldSettings>(76);
                listBox.AddAttribute(77, "Text", "Nome");
                // The item value is Id, a Guid like the items of the bound List<Guid>. Selections
                // are read and written as Guids through _selectedTags.
                listBox.AddAttribute(78, "Value", "Id");
                listBox.CloseComponent();
                // Checkboxes on the left with Multiple mode let several tags be ticked at once.
                listBox.OpenComponent<ListBoxSelectionSettings>(79);
                listBox.AddAttribute(80, "ShowCheckbox", true);
                listBox.AddAttribute(81, "CheckboxPosition", CheckBoxPosition.Left);
                listBox.AddAttribute(82, "Mode", Syncfusion.Blazor.DropDowns.SelectionMode.Multiple);
                listBox.CloseComponent();
                listBox.OpenComponent<ListBoxEvents<List<Guid>, TagModel>>(83);
                listBox.CloseComponent();
            }));
            builder.CloseComponent();
            builder.OpenComponent<SfButton>(84);
            builder.AddAttribute(85, "CssClass", "e-btn-blue mt-2");
            builder.AddAttribute(86, "IconCss", "e-icons icon-tag-assegna");
            builder.AddAttribute(87, "IconPosition", IconPosition.Left);
            // Opens the new-tag popup only when a client is selected; Type button keeps it from
            // submitting the form.
            builder.AddAttribute(88, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NewTagHandler));
            builder.AddAttribute(89, "Type", "button");
            builder.AddAttribute(90, "ChildContent", (RenderFragment)(button => button.AddContent(91, "Aggiungi nuovo tag")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            //Buttons
            //
            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "class", "form-group row mt-5");
            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "col");
            builder.OpenComponent<SfButton>(96);
            builder.AddAttribute(97, "IsPrimary", true);
            builder.AddAttribute(98, "CssClass", "e-btn-yellow");
            builder.AddAttribute(99, "IconCss", "e-icons icon-salva-web");
            builder.AddAttribute(100, "style", "width:150px");
            builder.AddAttribute(101, "IconPosition", IconPosition.Left);
            // Type submit sends the EditForm, which then validates and calls Submit.
            builder.AddAttribute(102, "Type", "submit");
            builder.AddAttribute(103, "ChildContent", (RenderFragment)(button => button.AddContent(104, "Salva")));
            builder.CloseComponent();
            builder.OpenComponent<SfButton>(105);
            builder.AddAttribute(106, "CssClass", "e-btn-blue");
            builder.AddAttribute(107, "IconCss", "e-icons icon-annulla-azione");
            builder.AddAttribute(108, "style", "width:150px");
            builder.AddAttribute(109, "IconPosition", IconPosition.Left);
            // Navigates away through GoBack without saving; Type button avoids triggering
            // validation.
            builder.AddAttribute(110, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
            builder.AddAttribute(111, "Type", "button");
            builder.AddAttribute(112, "ChildContent", (RenderFragment)(button => button.AddContent(113, "Annulla")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Adds a ValidationMessage for the field selected by the expression. It uses sequence for
        /// the component and sequence + 1 for its For attribute, so callers must leave the next
        /// number free.
        /// </summary>
        private static void AddValidationMessage<T>(RenderTreeBuilder builder, int sequence, Expression<Func<T>> field)
        {
            builder.OpenComponent<ValidationMessage<T>>(sequence);
            builder.AddAttribute(sequence + 1, "For", field);
            builder.CloseComponent();
        }

        /// <summary>
        /// Chooses the mode and loads the data for it. Failures in the opera, sector or client
        /// chain, the client list, or the parameters set a numbered message and return at once.
        /// Sector and tag list failures only set the error and go on with empty collections.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _requestError = false;
            _requestErrorMessage = "";

            //Get query string parameters (if any) from navigation manager
            //
            string qs = _navMan!.ToAbsoluteUri(_navMan!.Uri).Query;
            // Parsed from the absolute URI's query string, so /opere/create?clienteId=<guid>
            // supplies the client for create mode.
            Dictionary<string, Microsoft.Extensions.Primitives.StringValues> query =
                        Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(qs);

            //Get client Id from query parameters
            //
            Microsoft.Extensions.Primitives.StringValues id_str;
            // A missing or unparseable value leaves ClienteId as it was.
            if (query!.TryGetValue(CLIENTE_ID_PARAM_NAME, out id_str))
            {
                Guid id;
                if (Guid.TryParse(id_str, out id))
                {
                    ClienteId = id;
                }
            }

            // Example: OperaId set and no clienteId gives edit mode; no OperaId and a clienteId
            // gives create mode; both set, or neither, falls through to Errore #0.
            if (OperaId != null && OperaId != Guid.Empty && ClienteId.GetValueOrDefault() == Guid.Empty)
            {
                //Edit mode
                //
                _editMode = true;

                //Get opera to edit
                //
                JoinWebApiClient.RequestResult<OperaDto> operaResult = await _apiClient!.JsonGetAsync<OperaDto>("opere", OperaId.ToString()!);
                // Each of the three lookups depends on the one before (opera -> SettoreId ->
                // ClienteId), so a failure stops the chain.
                if (!operaResult.Success)
                {
                    //Request fail: interrupt loading
                    _requestError = true;
                    _requestErrorMessage = "Errore #1 - Opera";
                    return;
                };

                //Get settore of opera
                //
                _model = _mapper!.Map<OperaModel>(operaResult.ResponseContentData);

                // The opera's SettoreId selects the sector, whose ClienteId then selects the
                // client.
                JoinWebApiClient.RequestResult<SettoreDto> settoreResult = await _apiClient.JsonGetAsync<SettoreDto>("settori", operaResult.ResponseContentData.SettoreId.ToString()!);
                if (!settoreResult.Success)
                {
                    //Request fail: interrupt loading
                    _requestError = true;
                    _requestErrorMessage = "Errore #2 - Settore";
                    return;
                };

                // This sector becomes the only option in the cache entry, so OnClienteSelect will
                // find exactly one sector and select it.
                SettoreModel settore = _mapper!.Map<SettoreModel>(settoreResult.ResponseContentData);

                //Get client of the opera

                JoinWebApiClient.RequestResult<ClienteDto> clienteResult = 
                                await _apiClient.JsonGetAsync<ClienteDto>("clienti", settore.ClienteId.ToString()!);
                if (!clienteResult.Success)
                {
                    //Request fail: interrupt loading
                    _requestError = true;
                    _requestErrorMessage = "Errore #3 - cliente";
                    return;
                };
                ClienteModel cliente = _mapper.Map<ClienteModel>(clienteResult.ResponseContentData);
                // Only the opera's own client is offered; the dropdown is read-only in this mode
                // anyway.
                _clienti = new ObservableCollection<ClienteModel>() { cliente };
                // Tags are loaded for the whole client, so the list shows every tag of that client
                // and OnClienteSelect ticks those already in _model.TagIds.
                _clientiSettoriTags = new Dictionary<Guid, (ObservableCollection<SettoreModel>, ObservableCollection<TagModel>)>()
                {
                    {cliente.Id,
                    (new ObservableCollection<SettoreModel>(){ settore },
                        await GetTags(cliente.Id))
                    }
                };
                SelectedSettoreId = settore.Id;
                // Fills _settori, _tags and _selectedTags from the cache entry just built.
                OnClienteSelect(cliente.Id);
            }
            else if((OperaId==null || OperaId==Guid.Empty) && ClienteId.GetValueOrDefault()!=Guid.Empty)
            {
                //Create mode
                //
                _editMode = false;

                // Cleared so that a second initialisation cannot add cache keys twice, which
                // Dictionary.Add would reject.
                _clienti.Clear();
                _clientiSettoriTags.Clear();

                //Get client list 
                //
                JoinWebApiClient.RequestResult<IEnumerable<ClienteDto>> clientiResult = await _apiClient!.JsonGetAsync<IEnumerable<ClienteDto>>($"clienti/get-by-teams");
                // Fails too when the list lacks the requested client, since
                // OnClienteSelect(ClienteId) below needs that client as a cache key.
                if (!clientiResult.Success || !(clientiResult.ResponseContentData!.Any(c=>c.Id==ClienteId!.Value)))
                {
                    _requestError = true;
                    _requestErrorMessage = "Errore #4 - Lista Clienti"; ;
                    return;
                };

                // Every returned client gets an entry, so picking any of them in the dropdown has
                // cached sectors and tags.
                List<ClienteModel> listClienti = _mapper!.Map<List<ClienteModel>>(clientiResult.ResponseContentData);
                foreach (ClienteModel c in listClienti)
                {
                    _clienti.Add(c);
                    //Load sectors given client Id
                    //
                    JoinWebApiClient.RequestResult<IEnumerable<SettoreDto>> settoriResult = await _apiClient!.JsonGetAsync<IEnumerable<SettoreDto>>($"settori/get-by-cliente",
                        query: new Dictionary<string, string> { { CLIENTE_ID_PARAM_NAME, c.IdString } });
                    ObservableCollection<SettoreModel> listSettori = new ObservableCollection<SettoreModel>();
                    // A failed sector request sets Errore #5 but keeps the loop going with an
                    // empty sector list for this client.
                    if (!settoriResult.Success)
                    {
                        _requestError = true;
                        _requestErrorMessage = "Errore #5 - Lista Settori"; ;
                    }
                    else
                    {
                        listSettori = _mapper!.Map<ObservableCollection<SettoreModel>>(settoriResult.ResponseContentData);
                    };
                    // GetTags runs once per client in sequence, so N clients make 2N requests
                    // after the list call.
                    _clientiSettoriTags.Add(c.Id, (listSettori, await 
                                                        GetTags(c.Id)));
                }
                
                // An empty TagIds means OnClienteSelect starts with no tags ticked.
                _model.TagIds = new List<Guid>();
                SelectedSettoreId = null;
                // Preselects the client from the query string; with several sectors and no
                // previous choice the sector stays null.
                OnClienteSelect(ClienteId);
            }
            else
            {
                // Reached when neither or both ids are set; the page then shows only the error.
                _requestError = true;
                _requestErrorMessage = "Errore #0 - Parametri pagina";
                return;
            }

            // Edit mode links back to the opera and its edit page; create mode ends in a label
            // with an empty url.
            _breadcrumbs = _editMode ?
                new List<(string, string)>() {
                    ("Opere","/opere"),
                    (_model!.Nome,  $"/opere/{OperaId}"),
                    ("Modifica", $"/opere/{OperaId}/edit") }
                :
                new List<(string, string)>() {
                    ("Opere","/opere"),
                    ("Nuova opera",""), };
        }

        /// <summary>
        /// Called by the dropdown's OnValueSelect; missing args or item data becomes a null id,
        /// which clears the dependent lists.
        /// </summary>
        private void OnClienteSelect(SelectEventArgs<ClienteModel> args)  
        {
            OnClienteSelect(args?.ItemData?.Id);
        }

        /// <summary>
        /// Makes the sector and tag lists and their selections follow the chosen client; shared by
        /// initialisation and the dropdown event.
        /// </summary>
        private void OnClienteSelect(Guid? selectedClienteId)
        {
            SelectedClienteId = selectedClienteId;

            // A null or empty id clears sectors, tags and the chosen sector and leaves
            // _selectedTags as it is.
            if (SelectedClienteId.GetValueOrDefault() == Guid.Empty)
            {
                _settori.Clear();
                SelectedSettoreId= null;
                _tags.Clear();
            }
            else
            {
                // update settore list given current selected client
                //
                Guid? oldSettoreId = SelectedSettoreId;
                // Keeps the old sector only when it exists for the new client. Example: a sole
                // sector S is chosen automatically; with sectors {S1, S2} and old S2, S2 stays;
                // with old S3 it becomes null.
                _settori = _clientiSettoriTags[SelectedClienteId!.Value].Item1;
                // set settore given available options in the list
                //
                if (_settori.Count == 1)
                    SelectedSettoreId = _settori.First().Id;
                else if (_settori.Where(s => s.Id == oldSettoreId).Any())
                    SelectedSettoreId = oldSettoreId;
                else 
                    SelectedSettoreId = null;

                // update tag list given current selected client
                _tags = _clientiSettoriTags[SelectedClienteId!.Value].Item2;
                // update selected tags given available options in the list
                _selectedTags = _tags.Select(t => t.Id).Where(t => _model.TagIds.Contains(t)).ToList();
            } 
            // Needed because this also runs from a component event whose values are not bound
            // through Blazor's own binding.
            StateHasChanged();
        }

        /// <summary>
        /// Called by EditForm after validation. It sends PUT in edit mode or POST in create mode,
        /// sets an error message on failure and navigates back only on success.
        /// </summary>
        private async Task Submit()
        {
            _requestError = false;
            _requestErrorMessage = "";

            // The same list instance is shared, so later changes to _selectedTags also show up in
            // _model.TagIds.
            _model!.TagIds = _selectedTags;
            JoinWebApiClient.RequestResult result;
            if (_editMode)
            {
                // Edit exisisting Opera
                //
                OperaUpdateDto dto = _mapper!.Map<OperaUpdateDto>(_model);
                // An edit sends the model's own Id, mapped to OperaUpdateDto.
                result = await _apiClient!.JsonPutAsync("opere", _model.Id.ToString(), dto );
            }
            else
            {
                // Create new Opera
                //
                _model.SettoreId = SelectedSettoreId.GetValueOrDefault();
                // A new Id is made here for each create attempt; a null sector becomes Guid.Empty
                // through GetValueOrDefault.
                _model.Id = Guid.NewGuid();
                OperaCreateDto dto =  _mapper!.Map<OperaCreateDto>(_model);
                result = await _apiClient!.JsonPostAsync("opere", dto );
            };

            // On failure the page stays open with the error shown, and the form data is kept.
            if (!result.Success)
            {
                _requestError = true;
                if(result.ResponseStatusCode == HttpStatusCode.Conflict)
                {
                    try
                    {
                        // Any exception while reading the error data, such as a missing key, is
                        // caught, and the generic message is used.
                        if (result.ResponseContentErrorData!["Reason"] == "DuplicateKey")
                        {
                            _requestErrorMessage = "Esiste già un'opera con il nome specificato";
                            return;
                        };
                    }
                    catch (Exception)
                    {
                        //fall through to default
                    };
                };
                // Also used for conflicts without the DuplicateKey reason.
                _requestErrorMessage = "Operazione fallita";
                return;
            }
            // Reached only after a successful request.
            GoBack();
        }
        /// <summary>
        /// Edit mode returns to the opera's detail page and create mode to the list; NavigateTo is
        /// called with forceLoad and replace both false.
        /// </summary>
        private void GoBack()
        {
            if (_editMode)
                _navMan!.NavigateTo("/opere/" + OperaId.ToString(), false, false);
            else
            {
                _navMan!.NavigateTo("/opere", false, false);
            };
        }

        /// <summary>
        /// Without a selected client no popup opens, because a new tag needs a ClienteId.
        /// </summary>
        private void NewTagHandler()
        {
            if(SelectedClienteId.GetValueOrDefault()!=Guid.Empty)
            {
                _newTagPopupValue = string.Empty;
                _newTagPopupVisible = true;
            };
        }

        /// <summary>
        /// Only hides the popup; nothing is sent.
        /// </summary>
        private void CancelNewTagHandler()
        {
            _newTagPopupVisible = false;
        }
        /// <summary>
        /// Hides the popup first, then ignores blank input. The new tag is created for the selected
        /// client, added to the shown list and ticked.
        /// </summary>
        private async Task SubmitNewTagHandlerAsync(string value)
        {
            _newTagPopupVisible = false;
            if (string.IsNullOrWhiteSpace(value))
                return;

            // The tag is tied to SelectedClienteId; NewTagHandler opens the popup only once that
            // is set.
            TagDto dto = new TagDto
            {
                Nome = value,
                ClienteId = SelectedClienteId.GetValueOrDefault()
            };
            // Error handling matches Submit: a DuplicateKey conflict gets its own message, and
            // other failures get the generic one.
            JoinWebApiClient.RequestResult<TagDto> result = await _apiClient!.JsonPostAsync<TagDto>($"tags", dto);

            if (!result.Success)
            {
                _requestError = true;
                if (result.ResponseStatusCode == HttpStatusCode.Conflict)
                {
                    try
                    {
                        if (result.ResponseContentErrorData!["Reason"] == "DuplicateKey")
                        {
                            _requestErrorMessage = "Esiste già un tag con il nome inserito";
                            return;
                        };
                    }
                    catch (Exception)
                    {
                        //fall through to default
                    };
                };
                _requestErrorMessage = "Operazione fallita";
                return;
            }

            TagModel? newTagListItem = _mapper!.Map<TagModel>(result.ResponseContentData!);

            // _tags is the client's cached collection, so the tag is still there after switching
            // clients and back; it goes at the end, outside the name order from GetTags.
            _tags.Add(newTagListItem!);
            // Ticks the new tag straight away, so the next Submit includes it.
            _selectedTags.Add(newTagListItem!.Id);
            StateHasChanged();
        }

        /// <summary>
        /// Returns the client's tags sorted by Nome. An empty id returns an empty list without a
        /// request; a failure sets Errore #6 and returns an empty list without stopping the caller.
        /// </summary>
        private async Task<ObservableCollection<TagModel>> GetTags(Guid clienteId)
        {
            if (clienteId == Guid.Empty)
            {
                return new ObservableCollection<TagModel>(); ;
            }
            JoinWebApiClient.RequestResult<IEnumerable<TagDto>> tagsResult =
                await _apiClient!.JsonGetAsync<IEnumerable<TagDto>>("tags", query: new Dictionary<string, string>() { { CLIENTE_ID_PARAM_NAME, clienteId.ToString() } });
            if (!tagsResult.Success)
            {
                _requestError = true;
                _requestErrorMessage = "Errore #6 - Tags";
                return new ObservableCollection<TagModel>();
            };

            // Sorting happens before mapping, so the list box shows tags alphabetically by name.
            ObservableCollection<TagModel> result = _mapper!.Map<ObservableCollection<TagModel>>
                                                    (
                                                    tagsResult.ResponseContentData!.OrderBy(t => t.Nome)
                                                    );
            return result;
        }

        
    }
}
