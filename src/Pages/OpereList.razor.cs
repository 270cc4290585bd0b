/*
 * Shows the opere returned by the API, grouped under their client and then their sector, as
 * clickable cards that can be filtered by name or tag text and deleted after confirmation. Each
 * time parameters are set, the component downloads opere, tags, the clients and sectors those
 * opere reference, and the clients visible to the user's teams. It then filters the items and
 * sizes the cards to the list width, which it reads through JavaScript. The render tree reads
 * _clientiSettori for the grouping and _filteredItems for the cards, so any change to the loaded
 * items reaches the screen only through OnSearchInput. Card width is recomputed after each
 * download and on each resize reported by the listener, which is attached after the first render
 * and detached on dispose.
 */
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
using ModelData.Dto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace JoinWebUI.Pages
{
    /// <summary>
    /// The route and role restriction apply to the whole component, and it implements IDisposable
    /// only to detach the resize handler it attaches after the first render.
    /// </summary>
    [Route("/opere")]
    [Authorize(Roles = "UtenteRegistrato")]
    public class OpereList : ComponentBase, IDisposable
    {
        /// <summary>
        /// Starting value of the pixel counter in ComputeCardWidth and the card width used before
        /// the first measurement.
        /// </summary>
        private const int CARDMINWIDTH = 350;
        /// <summary>
        /// Upper bound applied after the division in ComputeCardWidth, so a lone card in a wide
        /// list does not stretch past 1200 px.
        /// </summary>
        private const int CARDMAXWIDTH = 1200;

        private IEnumerable<(string, string)> _breadcrumbs = new List<(string, string)>();

        /// <summary>
        /// Largest number of filtered opere in any one sector; together with the limit of 5, it
        /// caps how many cards share a row.
        /// </summary>
        private int _maxOperePerSettore = 0;
        /// <summary>
        /// Applied as both min-width and max-width of every card column, so all cards share one
        /// width.
        /// </summary>
        private int _cardWidth = CARDMINWIDTH;

        private bool _showTags = false;

        /// <summary>
        /// The subset of _items that passes the current search, ordered by name; only this list is
        /// rendered.
        /// </summary>
        private List<OperaModel> _filteredItems = new List<OperaModel>();
        /// <summary>
        /// All opere from the last successful download, less any deleted since; it is the source
        /// for filtering and for finding the item to delete by id.
        /// </summary>
        private HashSet<OperaModel> _items = new HashSet<OperaModel>();
        private List<TagModel> _tags = new List<TagModel>();
        /// <summary>
        /// Each entry pairs a client with the sectors that hold at least one of its opere; clients
        /// that come only from the teams request have an empty list and show just their header.
        /// </summary>
        private List<Tuple<ClienteModel, List<SettoreModel>>> _clientiSettori = new List<Tuple<ClienteModel, List<SettoreModel>>>();
        private bool _requestError = false;
        private string _requestErrorMessage = "";
        private bool _menuDropdownOpen = false;
        private bool _deletePopupVisible;
        private OperaModel _deleteItem;
        /// <summary>
        /// Terms from the last search input, kept so that a reload or delete can reapply them
        /// through OnSearchInput(null).
        /// </summary>
        private string[] filter = { string.Empty };

        /// <summary>
        /// The footer with tag badges needs extra height, so the fixed card height grows when tags
        /// are shown.
        /// </summary>
        private string CardHeight => _showTags ? "170px" : "108px";

        [Inject] private IJSRuntime _jsRuntime { get; set; } = null;
        [Inject] private IResizeListener _listener { get; set; } = null;
        [Inject] private IMapper _mapper { get; set; } = null;
        [Inject] private JoinWebApiClient _apiClient { get; set; } = null;
        [Inject] private NavigationManager _navigation { get; set; } = null;

        /// <summary>
        /// Builds the markup by hand: page title, header with error state, search box and tag
        /// switch, then nested lists of clients, sectors and opera cards, and finally the delete
        /// dialog. Sequence numbers are fixed literals that Blazor uses to match frames between
        /// renders; they repeat on every loop pass, which the diffing expects, and should stay
        /// constant when code moves.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, "JoinWeb - Gestione opere");
            }));
            builder.CloseComponent();

            builder.OpenComponent<PageHeader>(4);
            builder.AddComponentParameter(5, "Title", "Clienti");
            // Breadcrumbs and error fields are passed on every render, so an error set in
            // DownloadAsync or DeleteConfirmAsync appears in the header after the next render.
            builder.AddComponentParameter(6, "Breadcrumbs", _breadcrumbs);
            builder.AddComponentParameter(7, "RequestError", _requestError);
            builder.AddComponentParameter(8, "RequestMessage", _requestErrorMessage);
            builder.CloseComponent();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "my-4 d-flex justify-content-between align-items-center");
            builder.AddAttribute(12, "id", "mainDiv");
            builder.OpenComponent<Syncfusion.Blazor.Buttons.SfIcon>(13);
            builder.AddComponentParameter(14, "IconCss", "e-inherit e-icons e-normal-icon pe-sm-3 icon-cerca-filtra");
            builder.CloseComponent();
            builder.OpenComponent<Syncfusion.Blazor.Inputs.SfTextBox>(16);
            builder.AddComponentParameter(17, "ID", "SearchBox");
            builder.AddComponentParameter(18, "Placeholder", "Cerca opera...");
            // Each keystroke calls OnSearchInput, which re-splits the text and rebuilds
            // _filteredItems.
            builder.AddComponentParameter(19, "Input", EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.InputEventArgs>(this, OnSearchInput));
            builder.AddComponentParameter(20, "FloatLabelType", Syncfusion.Blazor.Inputs.FloatLabelType.Never);
            builder.AddComponentParameter(21, "ShowClearButton", true);
            builder.CloseComponent();
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "ms-4 d-flex justify-content-between align-items-right");
            builder.AddAttribute(25, "style", "width:140px");
            builder.AddMarkupContent(26, "<label>Mostra tag</label>");
            builder.OpenComponent<Syncfusion.Blazor.Buttons.SfSwitch<bool>>(27);
            builder.AddComponentParameter(28, "Checked", _showTags);
            // CheckedChanged and CheckedExpression form a two-way binding; changing _showTags
            // alters CardHeight and whether the card footers render.
            builder.AddComponentParameter(29, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => _showTags = value));
            builder.AddComponentParameter(30, "CheckedExpression", (System.Linq.Expressions.Expression<Func<bool>>)(() => _showTags));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "id", "clientsList");
            builder.OpenElement(34, "ul");
            builder.AddAttribute(35, "class", "list-group list-group-flush");
            foreach (Tuple<ClienteModel, List<SettoreModel>> cliente in _clientiSettori)
            {
                // Computed once per client and captured by the two button lambdas below, so each
                // button navigates with its own client's id.
                string operaCreateUrl = "/opere/create?clienteId=" + cliente.Item1.IdString;
                string tagListUrl = "/clienti/" + cliente.Item1.IdString + "/tag";
                string clienteDropdownPositionTargetId = "cliente-" + cliente.Item1.IdString + "-dropdown-position-target";
                bool disabled = false;

                builder.OpenElement(36, "li");
                builder.AddAttribute(37, "class", "list-group-item mx-0 mb-3 px-0");
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "control-section row bg-primary mx-0 my-2 px-2 py-2 d-flex justify-content-between");
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "col pt-1 d-flex justify-content-start");
                builder.OpenElement(42, "h4");
                builder.AddAttribute(43, "class", "text-white fw-bold");
                builder.AddContent(44, cliente.Item1.Info);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "id", clienteDropdownPositionTargetId);
                builder.AddAttribute(48, "class", "col d-flex justify-content-end");
                builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(49);
                builder.AddComponentParameter(50, "CssClass", "e-btn-grey ms-2");
                builder.AddComponentParameter(51, "IconCss", "e-icons icon-nuovo");
                builder.AddComponentParameter(52, "IconPosition", Syncfusion.Blazor.Buttons.IconPosition.Left);
                builder.AddComponentParameter(53, "Disabled", disabled);
                builder.AddComponentParameter(54, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo(operaCreateUrl, false, false)));
                builder.CloseComponent();
                builder.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(56);
                builder.AddComponentParameter(57, "CssClass", "e-btn-grey ms-2");
                builder.AddComponentParameter(58, "IconCss", "e-icons icon-tag");
                builder.AddComponentParameter(59, "IconPosition", Syncfusion.Blazor.Buttons.IconPosition.Left);
                builder.AddComponentParameter(60, "Disabled", disabled);
                builder.AddComponentParameter(61, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _navigation.NavigateTo(tagListUrl, false, false)));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(63, "ul");
                builder.AddAttribute(64, "class", "list-group list-group-flush");
                foreach (SettoreModel settore in cliente.Item2)
                {
                    builder.OpenElement(65, "li");
                    builder.AddAttribute(66, "class", "list-group-item mx-0 mb-3 px-0");
                    builder.OpenElement(67, "div");
                    builder.AddAttribute(68, "class", "h5 text-primary fw-bold px-3");
                    builder.AddContent(69, settore.Nome);
                    builder.CloseElement();
                    builder.OpenElement(71, "div");
                    builder.AddAttribute(72, "class", "control-section row");
                    // Cards are picked from _filteredItems by sector id, so a sector whose opere
                    // are all filtered out still shows its name above an empty row.
                    foreach (OperaModel item in _filteredItems.Where(i => i.SettoreId == settore.Id))
                    {
                        string operaDropdownPositionTargetId = "opera-" + item.Id.ToString() + "-dropdown-position-target";
                        // Actions are encoded as "verb:id" strings that ActionSelected splits on
                        // colons, so only the id text before any further colon reaches the lookup.
                        string operaOpenBtnId = "open:" + item.Id.ToString();
                        string operaDeleteBtnId = "delete:" + item.Id.ToString();

                        builder.OpenElement(73, "div");
                        builder.AddAttribute(74, "class", "col my-3");
                        // Width and height come from _cardWidth and CardHeight, so a resize or a
                        // tag toggle reflows every card.
                        builder.AddAttribute(75, "style", "min-width:" + _cardWidth.ToString() + "px;max-width:" + _cardWidth.ToString() + "px;height:" + CardHeight);
                        builder.OpenComponent<Syncfusion.Blazor.Cards.SfCard>(76);
                        builder.AddComponentParameter(77, "CssClass", "e-card mouse-hover");
                        // A click anywhere on the card opens the opera through ActionSelected.
                        builder.AddComponentParameter(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs args) => ActionSelected(operaOpenBtnId)));
                        builder.AddAttribute(79, "ChildContent", (RenderFragment)(card =>
                        {
                            card.OpenComponent<Syncfusion.Blazor.Cards.CardHeader>(80);
                            card.AddComponentParameter(81, "Title", item.Nome);
                            card.AddAttribute(82, "ChildContent", (RenderFragment)(header =>
                            {
                                header.OpenElement(83, "div");
                                header.AddAttribute(84, "id", operaDropdownPositionTargetId);
                                // Stops a click on the delete button from bubbling to the card's
                                // onclick, which would also navigate to the opera.
                                header.AddEventStopPropagationAttribute(85, "onclick", true);
                                header.OpenComponent<Syncfusion.Blazor.Buttons.SfButton>(86);
                                header.AddComponentParameter(87, "CssClass", "e-btn-blue");
                                header.AddComponentParameter(88, "IconCss", "e-icons icon-elimina");
                                header.AddComponentParameter(89, "IconPosition", Syncfusion.Blazor.Buttons.IconPosition.Left);
                                header.AddComponentParameter(90, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs args) => ActionSelected(operaDeleteBtnId)));
                                header.CloseComponent();
                                header.CloseElement();
                            }));
                            card.CloseComponent();
                            card.OpenComponent<Syncfusion.Blazor.Cards.CardContent>(92);
                            card.AddAttribute(93, "ChildContent", (RenderFragment)(content =>
                            {
                                content.OpenElement(94, "div");
                                // Blank or whitespace-only descriptions show a placeholder so the
                                // card body is never empty.
                                content.AddContent(95, string.IsNullOrWhiteSpace(item.Descrizione) ? "[senza descrizione]" : item.Descrizione);
                                content.AddMarkupContent(96, "\r\n<br><br>");
                                content.CloseElement();
                            }));
                            card.CloseComponent();
                            if (_showTags)
                            {
                                card.OpenComponent<Syncfusion.Blazor.Cards.CardFooter>(97);
                                card.AddAttribute(98, "ChildContent", (RenderFragment)(footer =>
                                {
                                    // Tag ids with no match in _tags are skipped, so an item may
                                    // show fewer badges than the ids it holds; Find scans the tag
                                    // list once per id.
                                    foreach (Guid id in item.TagIds)
                                    {
                                        TagModel tag = _tags.Find(t => t.Id == id);
                                        if (tag != null)
                                        {
                                            footer.OpenElement(99, "span");
                                            footer.AddAttribute(100, "class", "badge badge-tag me-2");
                                            footer.AddContent(101, tag.Nome);
                                            footer.CloseElement();
                                        }
                                    }
                                }));
                                card.CloseComponent();
                            }
                        }));
                        builder.CloseComponent();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<Syncfusion.Blazor.Popups.SfDialog>(103);
            builder.AddComponentParameter(104, "ShowCloseIcon", true);
            builder.AddComponentParameter(105, "Width", "400px");
            builder.AddComponentParameter(106, "IsModal", true);
            // Visible and VisibleChanged bind the dialog to _deletePopupVisible, so closing it
            // with the close icon clears the flag but leaves _deleteItem set.
            builder.AddComponentParameter(107, "Visible", _deletePopupVisible);
            builder.AddComponentParameter(108, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _deletePopupVisible = value));
            builder.AddAttribute(109, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<Syncfusion.Blazor.Popups.DialogTemplates>(110);
                dialog.AddAttribute(111, "Header", (RenderFragment)(header =>
                {
                    header.AddContent(112, "Elimina opera");
                }));
                dialog.AddAttribute(113, "Content", (RenderFragment)(content =>
                {
                    content.AddContent(114, "Sei sicuro di eliminare l'opera “");
                    // Null-conditional because the dialog is part of the tree even while no item
                    // is selected.
                    content.AddContent(115, _deleteItem?.Nome);
                    content.AddContent(116, "” e tutti i progetti in essa contenuti?");
                }));
                dialog.CloseComponent();
                dialog.OpenComponent<Syncfusion.Blazor.Popups.DialogButtons>(118);
                dialog.AddAttribute(119, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<Syncfusion.Blazor.Popups.DialogButton>(120);
                    buttons.AddComponentParameter(121, "CssClass", "e-btn-yellow");
                    buttons.AddComponentParameter(122, "Content", "OK");
                    buttons.AddComponentParameter(123, "Type", Syncfusion.Blazor.Popups.ButtonType.Submit);
                    // OK runs the API delete; Annulla only clears the selection and hides the
                    // dialog.
                    buttons.AddComponentParameter(124, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteConfirmAsync));
                    buttons.CloseComponent();
                    buttons.OpenComponent<Syncfusion.Blazor.Popups.DialogButton>(126);
                    buttons.AddComponentParameter(127, "CssClass", "e-btn-blue");
                    buttons.AddComponentParameter(128, "Content", "Annulla");
                    buttons.AddComponentParameter(129, "Type", Syncfusion.Blazor.Popups.ButtonType.Reset);
                    buttons.AddComponentParameter(130, "IsPrimary", true);
                    buttons.AddComponentParameter(131, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetDeleteOpera));
                    buttons.CloseComponent();
                }));
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Picks how many cards fit in a row for the busiest sector and divides the measured list
        /// width among them; the result drives every card's width.
        /// </summary>
        private async Task ComputeCardWidth()
        {
            _maxOperePerSettore = 0;
            foreach (Tuple<ClienteModel, List<SettoreModel>> cliente in _clientiSettori)
            {
                foreach (SettoreModel settore in cliente.Item2)
                {
                    // Counts filtered cards per sector, so a search that empties sectors also
                    // lowers the cap on cards per row.
                    _maxOperePerSettore = Math.Max(_maxOperePerSettore, _filteredItems.Where(i => i.SettoreId == settore.Id).Count());
                }
            }
            // Reads the size of the element with id clientsList, the outer list div rendered in
            // BuildRenderTree; the call depends on a global window.getElementDimensions function
            // in the page.
            BrowserWindowSize size = await _jsRuntime.InvokeAsync<BrowserWindowSize>("window.getElementDimensions", "clientsList");
            int cardsPerRow = 0;
            int maxCardsPerRow = Math.Min(_maxOperePerSettore, 5);
            int pixel = CARDMINWIDTH;
            // The do-while runs at least once, so cardsPerRow is never 0 and the division below is
            // defined even with no opere. Example: width 1200 and a busiest sector of 3 give pixel
            // 724 (1 card), 1098 (2), then 1472 (3, stop at the cap), so cardsPerRow is 3.
            do
            {
                cardsPerRow++;
                pixel += 374;
            }
            while (pixel < size.Width && cardsPerRow < maxCardsPerRow);
            // Integer division: for width 1200 and 3 cards this gives (1200 + 24) / 3 = 408. With
            // width 800 and 5 opere, the loop stops at 2 cards because 1098 is not below 800,
            // giving 412 px each.
            _cardWidth = (size.Width + 24) / cardsPerRow;
            //To prevent really big items
            _cardWidth = Math.Min(_cardWidth, CARDMAXWIDTH);
            // Marshals the re-render onto the component's dispatcher, needed because this method
            // also runs from the resize event handler.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Closes the dialog and forgets the selected item; used by Annulla and after every delete
        /// attempt.
        /// </summary>
        private void ResetDeleteOpera()
        {
            _deletePopupVisible = false;
            _deleteItem = null;
        }

        /// <summary>
        /// Only sets the breadcrumb trail; data loading happens in OnParametersSetAsync.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _breadcrumbs = new List<(string, string)>
            {
                ("Opere", "/opere")
            };
        }

        /// <summary>
        /// Data is downloaded again, and widths recomputed, each time parameters are set;
        /// ComputeCardWidth must follow DownloadAsync because it counts cards in the freshly
        /// filtered list.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            await DownloadAsync();
            await ComputeCardWidth();
        }

        /// <summary>
        /// Each failing request sets the header error and returns at once, leaving the later steps
        /// undone.
        /// </summary>
        private async Task DownloadAsync()
        {
            // The error state is cleared first, so a successful reload removes an earlier message.
            _requestError = false;
            _requestErrorMessage = "";
            var resultOpere = await _apiClient.JsonGetAsync<List<OperaDto>>("opere");
            if (!resultOpere.Success)
            {
                _requestError = true;
                _requestErrorMessage = "Errore scaricamento dati - Opere";
                // Returning here keeps _items, _tags and _clientiSettori from the previous load.
                return;
            }

            IEnumerable<OperaModel> opere = _mapper.Map<IEnumerable<OperaModel>>(resultOpere.ResponseContentData);

            var resultTags = await _apiClient.JsonGetAsync<List<TagDto>>("tags");
            if (!resultTags.Success)
            {
                _requestError = true;
                _requestErrorMessage = "Errore scaricamento dati - Tags";
                return;
            }

            _tags = _mapper.Map<List<TagModel>>(resultTags.ResponseContentData);

            // From here on, a failure leaves _clientiSettori partly rebuilt while _items still
            // holds the previous list, because _items is replaced only after the loop.
            _clientiSettori.Clear();
            foreach (var operaDto in resultOpere.ResponseContentData)
            {
                {
                    // Single requires exactly one mapped model per DTO id, so a repeated id
                    // throws.
                    OperaModel opera = opere.Single(o => o.Id == operaDto.Id);
                    // Clients are fetched lazily, once per distinct ClienteId, in the order they
                    // first appear among the opere; SingleOrDefault relies on the list never
                    // holding a client twice, which this check and the one after the teams request
                    // keep.
                    var cItem = _clientiSettori.Where(x => x.Item1.Id == operaDto.ClienteId).SingleOrDefault();
                    if (cItem == null)
                    {
                        var resultCliente = await _apiClient.JsonGetAsync<ClienteDto>("clienti/" + operaDto.ClienteId);
                        if (!resultCliente.Success)
                        {
                            _requestError = true;
                            _requestErrorMessage = "Errore scaricamento dati - Cliente";
                            return;
                        }
                        var cm = _mapper.Map<ClienteModel>(resultCliente.ResponseContentData);
                        cItem = new Tuple<ClienteModel, List<SettoreModel>>(cm, new List<SettoreModel>());
                        _clientiSettori.Add(cItem);
                    }

                    // Sectors are looked up per client, so a sector id shared by opere of two
                    // clients is fetched once for each client.
                    if (!cItem.Item2.Where(y => y.Id == opera.SettoreId).Any())
                    {
                        var resultSettore = await _apiClient.JsonGetAsync<SettoreDto>("settori/" + opera.SettoreId);
                        if (!resultSettore.Success)
                        {
                            _requestError = true;
                            _requestErrorMessage = "Errore scaricamento dati - Settore";
                            return;
                        }
                        var sm = _mapper.Map<SettoreModel>(resultSettore.ResponseContentData);
                        cItem.Item2.Add(sm);
                    }
                }
            }

            _items = opere.ToHashSet();

            // Adds the clients returned by the teams request that have no opere yet, with empty
            // sector lists, after the clients already collected.
            var resultClienti = await _apiClient.JsonGetAsync<IEnumerable<ClienteDto>>("clienti/get-by-teams");
            if (!resultClienti.Success)
            {
                _requestError = true;
                _requestErrorMessage = "Errore scaricamento dati - Clienti";
                return;
            }

            foreach (var cliente in resultClienti.ResponseContentData)
            {
                var cItem = _clientiSettori.Where(x => x.Item1.Id == cliente.Id).SingleOrDefault();
                if (cItem == null)
                {
                    var cm = _mapper.Map<ClienteModel>(cliente);
                    cItem = new Tuple<ClienteModel, List<SettoreModel>>(cm, new List<SettoreModel>());
                    _clientiSettori.Add(cItem);
                }
            }

            // Reapplies the current filter to the new items so that _filteredItems matches the
            // fresh data.
            OnSearchInput(null);
        }

        /// <summary>
        /// Opens the delete dialog for the given item, the same as the delete branch of
        /// ActionSelected.
        /// </summary>
        private void Delete(OperaModel item)
        {
            _deleteItem = item;
            _deletePopupVisible = true;
        }

        /// <summary>
        /// Decodes the "verb:id" strings built in BuildRenderTree: "open" navigates to the opera's
        /// page, "delete" selects the item and shows the dialog, and other verbs do nothing.
        /// </summary>
        private void ActionSelected(string action)
        {
            string[] info = action.Split(':');
            string route = string.Empty;
            switch (info[0])
            {
                case "open":
                    route = "/opere/" + info[1];
                    _navigation.NavigateTo(route, false, false);
                    break;
                case "delete":
                    // The item is found by comparing id text; First throws if no item in _items
                    // has that id.
                    _deleteItem = _items.Where(i => i.Id.ToString() == info[1]).First();
                    _deletePopupVisible = true;
                    break;
            }
        }

        /// <summary>
        /// Deletes the selected opera through the API; it requires _deleteItem to be set, which
        /// ActionSelected or Delete does before the dialog appears.
        /// </summary>
        private async Task DeleteConfirmAsync()
        {
            _requestError = false;
            _requestErrorMessage = "";
            var result = await _apiClient.JsonDeleteAsync("opere", _deleteItem.IdString);
            if (!result.Success)
            {
                _requestError = true;
                _requestErrorMessage = "Errore eliminazione dato";
                // On failure the dialog still closes, and the item stays in _items.
                ResetDeleteOpera();
                return;
            }

            // Removal targets the same instance that was taken from _items when the dialog opened.
            _items.Remove(_deleteItem);

            ResetDeleteOpera();

            // Rebuilds _filteredItems so the deleted card disappears.
            OnSearchInput(null);
        }

        /// <summary>
        /// Splits the search text and keeps items whose name or tag names contain any term,
        /// case-insensitively in the current culture; with null args it reuses the last terms.
        /// </summary>
        private void OnSearchInput(Syncfusion.Blazor.Inputs.InputEventArgs args)
        {
            if (args != null)
            {
                // Spaces, commas and semicolons all separate terms, so "ponte,acciaio" gives two
                // terms.
                filter = args.Value.Split(" ,;".ToCharArray());
            }

            if (filter == null || filter.Count() == 0)
            {
                _filteredItems = _items.OrderBy(i => i.Nome).ToList();
                StateHasChanged();
                return;
            }

            // A term containing "tag:" goes only to tag matching, one containing "nome:" only to
            // name matching, and a term without a colon to both; any other term with a colon is
            // dropped. Example: "nome:ponte tag:acciaio" gives nameFilter ["ponte"] and tagFilter
            // ["acciaio"].
            var tagFilter = filter.Where(f => f.Contains("tag:", StringComparison.CurrentCultureIgnoreCase) || !f.Contains(":"))
                .Select(f => f.Replace("tag:", "", StringComparison.CurrentCultureIgnoreCase)).ToList();

            var nameFilter = filter.Where(f => f.Contains("nome:", StringComparison.CurrentCultureIgnoreCase) || !f.Contains(":"))
                .Select(f => f.Replace("nome:", "", StringComparison.CurrentCultureIgnoreCase)).ToList();

            // Pairs every item with every name term and keeps the item when its name contains that
            // term, so an item can appear once per matching term.
            var nameMatches = _items.SelectMany(
                i => nameFilter,
                (i, nf) => new { i, nf })
                .Where(a => (a.i.Nome.Contains(a.nf, StringComparison.CurrentCultureIgnoreCase)))
                .Select(a => a.i);

            // Pairs every item with every known tag and every tag term, keeping the item when it
            // carries that tag and the tag's name contains the term; the work grows with items ×
            // tags × terms.
            var tagMatches = _items.SelectMany(
                i => _tags,
                (i, t) => new { i, t })
                .SelectMany(a => tagFilter, (a, tf) => new { a, tf })
                .Where(a => a.a.i.TagIds.Contains(a.a.t.Id) && a.a.t.Nome.Contains(a.tf, StringComparison.CurrentCultureIgnoreCase))
                .Select(a => a.a.i);

            // Terms combine with OR: an item shows if any name term or any tag term matches, and
            // Union drops repeats before sorting by name.
            _filteredItems = nameMatches.Union(tagMatches).Distinct().OrderBy(i => i.Nome).ToList();

            StateHasChanged();
        }

        private void ToggleTags()
        {
        }

        /// <summary>
        /// Subscribes only on the first render, so later renders do not attach the handler again.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                _listener.OnResized += WindowResized;
            }
        }

        /// <summary>
        /// Detaches the handler so the listener stops calling into this component after it is
        /// removed.
        /// </summary>
        void IDisposable.Dispose()
        {
            _listener.OnResized -= WindowResized;
        }

        /// <summary>
        /// async void matches the event's delegate signature, so exceptions from ComputeCardWidth
        /// are not returned to any caller.
        /// </summary>
        private async void WindowResized(object _, BrowserWindowSize window)
        {
            await ComputeCardWidth();
        }

    }
}
