/*
 * Blazor page, restricted to the "UtenteRegistrato" role, that lists and manages the tags of one
 * client identified by the route Guid. On initialization it loads the client through the API
 * client, builds the breadcrumbs and fills an observable tag collection sorted by name. The list
 * card and a single string-input popup are built in code from that state. The card's buttons drive
 * add, rename, delete and refresh; each calls the tags endpoint, and all but refresh then patch
 * the local collection instead of reloading it. The add and edit flags decide both whether the
 * popup shows and which action its submit performs.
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
using Microsoft.JSInterop;
using ModelData.Dto;
using System.Collections.ObjectModel;
using Syncfusion.Blazor.Popups;
using System.Linq;
using Syncfusion.Blazor.DropDowns;

namespace JoinWebUI.Pages
{
    [Authorize(Roles = "UtenteRegistrato")]
    [Route("/clienti/{ClienteId:guid}/tag")]
    public class TagList : ComponentBase
    {
        /// <summary>
        /// Starts as an empty model so the header can render before the client is loaded. GetTags
        /// reads its IdString as the query filter, so it must be mapped from the API response
        /// before tags are fetched.
        /// </summary>
        ClienteModel _cliente = new ClienteModel();
        /// <summary>
        /// Handed to the card as its data source. It is cleared and refilled in place rather than
        /// replaced, so the card keeps the same collection reference.
        /// </summary>
        ObservableCollection<IListBoxCardBaseModel> _tags = new ObservableCollection<IListBoxCardBaseModel>();
        /// <summary>
        /// The single highlighted tag, or null. Rename and delete act on it and ignore the values
        /// the card passes.
        /// </summary>
        IListBoxCardBaseModel _selectedTag = null;
        bool _newTagPopupVisible = false;

        IEnumerable<(string, string)> _breadcrumbs = new List<(string, string)>();
        bool _requestError = false;
        string _requestErrorMessage = "";
        /// <summary>
        /// At most one of these two flags is set at a time. Together they make the popup visible
        /// and tell OnAddEditSubmit whether to create or rename.
        /// </summary>
        bool _addDialogOpen = false;
        bool _editDialogOpen = false;
        string _addEditTitle = string.Empty;
        string _addEditValue = string.Empty;
        bool _editMode = false;

        /// <summary>
        /// Id del cliente da visualizzare
        /// </summary>
        [Parameter]
        public Guid? ClienteId { get; set; }
        #region Injections

        [Inject]
        private SfDialogService _dialogService { get; set; }
        [Inject]
        private NavigationManager _navigation { get; set; }
        [Inject]
        private IMapper _mapper { get; set; }
        [Inject]
        private JoinWebApiClient _apiClient { get; set; }

        #endregion

        /// <summary>
        /// Sequence numbers are fixed literals in source order, as Blazor's diffing expects, so a
        /// new parameter needs a new number rather than a reused one.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            //Titolo pagina
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "JoinWeb - Gestione Tag")));
            builder.CloseComponent();

            //Intestazione
            builder.OpenComponent<PageHeader>(3);
            builder.AddComponentParameter(4, "Title", "Tag");
            builder.AddComponentParameter(5, "ObjectType", "Cliente");
            // Empty until the client loads; after that the header shows the mapped client info.
            builder.AddComponentParameter(6, "ObjectName", _cliente.Info);
            builder.AddComponentParameter(7, "Breadcrumbs", _breadcrumbs);
            builder.AddComponentParameter(8, "RequestError", _requestError);
            builder.AddComponentParameter(9, "RequestMessage", _requestErrorMessage);
            builder.CloseComponent();

            //Elenco tag
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "id", "tags");
            builder.AddAttribute(12, "class", "control-section row");
            builder.AddAttribute(13, "style", "min-height:300px");
            builder.OpenComponent<ListBoxCard>(14);
            builder.AddComponentParameter(15, "ComplexDataSource", _tags);
            builder.AddComponentParameter(16, "OnClickNew", EventCallback.Factory.Create(this, OnClickAdd));
            // OnClickEdit takes no argument, so the string the card sends is dropped and the
            // current selection is used instead.
            builder.AddComponentParameter(17, "OnClickEdit", EventCallback.Factory.Create<string>(this, OnClickEdit));
            // Evaluated on each render. With 0 tags the expression is 0 < 1, so delete is
            // disabled; with 1 or more tags it is enabled.
            builder.AddComponentParameter(18, "DisableDelete", (_tags?.Count() ?? -1) < 1);
            // The string array from the card is likewise not passed on; OnClickDelete works from
            // _selectedTag.
            builder.AddComponentParameter(19, "OnClickDelete", EventCallback.Factory.Create<string[]>(this, OnClickDelete));
            builder.AddComponentParameter(20, "OnClickRefresh", EventCallback.Factory.Create(this, OnClickRefresh));
            builder.AddComponentParameter(21, "MultiSelect", false);
            builder.AddComponentParameter(22, "OnValueChanged", EventCallback.Factory.Create<string[]>(this, OnSelectedChanged));
            builder.AddComponentParameter(23, "Title", "Tag associati al Cliente");
            builder.AddComponentParameter(24, "NoRecordsString", "Nessun tag trovato");
            builder.AddComponentParameter(25, "Width", "100%");
            builder.AddComponentParameter(26, "Height", "stretch");
            builder.AddComponentParameter(27, "MinHeight", "180px");
            builder.CloseComponent();
            builder.CloseElement();

            //Popup inserimento / rinomina
            builder.OpenComponent<StringInputPopup>(28);
            builder.AddComponentParameter(29, "IsVisible", _addDialogOpen || _editDialogOpen);
            builder.AddComponentParameter(30, "OnSubmit", EventCallback.Factory.Create<string>(this, OnAddEditSubmit));
            builder.AddComponentParameter(31, "OnCancel", EventCallback.Factory.Create(this, OnAddEditCancel));
            builder.AddComponentParameter(32, "PopupTitle", _addEditTitle);
            // When adding, the popup receives an empty string. Only in rename mode does it get the
            // current name copied in OnClickEdit.
            builder.AddComponentParameter(33, "Value", _editDialogOpen ? _addEditValue : string.Empty);
            builder.CloseComponent();
        }

        /// <summary>
        /// Both failure branches return before StateHasChanged and leave the error flags set, so
        /// the header shows them on the render that follows initialization.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            //Resetto errori
            _requestError = false;
            _requestErrorMessage = "";

            //Controllo parametri di input
            if (ClienteId != null && ClienteId != Guid.Empty)
            {
                _editMode = true;

                //Prelevo dati del cliente
                var clienteResult = await _apiClient.JsonGetAsync<ClienteDto>("clienti", ClienteId.ToString(), null);
                if (!clienteResult.Success)
                {
                    _requestError = true;
                    _requestErrorMessage = "Errore #1 - Cliente";
                    return;
                }

                //Conversione
                _cliente = _mapper.Map<ClienteModel>(clienteResult.ResponseContentData);

                //Inizializzazione campi
                _breadcrumbs = new List<(string, string)>()
                {
                    ("Amministrazione Clienti", "/clienti"),
                    (_cliente.Info, "/clienti/" + ClienteId.ToString()),
                    ("Tags", "/clienti/" + ClienteId.ToString() + "/tag")
                };

                // Runs only after _cliente has been mapped, because GetTags filters on the
                // client's IdString.
                await GetTags();
            }
            else
            {
                //Errore
                _requestError = true;
                _requestErrorMessage = "Errore #0 - Parametri cliente";
                return;
            }


            StateHasChanged();
        }

        /// <summary>
        /// Re-fetches the whole tag list from the server, which also puts tags added since the last
        /// load back in name order. It uses the same Guid check as initialization.
        /// </summary>
        protected async Task OnClickRefresh()
        {
            //Resetto errori
            _requestError = false;
            _requestErrorMessage = "";

            //Controllo parametri di input
            if (ClienteId != null && ClienteId != Guid.Empty)
            {
                await GetTags();
            }
            else
            {
                //Errore
                _requestError = true;
                _requestErrorMessage = "Errore #0 - Parametri cliente";
                return;
            }
            StateHasChanged();
        }

        /// <summary>
        /// Replaces the collection contents with the server's tags for the current client, ordered
        /// by Nome. On failure it returns with the error flags set and leaves the previous tags in
        /// place.
        /// </summary>
        private async Task GetTags()
        {
            //Prelevo dati tags
            var tagResult = await _apiClient.JsonGetAsync<IEnumerable<TagDto>>("tags", null, new Dictionary<string, string> { { "clienteId", _cliente.IdString } });
            if (!tagResult.Success)
            {
                //Errore
                _requestError = true;
                _requestErrorMessage = "Errore #1 - Tag";
                return;
            }
            //Converto dto in models
            var converted = _mapper.Map<List<TagModel>>(tagResult.ResponseContentData).OrderBy(t => t.Nome);

            //Aggiorno elenco tag
            _tags.Clear();
            // Items go one by one into the existing collection, so the card sees a clear followed
            // by one add per tag.
            foreach (var t in converted)
            {
                _tags.Add(t);
            }
            // The list keeps the same tag highlighted by its id, so the selection follows it to the reloaded item.
            _selectedTag = _tags.FirstOrDefault(t => t.IdString == _selectedTag?.IdString);
        }

        /// <summary>
        /// The card runs in single-select mode. Exactly one value selects the tag whose IdString
        /// matches it; none or several values clear the selection.
        /// </summary>
        private void OnSelectedChanged(string[] selectedValues)
        {
            if (selectedValues?.Count() == 1)
            {
                _selectedTag = _tags.Where(s => selectedValues[0] == s.IdString).First();
            }
            else
            {
                _selectedTag = null;
            }

            StateHasChanged();
        }

        /// <summary>
        /// Only sets state; the popup opens on the render that follows the event callback.
        /// </summary>
        private async Task OnClickAdd()
        {
            //Resetto titolo dialog
            _addEditTitle = "Crea nuovo tag";
            //Resetto valore dialog
            _addEditValue = string.Empty;

            //Visualizzo dialog per inserimento nuovo tag
            _addDialogOpen = true;
        }

        /// <summary>
        /// Does nothing when no tag is selected. The cast relies on list items being TagModel
        /// instances, which holds for the items that GetTags and OnAddEditSubmit put in the list.
        /// </summary>
        private async Task OnClickEdit()
        {
            if (_selectedTag != null)
            {
                //Titolo
                _addEditTitle = "Rinomina tag";
                _addEditValue = (_selectedTag as TagModel).Nome;

                _editDialogOpen = true;
            }
        }

        /// <summary>
        /// A blank or whitespace-only value skips both API calls and just closes the popup.
        /// </summary>
        private async Task OnAddEditSubmit(string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                if (_addDialogOpen)
                {
                    TagDto dto = new TagDto();
                    // The nullable route value falls back to Guid.Empty when it has no value.
                    dto.ClienteId = ClienteId ?? Guid.Empty;
                    dto.Nome = value;

                    //Eseguo chiamata post, per inserimento
                    var result = await _apiClient.JsonPostAsync<TagDto>("tags", dto);

                    if (result.Success)
                    {
                        TagModel tag = _mapper.Map<TagModel>(result.ResponseContentData);
                        // The created tag is appended after the sorted items, so it stays at the
                        // end until a refresh reloads the list in name order.
                        _tags.Add(tag);
                    }
                    else
                    {
                        _requestError = true;
                        _requestErrorMessage = "Errore creazione nuovo tag";
                        _addDialogOpen = _editDialogOpen = false;
                        return;
                    }
                }
                else if (_editDialogOpen)
                {
                    if (_selectedTag is TagModel casted)
                    {
                        // The name is changed on the listed model itself before the call, and the
                        // DTO is mapped from it. The card therefore shows the new name without
                        // reloading; a refused rename puts the old name back.
                        string oldNome = casted.Nome;
                        casted.Nome = value;

                        // Mapping from the already renamed model sends the new name together with
                        // the tag's other mapped fields.
                        TagDto dto = _mapper.Map<TagDto>(casted);

                        //Eseguo chiamata put, per aggiornamento
                        var result = await _apiClient.JsonPutAsync("tags", casted.IdString, dto);

                        if (result.Success)
                        {
                            _selectedTag = casted;
                        }
                        else
                        {
                            //Errore
                            casted.Nome = oldNome;
                            _requestError = true;
                            _requestErrorMessage = "Errore rinomina tag";
                            _addDialogOpen = _editDialogOpen = false;
                            return;
                        }
                    }
                }

                StateHasChanged();
            }

            // Both flags close here after a success or a blank submit, and on the failure paths
            // above, since the popup has already hidden itself.
            _addDialogOpen = _editDialogOpen = false;
        }

        /// <summary>
        /// Cancel only closes the popup. Title and value stay as they are until the next OnClickAdd
        /// or OnClickEdit resets them.
        /// </summary>
        private void OnAddEditCancel()
        {
            _addDialogOpen = _editDialogOpen = false;
        }

        /// <summary>
        /// Asks for confirmation through the dialog service first; declining leaves everything
        /// unchanged.
        /// </summary>
        private async Task OnClickDelete()
        {
            if (_selectedTag == null) return;

            // The message names the tag by its TextLine1 and warns that the deletion cannot be
            // undone.
            bool confirm = await _dialogService.ConfirmAsync($"Eliminare il tag '{_selectedTag.TextLine1}'?\r\n ATTENZIONE: l'operazione non potrà essere annullata", "Conferma eliminazione", DialogOptions.ConfirmOptions);

            if (confirm)
            {
                //Eseguo chiamata delete
                var result = await _apiClient.JsonDeleteAsync("tags", _selectedTag.IdString);

                if (result.Success)
                {
                    // Removes the same object instance from the local list instead of reloading
                    // it. The selection is then cleared, so rename and delete have nothing to act
                    // on until another tag is chosen.
                    _tags.Remove(_selectedTag);
                    _selectedTag = null;
                }
                else
                {
                    //Errore
                    _requestError = true;
                    _requestErrorMessage = "Errore eliminazione tag";
                    return;
                }

                StateHasChanged();
            }
        }
    }
}
