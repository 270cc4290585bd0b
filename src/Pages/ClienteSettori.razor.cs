/*
 * Page component that lists, creates, renames and deletes the sectors of one client, identified by
 * the GUID in the route. On initialization it loads the client, builds the breadcrumbs from it and
 * only then fetches the sectors into one shared observable collection that the list card renders.
 * The card's callbacks drive the rest: selection stores a single sector, add and rename share one
 * string popup whose mode depends on which of two flags is set, and delete asks for confirmation
 * first. Every handler reports failures through the same error flag and message, which the header
 * displays.
 */
using AutoMapper;
using JoinWebUI.Components;
using JoinWebUI.Models;
using JoinWebUI.Services;
using JoinWebUI.Utilities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ModelData.Dto;
using Syncfusion.Blazor.Popups;
using System.Collections.ObjectModel;

namespace JoinWebUI.Pages
{
    /// <summary>
    /// Only users in the given role reach the page, and the route constraint makes ClienteId a GUID
    /// before any handler runs.
    /// </summary>
    [Authorize(Roles = "UtenteRegistrato")]
    [Route("/clienti/{ClienteId:guid}/settori")]
    public class ClienteSettori : ComponentBase
    {
        private bool _editMode = false; // Modalità di modifica

        /// <summary>
        /// Nullable: handlers treat both null and Guid.Empty as a missing client and send no
        /// request.
        /// </summary>
        [Parameter]
        public Guid? ClienteId { get; set; }

        /// <summary>
        /// Starts as an empty model so the header can read Info before, or without, a successful
        /// load.
        /// </summary>
        private ClienteModel _cliente = new();

        [Inject]
        private SfDialogService _dialogService { get; set; } = null!;

        [Inject]
        private NavigationManager _navMan { get; set; } = null!;

        [Inject]
        private IMapper _mapper { get; set; } = null!;

        [Inject]
        private JoinWebApiClient _apiClient { get; set; } = null!;

        /// <summary>
        /// The same instance is always cleared and refilled, never replaced, so the collection
        /// handed to ListBoxCard stays the one being updated.
        /// </summary>
        private ObservableCollection<IListBoxCardBaseModel> _settori = new ObservableCollection<IListBoxCardBaseModel>();

        /// <summary>
        /// Holds the single selected sector; it is set to null when the selection is not exactly
        /// one item, and add, rename and delete check for that.
        /// </summary>
        private IListBoxCardBaseModel _selectedSettore = null!;

        private bool _newSettorePopupVisible = false;

        /// <summary>
        /// Stays empty unless the client loads, so the header shows no breadcrumbs after an error.
        /// </summary>
        private IEnumerable<(string, string)> _breadcrumbs = new List<(string, string)>();

        /// <summary>
        /// The tree is built by hand; sequence numbers are fixed literals from 0 to 33 so the diff
        /// matches the same frames on every render, and each Open call is paired with its Close in
        /// order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Titolo della pagina
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(2, "JoinWeb - Settori del Cliente");
            }));
            builder.CloseComponent();

            // Intestazione
            builder.OpenComponent<PageHeader>(3);
            builder.AddComponentParameter(4, "Title", "Settori");
            builder.AddComponentParameter(5, "ObjectType", "Cliente");
            // Empty until the client is mapped, since _cliente starts as a blank model.
            builder.AddComponentParameter(6, "ObjectName", _cliente.Info);
            builder.AddComponentParameter(7, "Breadcrumbs", _breadcrumbs);
            builder.AddComponentParameter(8, "RequestError", _requestError);
            builder.AddComponentParameter(9, "RequestMessage", _requestErrorMessage);
            builder.CloseComponent();

            // Elenco settori
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "id", "sectors");
            builder.AddAttribute(12, "class", "control-section row");
            builder.AddAttribute(13, "style", "min-height:300px");
            builder.OpenComponent<ListBoxCard>(14);
            builder.AddComponentParameter(15, "ComplexDataSource", _settori);
            builder.AddComponentParameter(16, "OnClickNew", EventCallback.Factory.Create(this, OnClickAdd));
            builder.AddComponentParameter(17, "OnClickEdit", EventCallback.Factory.Create<string>(this, OnClickEdit));
            // Delete is disabled when the count is below 1: with 0 sectors, 0 < 1 disables it, and
            // a null collection yields -1, which disables it too.
            builder.AddComponentParameter(18, "DisableDelete", (_settori?.Count() ?? -1) < 1);
            builder.AddComponentParameter(19, "OnClickDelete", EventCallback.Factory.Create<string[]>(this, OnClickDelete));
            builder.AddComponentParameter(20, "OnClickRefresh", EventCallback.Factory.Create(this, OnClickRefresh));
            // Single selection is requested, but OnSelectedChanged still handles arrays of any
            // other length by clearing the selection.
            builder.AddComponentParameter(21, "MultiSelect", false);
            builder.AddComponentParameter(22, "OnValueChanged", EventCallback.Factory.Create<string[]>(this, OnSelectedChanged));
            builder.AddComponentParameter(23, "Title", "Settori associati al Cliente");
            builder.AddComponentParameter(24, "NoRecordsString", "Nessun settore trovato");
            builder.AddComponentParameter(25, "Width", "100%");
            builder.AddComponentParameter(26, "Height", "stretch");
            builder.AddComponentParameter(27, "MinHeight", "180px");
            builder.CloseComponent();
            builder.CloseElement();

            // Popup di creazione / rinomina
            builder.OpenComponent<StringInputPopup>(28);
            // One popup serves both modes; it is visible while either flag is set.
            builder.AddComponentParameter(29, "IsVisible", _addDialogOpen || _editDialogOpen);
            builder.AddComponentParameter(30, "OnSubmit", EventCallback.Factory.Create<string>(this, OnAddEditSubmit));
            builder.AddComponentParameter(31, "OnCancel", EventCallback.Factory.Create(this, OnAddEditCancel));
            builder.AddComponentParameter(32, "PopupTitle", _addEditTitle);
            // Rename pre-fills the current name (for example "Acquisti"), while create always
            // starts from an empty string.
            builder.AddComponentParameter(33, "Value", _editDialogOpen ? _addEditValue : string.Empty);
            builder.CloseComponent();
        }

        /// <summary>
        /// Resets the error state, validates the route id, then loads the client; a failed client
        /// load returns before the breadcrumbs and the sector fetch, so the list stays empty.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _requestError = false;
            _requestErrorMessage = "";

            if (ClienteId is not null && ClienteId != Guid.Empty)
            {
                _editMode = true;

                // Imposta cliente
                var clienteResult = await _apiClient.JsonGetAsync<ClienteDto>("clienti", ClienteId.ToString()!);

                if (clienteResult.Success == false)
                {
                    _requestError = true;
                    _requestErrorMessage = "Errore #1 - Cliente";
                    return;
                }

                // Completa caricamento
                _cliente = _mapper.Map<ClienteModel>(clienteResult.ResponseContentData!);

                // Imposta breadcrumb
                _breadcrumbs = new List<(string Text, string Url)>
                {
                    ("Amministrazione Clienti", "/clienti"),
                    (_cliente.Info, "/clienti/"+ClienteId.ToString()),
                    ("Settori", "/clienti/"+ClienteId.ToString()+"/settori")
                };

                // Imposta settori
                await GetSettori();

            }
            else
            {
                _requestError = true;
                _requestErrorMessage = "Errore #0 - Parametri cliente";
                return;
            }


            // Reached only on the success path; both error branches return before it.
            StateHasChanged();
        }

        /// <summary>
        /// Reloads only the sectors, not the client, after clearing any previous error.
        /// </summary>
        protected async Task OnClickRefresh()
        {
            _requestError = false;
            _requestErrorMessage = "";

            if (ClienteId is not null && ClienteId != Guid.Empty)
            {
                // Imposta settori
                await GetSettori();

            }
            else
            {
                _requestError = true;
                _requestErrorMessage = "Errore #0 - Parametri cliente";
                return;
            }


            StateHasChanged();
        }

        private async Task GetSettori()
        {
            // The filter uses the route's client id, so a refresh also works after the client
            // failed to load.
            var settoriResult = await _apiClient.JsonGetAsync<IEnumerable<SettoreDto>>(
                "settori/get-by-cliente",
                null,
                new Dictionary<string, string>
                {
                    { "clienteId", ClienteId.ToString()! }
                }
            );

            // Returning before Clear leaves the sectors already shown in place when the fetch
            // fails.
            if (settoriResult.Success == false)
            {
                _requestError = true;
                _requestErrorMessage = "Errore #2 - Settori";
                return;
            }

            // Mapped as SettoreModel and added as IListBoxCardBaseModel, so rename and delete can
            // cast the selection back.
            var converted = _mapper.Map<List<SettoreModel>>(settoriResult.ResponseContentData!);

            _settori.Clear();
            foreach (var s in converted)
            {
                _settori.Add(s);
            }

        }

        private void OnSelectedChanged(string[] selectedValues)
        {
            // A null array gives null, which is not equal to 1, so it takes the reset branch.
            if (selectedValues?.Count() == 1) // Modalità di modifica singola
            {
                // First throws if no sector has a matching IdString, so the values must come from
                // the current collection.
                _selectedSettore = _settori.Where(s => selectedValues[0] == s.IdString).First(); // seleziona l'elemento tra i settori i cui Id coincide con l'Id passato
            }
            else // Modalità di modifica multipla
            {
                _selectedSettore = null; // resetto il settore selezionato
            }

            StateHasChanged(); // aggiorno la pagina
        }



        /// <summary>
        /// Only sets state; the popup opens on the next render because IsVisible reads
        /// _addDialogOpen.
        /// </summary>
        private async Task OnClickAdd()
        {
            _addEditTitle = "Crea nuovo settore";
            _addEditValue = string.Empty;
            _addDialogOpen = true;
        }

        /// <summary>
        /// Does nothing without a single selection; the cast to SettoreModel supplies the name to
        /// pre-fill.
        /// </summary>
        private async Task OnClickEdit()
        {
            if (_selectedSettore is not null)
            {
                _addEditTitle = "Rinomina settore";
                _addEditValue = (_selectedSettore as SettoreModel)!.Nome;
                _editDialogOpen = true;
            }
        }

        /// <summary>
        /// A blank or whitespace value sends nothing and just closes the popup; a failed request
        /// returns before the flags are reset, so the popup stays open with the error shown.
        /// </summary>
        private async Task OnAddEditSubmit(string value)
        {
            if (string.IsNullOrWhiteSpace(value) == false)
            {
                // Add is checked first, so if both flags were set the submit would create a
                // sector.
                if (_addDialogOpen)
                {
                    var dto = new SettoreCreateDto
                    {
                        ClienteId = ClienteId ?? Guid.Empty,
                        Nome = value
                    };

                    var result = await _apiClient.JsonPostAsync<SettoreDto>("settori", dto);

                    if (result.Success)
                    {
                        SettoreModel settore = _mapper.Map<SettoreModel>(result.ResponseContentData!);
                        _settori.Add(settore);
                    }
                    else
                    {
                        _requestError = true;
                        _requestErrorMessage = "Errore creazione nuovo settore";
                        return;
                    }
                }
                else if (_editDialogOpen)
                {
                    // If the selection is not a SettoreModel, no request is sent and the popup
                    // simply closes.
                    if (_selectedSettore is SettoreModel settore)
                    {
                        var dto = new SettoreUpdateDto
                        {
                            Id = settore.Id,
                            Nome = value
                        };

                        var result = await _apiClient.JsonPutAsync("settori", _selectedSettore.IdString, dto);

                        if (result.Success)
                        {
                            // The object already in the collection is renamed in place; this
                            // raises no collection change, so the StateHasChanged below is what
                            // re-renders the list.
                            settore.Nome = value;
                            _selectedSettore = settore;
                        }
                        else
                        {
                            _requestError = true;
                            _requestErrorMessage = "Errore rinomina settore";
                            return;
                        }
                    }
                }

                StateHasChanged();
            }

            // Runs after both successful and blank submits, leaving neither mode open.
            _addDialogOpen = _editDialogOpen = false;
        }

        private void OnAddEditCancel()
        {
            _addDialogOpen = _editDialogOpen = false;
        }

        /// <summary>
        /// The ids passed by the card are not read; deletion always targets _selectedSettore.
        /// </summary>
        private async Task OnClickDelete()
        {
            if (_selectedSettore is null)
            {
                return;
            }

            bool confirm = await _dialogService.ConfirmAsync(
                $"Eliminare il settore '{_selectedSettore.TextLine1}'?"
                + "\r\n" +
                " ATTENZIONE: l'operazione non potrà essere annullata",
                "Conferma eliminazione",
                DialogOptions.ConfirmOptions
            );

            // A declined confirmation sends nothing and leaves the list and the selection
            // unchanged.
            if (confirm)
            {
                var result = await _apiClient.JsonDeleteAsync("settori", _selectedSettore.IdString);

                if (result.Success)
                {
                    // Removal is by reference, so it drops the same object that was selected.
                    _settori.Remove(_selectedSettore);
                    _selectedSettore = null;
                }
                else
                {
                    _requestError = true;
                    _requestErrorMessage = "Errore eliminazione settore";
                    return;
                }

                StateHasChanged();
            }
        }

        /// <summary>
        /// Shared by all handlers; only OnInitializedAsync and OnClickRefresh reset it, so an error
        /// from add, rename or delete stays visible until one of those runs.
        /// </summary>
        private bool _requestError = false;

        private string _requestErrorMessage = "";

        // --- Add/Edit Dialog ---
        private bool _addDialogOpen = false;
        /// <summary>
        /// Together with _addDialogOpen this selects the popup mode; OnAddEditSubmit and
        /// OnAddEditCancel clear both flags.
        /// </summary>
        private bool _editDialogOpen = false;
        private string _addEditTitle = string.Empty;
        /// <summary>
        /// Filled only by OnClickAdd and OnClickEdit and read by the popup's Value parameter.
        /// </summary>
        private string _addEditValue = string.Empty;
    }
}
