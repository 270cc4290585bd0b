/*
 * Builds a Blazor page, routed by opera id, for managing three linked lists of one opera: user
 * groups, users and teams. Each list has its own tab with one master card and one or two detail
 * cards. OnInitializedAsync loads the opera, then its groups, users and teams from the API in that
 * order, and maps the DTOs to models held in ObservableCollection fields that the cards bind to.
 * Picking an item in a master card fetches the ids of its related items and filters the already
 * loaded master lists to fill the detail cards. Add buttons open shared search or name dialogs
 * whose OK handlers read the active tab to decide which API call to make, and delete handlers
 * confirm, call the API once per id and prune the local lists. Card widths are computed from the
 * active tab's measured size after loading and again on each window resize.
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
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Popups;
using System.Collections.ObjectModel;

namespace JoinWebUI.Pages
{
    /// <summary>
    /// Only users in the UtenteRegistrato role reach this page, and the guid constraint means a
    /// path whose segment is not a guid does not match this route.
    /// </summary>
    [Authorize(Roles = "UtenteRegistrato")]
    [Route("/opere/{OperaId:guid}/gruppi")]
    public class OperaGruppiUtenti : ComponentBase, IDisposable
    {
        /// <summary>
        /// Bound from the route segment, and every API call on the page is scoped by this id.
        /// </summary>
        [Parameter]
        public Guid OperaId { get; set; }
        /// <summary>
        /// Client that owns the opera, copied from the opera DTO during initialization and passed
        /// to the team search dialog to scope its search.
        /// </summary>
        private Guid ClienteId { get; set; }

        private string _operaNome = "";
        /// <summary>
        /// Label and link pairs for the page header, which stay empty if loading the opera fails.
        /// </summary>
        private IEnumerable<(string, string)> _breadcrumbs = new List<(string, string)>();
        /// <summary>
        /// Every failed API call sets this to true, and nothing in this class sets it back to
        /// false, so the header message stays for the life of the component.
        /// </summary>
        private bool _requestError = false;
        private string _requestErrorMessage = "";
        /// <summary>
        /// Master list of the groups tab, rebuilt from API data in OnInitializedAsync and edited in
        /// place afterwards; the users and teams tabs filter their group detail lists from it.
        /// </summary>
        private ObservableCollection<IListBoxCardBaseModel> _gruppi = new ObservableCollection<IListBoxCardBaseModel>();
        private ObservableCollection<IListBoxCardBaseModel> _utenti = new ObservableCollection<IListBoxCardBaseModel>();
        private ObservableCollection<IListBoxCardBaseModel> _teams = new ObservableCollection<IListBoxCardBaseModel>();
        /// <summary>
        /// Selection of the groups master card, passed back to the card as SelectedValues; the
        /// handlers act on it only when it holds exactly one group.
        /// </summary>
        private List<IListBoxCardBaseModel> _selectedGruppiGruppi = new List<IListBoxCardBaseModel>();
        /// <summary>
        /// Users of the selected group, taken from _utenti by keeping those whose ids the API
        /// returned for that group.
        /// </summary>
        private ObservableCollection<IListBoxCardBaseModel> _utentiGruppo = new ObservableCollection<IListBoxCardBaseModel>();
        private List<IListBoxCardBaseModel> _selectedGruppiUtenti = new List<IListBoxCardBaseModel>();
        /// <summary>
        /// Teams of the selected group, filtered from _teams in the same way as _utentiGruppo.
        /// </summary>
        private ObservableCollection<IListBoxCardBaseModel> _teamsGruppo = new ObservableCollection<IListBoxCardBaseModel>();
        private List<IListBoxCardBaseModel> _selectedGruppiTeams = new List<IListBoxCardBaseModel>();
        /// <summary>
        /// Selection of the users master card; the user to group handlers read its first element as
        /// the user to assign or remove.
        /// </summary>
        private List<IListBoxCardBaseModel> _selectedUtentiUtenti = new List<IListBoxCardBaseModel>();
        /// <summary>
        /// Groups of the selected user, filtered from _gruppi by the ids the API returned.
        /// </summary>
        private ObservableCollection<IListBoxCardBaseModel> _gruppiUtente = new ObservableCollection<IListBoxCardBaseModel>();
        /// <summary>
        /// Selection of the teams master card; the team to group handlers act on its first element.
        /// </summary>
        private List<IListBoxCardBaseModel> _selectedTeamsTeams = new List<IListBoxCardBaseModel>();
        /// <summary>
        /// Groups of the selected team, filtered from _gruppi by the ids the API returned.
        /// </summary>
        private ObservableCollection<IListBoxCardBaseModel> _gruppiTeam = new ObservableCollection<IListBoxCardBaseModel>();


        // Disable new gruppo utenti/teams if no gruppo is selected
        private bool DisableNewGruppiUtenti => (_selectedGruppiGruppi?.Count() ?? 0) == 0;
        /// <summary>
        /// Same test as DisableNewGruppiUtenti. OnTeamDialogOk reads _selectedGruppiGruppi[0] on
        /// tab 0, so it relies on this button staying disabled while no group is selected.
        /// </summary>
        private bool DisableNewGruppiTeams => (_selectedGruppiGruppi?.Count() ?? 0) == 0;
        // Disable new utente/gruppi if no utente is selected
        private bool DisableNewUtentiGruppi => (_selectedUtentiUtenti?.Count() ?? 0) == 0;
        /// <summary>
        /// OnGroupDialogOk reads _selectedTeamsTeams[0] on tab 2, so adding groups to a team stays
        /// disabled until a team is selected.
        /// </summary>
        private bool DisableNewTeamsGruppi => (_selectedTeamsTeams?.Count() ?? 0) == 0;

        /// <summary>
        /// Visibility flags for the three search dialogs; an add handler sets each one and the
        /// dialog's OK or cancel handler clears it.
        /// </summary>
        private bool _showUserSearch = false;
        private bool _showGroupSearch = false;
        private bool _showTeamSearch = false;
        /// <summary>
        /// The create and rename popup is bound to this flag and this title.
        /// </summary>
        private bool _createEditGruppoDialogOpen = false;
        private string _createEditGruppoTitle = string.Empty;
        /// <summary>
        /// Null puts the popup in create mode, and any other value is the group being renamed;
        /// OnAddGruppiGruppi resets it and OnEditGruppo sets it.
        /// </summary>
        private IListBoxCardBaseModel? EditingGruppo { get; set; } = null;
        // Card width
        private string LargeCardWidth => $"{_largeCardWidth}px";
        /// <summary>
        /// Width of the two detail cards on the groups tab.
        /// </summary>
        private string NarrowCardWidth => $"{_narrowCardWidth}px";
        /// <summary>
        /// Width of every card on the users and teams tabs.
        /// </summary>
        private string StandardCardWidth => $"{_standardCardWidth}px";

        /// <summary>
        /// Set by the component reference capture in BuildRenderTree; its SelectedItem index tells
        /// ComputeCardWidth and the dialog OK handlers which tab is active.
        /// </summary>
        private SfTab _tabs;

        /// <summary>
        /// Pixel bounds for a card: one more card fits in a row for each further 350 px, and the
        /// narrow width is capped at 1600 px.
        /// </summary>
        private const int CARDMINWIDTH = 350;
        private const int CARDMAXWIDTH = 1600;

        /// <summary>
        /// All widths start at the minimum until ComputeCardWidth first measures the page.
        /// </summary>
        private int _largeCardWidth = CARDMINWIDTH;
        private int _narrowCardWidth = CARDMINWIDTH;
        private int _standardCardWidth = CARDMINWIDTH;

        /// <summary>
        /// Measures the content of the active tab, works out how many cards fit in a row (1 to 3),
        /// then sets the narrow, large and standard widths that the cards receive through
        /// AddCardSize.
        /// </summary>
        async Task ComputeCardWidth()
        {
            // The tab index maps to the div id that AddTabItem gave that tab's content, and any
            // unknown index falls back to the groups tab.
            var tabIndex = _tabs.SelectedItem;
            var tab = tabIndex switch
            {
                0 => "gruppi",
                1 => "utenti",
                2 => "teams",
                _ => "gruppi",
            };
            // Calls a JavaScript function by name, so it has to be defined in the host page; the
            // result is read as a BrowserWindowSize that describes the tab element, not the
            // window.
            var size = await _jsRuntime.InvokeAsync<BrowserWindowSize>("window.getElementDimensions", tab);
            var cardsPerRow = 0;
            int maxCardsPerRow = 3;
            int pixel = CARDMINWIDTH;

            // A do-while always runs once, so cardsPerRow is at least 1 and the division below
            // never divides by zero. Example with width 1000: pass 1 gives 1 card and pixel 700,
            // and since 700 < 1000 the loop goes on; pass 2 gives 2 cards and pixel 1050, and the
            // loop stops.
            do
            {
                cardsPerRow++;
                pixel += CARDMINWIDTH;
            }
            while (pixel < size.Width && cardsPerRow < maxCardsPerRow);

            // Integer division, so width 1000 with 2 cards gives 500. The 1600 cap applies only to
            // this narrow width.
            _narrowCardWidth = size.Width / cardsPerRow;
            _narrowCardWidth = Math.Min(_narrowCardWidth, CARDMAXWIDTH);

            // Worked results. Width 600 gives 1 card per row and all three widths 600. Width 1000
            // gives 2 cards, with large 1000, standard 500 and narrow 500. Width 1500 gives 3
            // cards, with narrow 500, large 500 and standard 750.
            switch (cardsPerRow)
            {
                case 1:
                    // With one card per row, every card takes the measured width, capped at 1600.
                    _standardCardWidth = _largeCardWidth = _narrowCardWidth;
                    break;
                case 2:
                    // With two cards per row, the groups master card takes a whole row, and its
                    // two narrow detail cards sit side by side below it.
                    _largeCardWidth = size.Width;
                    _standardCardWidth = size.Width / 2;
                    break;
                default:
                    // With three cards per row, the groups tab fits all three cards in one row,
                    // while the two-card tabs split the width in half.
                    _largeCardWidth = _narrowCardWidth;
                    _standardCardWidth = size.Width / 2;
                    break;
            }

            // InvokeAsync runs the re-render on the renderer's context, which matters because this
            // method is also called from the resize event.
            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// Loads the data in dependency order: the opera first, for its name, client and
        /// breadcrumbs, then groups, users and teams. Any failure records a message and returns,
        /// which leaves the later lists empty and skips the width computation.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var operaResult = await _apiClient.JsonGetAsync<OperaDto>("opere", OperaId.ToString());
            if (!operaResult.Success)
            {
                _requestError = true;
                _requestErrorMessage = "Errore download opera";
                return;
            }
            // The null-forgiving operator assumes that a successful response always carries
            // content.
            _operaNome = operaResult.ResponseContentData!.Nome;
            ClienteId = operaResult.ResponseContentData!.ClienteId;
            // The middle crumb shows a placeholder when the opera name is blank or whitespace.
            _breadcrumbs = new List<(string, string)>() {
                ("Opere", "/opere"),
                ((string.IsNullOrWhiteSpace(_operaNome) ? "[nome sconosciuto]" : _operaNome), $"/opere/{OperaId.ToString()}"),
                ("Utenti e gruppi", $"/opere/{OperaId.ToString()}/gruppi")
            };

            // Groups, users and teams are each fetched with the same operaId query parameter.
            var gruppiResult = await _apiClient.JsonGetAsync<IEnumerable<GruppoUtentiDto>>("gruppiutenti/get-by-opera", query: new Dictionary<string, string>() { { "operaId", OperaId.ToString() } });
            if (!gruppiResult.Success)
            {
                _requestError = true;
                _requestErrorMessage = "Errore download gruppi utenti";
                return;
            }
            // AutoMapper turns the DTOs into models that implement IListBoxCardBaseModel, which is
            // the type the cards bind to.
            var gruppiConverted = _mapper.Map<List<GruppoUtentiModel>>(gruppiResult.ResponseContentData!);
            _gruppi = new ObservableCollection<IListBoxCardBaseModel>(gruppiConverted);
            // The detail lists start empty because nothing is selected yet.
            _gruppiUtente = new ObservableCollection<IListBoxCardBaseModel>();
            _gruppiTeam = new ObservableCollection<IListBoxCardBaseModel>();

            var utentiResult = await _apiClient.JsonGetAsync<IEnumerable<UtenteDto>>("utenti/get-by-opera", query: new Dictionary<string, string>() { { "operaId", OperaId.ToString() } });
            if (!utentiResult.Success)
            {
                _requestError = true;
                _requestErrorMessage = "Errore download utenti";
                return;
            }
            var utentiConverted = _mapper.Map<List<UtenteModel>>(utentiResult.ResponseContentData!);
            _utenti = new ObservableCollection<IListBoxCardBaseModel>(utentiConverted);
            _utentiGruppo = new ObservableCollection<IListBoxCardBaseModel>();

            var teamsResult = await _apiClient.JsonGetAsync<IEnumerable<TeamDto>>("teams/get-by-opera", query: new Dictionary<string, string>() { { "operaId", OperaId.ToString() } });
            if (!teamsResult.Success)
            {
                _requestError = true;
                _requestErrorMessage = "Errore download teams";
                return;
            }
            var teamsConverted = _mapper.Map<List<TeamModel>>(teamsResult.ResponseContentData!);
            _teams = new ObservableCollection<IListBoxCardBaseModel>(teamsConverted);
            _teamsGruppo = new ObservableCollection<IListBoxCardBaseModel>();

            // Reached only when all four loads succeeded.
            await ComputeCardWidth();
        }

        /// <summary>
        /// Handles a selection change in the groups master card. Only selectedValues[0] is used,
        /// which matches the card's single-select mode. The users and teams of that group are then
        /// fetched as ids and matched against the loaded lists.
        /// </summary>
        private async Task OnSelectedGruppiGruppiChanged(string[] selectedValues)
        {
            if (selectedValues?.Count() > 0)
            {
                // An id that is not in _gruppi gives an empty selection, and the check further
                // down then empties the detail lists.
                _selectedGruppiGruppi = _gruppi.Where(g => selectedValues[0] == g.IdString).ToList();
                if (_selectedGruppiGruppi.Count() == 1)
                {
                    // The same query dictionary serves both member lookups that follow.
                    var query = new Dictionary<string, string>() { { "gruppoId", selectedValues[0] }, { "operaId", OperaId.ToString() } };
                    var resultUtenti = await _apiClient.JsonGetAsync<IEnumerable<Guid>>("utenti/get-gruppo-opera-utenti-ids", query: query);
                    // On failure both detail lists are emptied and the method returns without
                    // calling StateHasChanged.
                    if (!resultUtenti.Success)
                    {
                        _requestError = true;
                        _requestErrorMessage = "Errore download utenti del gruppo";
                        _utentiGruppo.Clear();
                        _teamsGruppo.Clear();
                        return;
                    }
                    // Only users already in _utenti whose ids the API returned are kept, so a
                    // group member missing from the loaded list does not appear. A new collection
                    // instance is assigned instead of filling the old one.
                    _utentiGruppo = new ObservableCollection<IListBoxCardBaseModel>(_utenti.Where(u => resultUtenti.ResponseContentData!.Contains(u.Id)).ToList());

                    var resultTeams = await _apiClient.JsonGetAsync<IEnumerable<Guid>>("teams/get-gruppo-opera-teams-ids", query: query);
                    // If only this call fails, the users list filled just above is kept and the
                    // teams list is emptied.
                    if (!resultTeams.Success)
                    {
                        _requestError = true;
                        _requestErrorMessage = "Errore download teams del gruppo";
                        _teamsGruppo.Clear();
                        return;
                    }
                    _teamsGruppo = new ObservableCollection<IListBoxCardBaseModel>(_teams.Where(t => resultTeams.ResponseContentData!.Contains(t.Id)).ToList());
                }
            }
            else
            {
                // An empty selection from the card also clears the stored selection.
                _selectedGruppiGruppi.Clear();
            }
            // Anything other than exactly one resolved group empties both detail cards. This
            // covers an empty selection and an id that was not found.
            if (_selectedGruppiGruppi?.Count() != 1)
            {
                _utentiGruppo.Clear();
                _teamsGruppo.Clear();
            }

            StateHasChanged();
        }
        /// <summary>
        /// Selections in the detail cards are not stored anywhere; this handler and the similar
        /// ones below only trigger a re-render.
        /// </summary>
        private void OnSelectedGruppiUtentiChanged(string[]? selectedValues)
        {
            StateHasChanged();
        }
        private void OnSelectedGruppiTeamsChanged(string[]? selectedValues)
        {
            StateHasChanged();
        }

        /// <summary>
        /// Users tab version of the groups handler. It resolves the single selected user and fills
        /// _gruppiUtente with the loaded groups whose ids the API returns for that user in this
        /// opera.
        /// </summary>
        private async Task OnSelectedUtentiUtentiChanged(string[] selectedValues)
        {
            if (selectedValues?.Count() > 0)
            {
                _selectedUtentiUtenti = _utenti.Where(u => selectedValues[0] == u.IdString).ToList();
                if (_selectedUtentiUtenti.Count() == 1)
                {
                    var query = new Dictionary<string, string>() { { "utenteId", selectedValues[0] }, { "operaId", OperaId.ToString() } };
                    var result = await _apiClient.JsonGetAsync<IEnumerable<Guid>>("gruppiutenti/get-utente-opera-gruppi-ids", query: query);
                    // On failure the user's group list is emptied and the method returns without
                    // re-rendering.
                    if (!result.Success)
                    {
                        _requestError = true;
                        _requestErrorMessage = "Errore download gruppi dell'utente";
                        _gruppiUtente.Clear();
                        return;
                    }
                    _gruppiUtente = new ObservableCollection<IListBoxCardBaseModel>(_gruppi.Where(g => result.ResponseContentData!.Contains(g.Id)).ToList());
                }
            }
            else
            {
                _selectedUtentiUtenti.Clear();
            }
            // Empties the detail card whenever no single user is selected, including when the id
            // is not in _utenti.
            if (_selectedUtentiUtenti?.Count() != 1)
            {
                _gruppiUtente.Clear();
            }

            StateHasChanged();
        }

        private void OnSelectedUtentiGruppiChanged(string[]? selectedValues)
        {
            StateHasChanged();
        }

        /// <summary>
        /// Teams tab version: it resolves the selected team and lists its groups in this opera from
        /// the ids the API returns.
        /// </summary>
        private async Task OnSelectedTeamsTeamsChanged(string[] selectedValues)
        {
            if (selectedValues?.Count() > 0)
            {
                _selectedTeamsTeams = _teams.Where(t => selectedValues[0] == t.IdString).ToList();
                if (_selectedTeamsTeams.Count() == 1)
                {
                    var query = new Dictionary<string, string>() { { "teamId", selectedValues[0] }, { "operaId", OperaId.ToString() } };
                    var result = await _apiClient.JsonGetAsync<IEnumerable<Guid>>("gruppiutenti/get-team-opera-gruppi-ids", query: query);
                    if (!result.Success)
                    {
                        _requestError = true;
                        _requestErrorMessage = "Errore download gruppi del team";
                        _gruppiTeam.Clear();
                        return;
                    }
                    _gruppiTeam = new ObservableCollection<IListBoxCardBaseModel>(_gruppi.Where(g => result.ResponseContentData!.Contains(g.Id)).ToList());
                }
            }
            else
            {
                _selectedTeamsTeams.Clear();
            }
            // Empties the team's group list unless exactly one team is selected.
            if (_selectedTeamsTeams?.Count() != 1)
            {
                _gruppiTeam.Clear();
            }

            StateHasChanged();
        }

        private void OnSelectedTeamsGruppiChanged(string[]? selectedValues)
        {
            StateHasChanged();
        }


        /// <summary>
        /// Opens the shared popup in create mode. Setting EditingGruppo to null first is what makes
        /// OnCreateEditGruppoSubmit create a group instead of renaming one.
        /// </summary>
        private async Task OnAddGruppiGruppi()
        {
            EditingGruppo = null;
            _createEditGruppoTitle = "Crea nuovo gruppo di utenti";
            _createEditGruppoDialogOpen = true;
        }

        /// <summary>
        /// Deletes the chosen groups after confirmation, and an empty array returns before any
        /// dialog or render. Deletions run one at a time. If one fails the loop stops, so groups
        /// already deleted stay out of the lists and the remaining ones stay in.
        /// </summary>
        private async Task OnDelGruppiGruppi(string[] ids)
        {
            var msg = string.Empty;
            switch (ids.Count())
            {
                case 0:
                    return;
                case 1:
                    msg = "Cancellare il gruppo selezionato?";
                    break;
                default:
                    msg = "Cancellare i gruppi selezionati?";
                    break;
            }
            // Waits until the user answers the confirmation dialog, and a refusal skips straight
            // to the re-render.
            var confirm = await DialogService.ConfirmAsync(msg, "Conferma cancellazione");
            if (confirm)
            {

                foreach (var id in ids)
                {
                    var result = await _apiClient.JsonDeleteAsync("gruppiutenti", id);
                    if (!result.Success)
                    {
                        _requestError = true;
                        _requestErrorMessage = "Errore eliminazione gruppo";
                        return;
                    }
                    // Single throws unless exactly one group in _gruppi has this id.
                    _gruppi.Remove(_gruppi.Where(g => g.IdString == id).Single());
                    // The deleted group is also removed from the detail lists of the users and
                    // teams tabs when it appears there.
                    if (_gruppiUtente.FirstOrDefault(g => g.IdString == id) is { } gruppoU) _gruppiUtente.Remove(gruppoU);
                    if (_gruppiTeam.FirstOrDefault(g => g.IdString == id) is { } gruppoT) _gruppiTeam.Remove(gruppoT);
                }
                _selectedGruppiGruppi.Clear();
                // Not awaited. With an empty array the handler never reaches an await, so it
                // finishes synchronously and empties the detail lists of the groups tab.
                OnSelectedGruppiGruppiChanged([]);
            }

            StateHasChanged();
        }

        /// <summary>
        /// Opens the user search dialog, and OnUserDialogOk sees tab 0 and assigns the chosen user
        /// to the selected group.
        /// </summary>
        private async Task OnAddGruppiUtenti()
        {
            _showUserSearch = true;
        }

        /// <summary>
        /// Removes users from the selected group only, so they stay in the opera's user list.
        /// </summary>
        private async Task OnDelGruppiUtenti(string[] ids)
        {
            var msg = string.Empty;
            switch (ids.Count())
            {
                case 0:
                    return;
                case 1:
                    msg = "Rimuovere l'utente selezionato dal gruppo?";
                    break;
                default:
                    msg = "Rimuovere gli utenti selezionati dal gruppo?";
                    break;
            }

            var confirm = await DialogService.ConfirmAsync(msg, "Conferma cancellazione");
            // The non-short-circuit & evaluates both operands, and removal happens only when
            // exactly one group is selected and the user confirmed. A null selection compares as
            // false.
            if (_selectedGruppiGruppi?.Count() == 1 & confirm)
            {
                foreach (var id in ids)
                {
                    var dto = new AssignUtenteGruppoDto();
                    // Card values are id strings, and new Guid(string) throws on a string that is
                    // not a valid guid.
                    dto.UtenteId = new Guid(id);
                    dto.GruppoId = _selectedGruppiGruppi[0].Id;
                    var result = await _apiClient.JsonPostAsync("utenti/remove-utente-gruppo", dto);
                    if (!result.Success)
                    {
                        _requestError = true;
                        _requestErrorMessage = "Errore rimozione";
                        return;
                    }
                    // The local list changes only after the API confirms each removal.
                    _utentiGruppo.Remove(_utentiGruppo.Where(u => u.IdString == id).Single());
                }
            }

            StateHasChanged();
        }

        /// <summary>
        /// Opens the team search dialog, and on tab 0 OnTeamDialogOk assigns the chosen team to the
        /// selected group.
        /// </summary>
        private async Task OnAddGruppiTeams()
        {
            _showTeamSearch = true;

        }

        /// <summary>
        /// Team version of OnDelGruppiUtenti: after confirmation it removes each chosen team from
        /// the selected group and stops at the first failed call.
        /// </summary>
        private async Task OnDelGruppiTeams(string[] ids)
        {
            var msg = string.Empty;
            switch (ids.Count())
            {
                case 0:
                    return;
                case 1:
                    msg = "Rimuovere il team selezionato dal gruppo?";
                    break;
                default:
                    msg = "Rimuovere i teams selezionati dal gruppo?";
                    break;
            }
            var confirm = await DialogService.ConfirmAsync(msg, "Conferma cancellazione");
            if (_selectedGruppiGruppi?.Count() == 1 & confirm)
            {
                foreach (var id in ids)
                {
                    var dto = new AssignTeamGruppoDto();
                    dto.TeamId = new Guid(id);
                    dto.GruppoId = _selectedGruppiGruppi[0].Id;
                    var result = await _apiClient.JsonPostAsync("teams/remove-team-gruppo", dto);
                    if (!result.Success)
                    {
                        _requestError = true;
                        _requestErrorMessage = "Errore rimozione";
                        return;
                    }
                    _teamsGruppo.Remove(_teamsGruppo.Where(t => t.IdString == id).Single());
                }
            }

            StateHasChanged();
        }

        /// <summary>
        /// Shares the user dialog with the groups tab. On tab 1 the chosen user is only added to
        /// the local list, with no API call.
        /// </summary>
        private async Task OnAddUtentiUtenti()
        {
            _showUserSearch = true;
        }

        /// <summary>
        /// Removes each chosen user from the opera through utenti/remove-utente-opera, drops it
        /// from _utenti, and then clears the user selection.
        /// </summary>
        private async Task OnDelUtentiUtenti(string[] ids)
        {
            var msg = string.Empty;
            switch (ids.Count())
            {
                case 0:
                    return;
                case 1:
                    msg = "Rimuovere l'utente selezionato da tutti i gruppi dell'opera?";
                    break;
                default:
                    msg = "Rimuovere gli utenti  selezionati da tutti i gruppi dell'opera?";
                    break;
            }

            var confirm = await DialogService.ConfirmAsync(msg, "Conferma cancellazione");
            if (confirm)
            {
                foreach (var id in ids)
                {
                    var dto = new RemoveUtenteOperaDto();
                    dto.UtenteId = new Guid(id);
                    dto.OperaId = OperaId;
                    var result = await _apiClient.JsonPostAsync("utenti/remove-utente-opera", dto);
                    if (!result.Success)
                    {
                        _requestError = true;
                        _requestErrorMessage = "Errore rimozione utente";
                        return;
                    }
                    // Only _utenti changes here; the groups tab's list of users of the selected
                    // group is not touched.
                    _utenti.Remove(_utenti.Where(u => u.IdString == id).Single());
                }
                _selectedUtentiUtenti.Clear();
                // With the empty array this runs synchronously and empties the card of the user's
                // groups.
                OnSelectedUtentiUtentiChanged([]);
            }

            StateHasChanged();
        }

        /// <summary>
        /// Opens the group search dialog, and on tab 1 OnGroupDialogOk assigns the chosen group to
        /// the selected user.
        /// </summary>
        private async Task OnAddUtentiGruppi()
        {
            _showGroupSearch = true;
        }

        /// <summary>
        /// Here the ids are group ids and the user comes from the selection, the reverse of
        /// OnDelGruppiUtenti, although both use the same endpoint and DTO.
        /// </summary>
        private async Task OnDelUtentiGruppi(string[] ids)
        {
            var msg = string.Empty;
            switch (ids.Count())
            {
                case 0:
                    return;
                case 1:
                    msg = "Rimuovere l'utente dal gruppo selezionato?";
                    break;
                default:
                    msg = "Rimuovere l'utente dai gruppi selezionati?";
                    break;
            }
            var confirm = await DialogService.ConfirmAsync(msg, "Conferma cancellazione");
            // Needs exactly one selected user as well as a confirmation.
            if (_selectedUtentiUtenti?.Count() == 1 & confirm)
            {
                foreach (var id in ids)
                {
                    var dto = new AssignUtenteGruppoDto();
                    dto.UtenteId = _selectedUtentiUtenti[0].Id;
                    dto.GruppoId = new Guid(id);
                    var result = await _apiClient.JsonPostAsync("utenti/remove-utente-gruppo", dto);
                    if (!result.Success)
                    {
                        _requestError = true;
                        _requestErrorMessage = "Errore rimozione";
                        return;
                    }
                    _gruppiUtente.Remove(_gruppiUtente.Where(g => g.IdString == id).Single());
                }
            }

            StateHasChanged();
        }

        /// <summary>
        /// On tab 2 OnTeamDialogOk only adds the chosen team to the local list.
        /// </summary>
        private async Task OnAddTeamsTeams()
        {
            _showTeamSearch = true;

        }
        /// <summary>
        /// Removes each chosen team from the opera through teams/remove-team-opera, drops it from
        /// _teams, and stops at the first failure.
        /// </summary>
        private async Task OnDelTeamsTeams(string[] ids)
        {
            var msg = string.Empty;
            switch (ids.Count())
            {
                case 0:
                    return;
                case 1:
                    msg = "Rimuovere il team selezionato da tutti i gruppi dell'opera?";
                    break;
                default:
                    msg = "Rimuovere i teams selezionati da tutti i gruppi dell'opera?";
                    break;
            }

            var confirm = await DialogService.ConfirmAsync(msg, "Conferma cancellazione");
            if (confirm)
            {
                foreach (var id in ids)
                {
                    var dto = new RemoveTeamOperaDto();
                    dto.TeamId = new Guid(id);
                    dto.OperaId = OperaId;
                    var result = await _apiClient.JsonPostAsync("teams/remove-team-opera", dto);
                    if (!result.Success)
                    {
                        _requestError = true;
                        _requestErrorMessage = "Errore rimozione team";
                        return;
                    }
                    _teams.Remove(_teams.Where(t => t.IdString == id).Single());
                }
                _selectedTeamsTeams.Clear();
                // With the empty array this runs synchronously and empties the card of the team's
                // groups.
                OnSelectedTeamsTeamsChanged([]);
            }

            StateHasChanged();
        }

        /// <summary>
        /// On tab 2 the group dialog result assigns the chosen group to the selected team.
        /// </summary>
        private async Task OnAddTeamsGruppi()
        {
            _showGroupSearch = true;
        }

        /// <summary>
        /// The ids are group ids and the team is the single selected one. Each removal is posted
        /// first and then applied to the local list.
        /// </summary>
        private async Task OnDelTeamsGruppi(string[] ids)
        {
            var msg = string.Empty;
            switch (ids.Count())
            {
                case 0:
                    return;
                case 1:
                    msg = "Rimuovere il team dal gruppo selezionato?";
                    break;
                default:
                    msg = "Rimuovere il team dai gruppi selezionati?";
                    break;
            }
            var confirm = await DialogService.ConfirmAsync(msg, "Conferma cancellazione");
            if (_selectedTeamsTeams?.Count() == 1 & confirm)
            {
                foreach (var id in ids)
                {
                    var dto = new AssignTeamGruppoDto();
                    dto.TeamId = _selectedTeamsTeams[0].Id;
                    dto.GruppoId = new Guid(id);
                    var result = await _apiClient.JsonPostAsync("teams/remove-team-gruppo", dto);
                    if (!result.Success)
                    {
                        _requestError = true;
                        _requestErrorMessage = "Errore rimozione";
                        return;
                    }
                    _gruppiTeam.Remove(_gruppiTeam.Where(g => g.IdString == id).Single());
                }
            }

            StateHasChanged();
        }

        /// <summary>
        /// Called from the groups master card and from both group detail cards. The id is always
        /// looked up in _gruppi, so an id missing there opens nothing.
        /// </summary>
        private void OnEditGruppo(string id)
        {
            EditingGruppo = _gruppi.Where(g => g.IdString == id).FirstOrDefault();
            if (EditingGruppo is not null)
            {
                _createEditGruppoTitle = "Rinomina gruppo di utenti";
                _createEditGruppoDialogOpen = true;
            }
        }

        /// <summary>
        /// The user search dialog is shared by two tabs, and the active tab decides what the choice
        /// means. On the groups tab the user is assigned to the selected group, which
        /// DisableNewGruppiUtenti guarantees exists, and joins the work's users if new to them. On the users tab the user is only added to the
        /// local list, skipping duplicates by id.
        /// </summary>
        private async Task OnUserDialogOk(UtenteModel utente)
        {
            _showUserSearch = false;
            switch (_tabs.SelectedItem)
            {
                case 0: // Tab gruppi
                    var dto = new AssignUtenteGruppoDto();
                    dto.UtenteId = utente.Id;
                    dto.GruppoId = _selectedGruppiGruppi![0].Id;
                    // The generic argument only types the response. Only Success is read, and when
                    // it is false the dialog just closes with no error flagged.
                    var result = await _apiClient.JsonPostAsync<GruppoUtentiUpdateDto>("utenti/assign-utente-gruppo", dto);
                    if (result.Success)
                    {
                        // The id checks keep repeated assignments from adding the same card twice.
                        if (!_utentiGruppo.Select(u => u.Id).Contains(utente.Id)) _utentiGruppo.Add(utente);
                        if (!_utenti.Select(u => u.Id).Contains(utente.Id)) _utenti.Add(utente);
                    }
                    break;
                case 1: // Tab utenti
                    if (!_utenti.Select(u => u.Id).Contains(utente.Id))
                    {
                        _utenti.Add(utente);
                    }
                    break;
            }

            StateHasChanged();
        }
        private async Task OnUserDialogCancel()
        {
            _showUserSearch = false;
        }
        /// <summary>
        /// Handles a group picked in the search dialog. On tab 1 it assigns the selected user to
        /// the group, on tab 2 the selected team, and on any other tab it only closes the dialog
        /// and re-renders. The [0] reads rely on DisableNewUtentiGruppi and DisableNewTeamsGruppi
        /// keeping the add buttons disabled until a user or team is selected.
        /// </summary>
        private async Task OnGroupDialogOk(GruppoUtentiModel gruppo)
        {
            _showGroupSearch = false;
            switch (_tabs.SelectedItem)
            {
                case 1: // Dettaglio utente
                    var dto = new AssignUtenteGruppoDto();
                    dto.UtenteId = _selectedUtentiUtenti![0].Id;
                    dto.GruppoId = gruppo!.Id;
                    var result = await _apiClient.JsonPostAsync<GruppoUtentiUpdateDto>("utenti/assign-utente-gruppo", dto);
                    if (result.Success)
                    {
                        // The group is added only after a successful call, and only if its id is
                        // not already listed.
                        if (!_gruppiUtente.Select(g => g.Id).Contains(gruppo.Id)) _gruppiUtente.Add(gruppo);
                    }
                    break;
                case 2: // Dettaglio team
                    var dtoT = new AssignTeamGruppoDto();
                    dtoT.TeamId = _selectedTeamsTeams![0].Id;
                    dtoT.GruppoId = gruppo!.Id;
                    // A failure leaves the list unchanged and sets no error flag.
                    var resultT = await _apiClient.JsonPostAsync<GruppoUtentiUpdateDto>("teams/assign-team-gruppo", dtoT);
                    if (resultT.Success)
                    {
                        if (!_gruppiTeam.Select(g => g.Id).Contains(gruppo.Id)) _gruppiTeam.Add(gruppo);
                    }
                    break;
            }

            StateHasChanged();
        }
        private async Task OnGroupDialogCancel()
        {
            _showGroupSearch = false;
        }

        /// <summary>
        /// Tab 0 assigns the team to the selected group, and to the work's teams if new to them. Tab 2 only adds it to the local team list,
        /// skipping duplicates by id.
        /// </summary>
        private async Task OnTeamDialogOk(TeamModel team)
        {
            _showTeamSearch = false;
            switch (_tabs.SelectedItem)
            {
                case 0:
                    var dto = new AssignTeamGruppoDto();
                    dto.TeamId = team.Id;
                    // Relies on DisableNewGruppiTeams, so a group is selected whenever the dialog
                    // was opened from tab 0.
                    dto.GruppoId = _selectedGruppiGruppi![0].Id;
                    var result = await _apiClient.JsonPostAsync<GruppoUtentiUpdateDto>("teams/assign-team-gruppo", dto);
                    if (result.Success)
                    {
                        if (!_teamsGruppo.Select(t => t.Id).Contains(team.Id)) _teamsGruppo.Add(team);
                        if (!_teams.Select(t => t.Id).Contains(team.Id)) _teams.Add(team);
                    }
                    break;
                case 2:
                    if (!_teams.Select(t => t.Id).Contains(team.Id))
                    {
                        _teams.Add(team);
                    }
                    break;
            }

            StateHasChanged();
        }
        private async Task OnTeamDialogCancel()
        {
            _showTeamSearch = false;
        }
            
        /// <summary>
        /// Handles the popup's submit. A blank or whitespace value makes no request and only closes
        /// the popup. With EditingGruppo null it creates a group, maps the returned DTO and appends
        /// it; otherwise it renames the group through a PUT.
        /// </summary>
        private async Task OnCreateEditGruppoSubmit(string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                if (EditingGruppo == null)
                {
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        var dto = new GruppoUtentiCreateDto();
                        dto.OperaId = OperaId;
                        dto.Nome = value;
                        // The new group is built from the API's response, so it carries the id
                        // assigned by the server.
                        var result = await _apiClient.JsonPostAsync<GruppoUtentiDto>("gruppiutenti", dto);
                        if (result.Success)
                        {
                            var gruppo = _mapper.Map<GruppoUtentiModel>(result.ResponseContentData!);
                            _gruppi.Add(gruppo);

                        }
                        else
                        {
                            _requestError = true;
                            _requestErrorMessage = "Errore creazione nuovo gruppo";
                            // A failed create closes the popup here, because returning skips the
                            // close at the end of the method.
                            _createEditGruppoDialogOpen = false;
                            return;
                        }
                    }
                    StateHasChanged();
                }
                else
                {
                    var dto = new GruppoUtentiUpdateDto();
                    dto.Id = EditingGruppo!.Id;
                    dto.Nome = value;
                    var result = await _apiClient.JsonPutAsync<GruppoUtentiUpdateDto>("gruppiutenti", EditingGruppo!.IdString!, dto);
                    if (result.Success)
                    {
                        // The new name is applied locally only when the edited item is a
                        // GruppoUtentiModel.
                        if (EditingGruppo is GruppoUtentiModel casted)
                        {
                            casted.Nome = value;
                            // Entries in the detail lists are matched by id and not by reference,
                            // because groups added through the search dialog can be separate
                            // instances from those in _gruppi.
                            var gruppoU = _gruppiUtente.Where(g => g.IdString == EditingGruppo.IdString).FirstOrDefault();
                            if (gruppoU is GruppoUtentiModel castedU)
                            {
                                castedU.Nome = value;
                            }
                            var gruppoT = _gruppiTeam.Where(g => g.IdString == EditingGruppo.IdString).FirstOrDefault();
                            if (gruppoT is GruppoUtentiModel castedT)
                            {
                                castedT.Nome = value;
                            }
                        }
                    }
                    else
                    {
                        // A failed rename flags the error and still falls through to close the
                        // popup.
                        _requestError = true;
                        _requestErrorMessage = "Errore modifica gruppo";
                    }
                }
                StateHasChanged();
            }
            _createEditGruppoDialogOpen = false;
        }
        private void OnCreateEditGruppoCancel()
        {
            _createEditGruppoDialogOpen = false;
        }

        private void CancelButtonClick()
        {
            // Goes back to the opera's own page.
            _navigation.NavigateTo($"/opere/{OperaId.ToString()}", false, false);
        }

        /// <summary>
        /// Injected services: confirmation dialogs, JavaScript interop for measuring tab content,
        /// window resize events, DTO to model mapping, the backend API client and navigation.
        /// </summary>
        [Inject] SfDialogService? DialogService { get; set; } = null;
        [Inject] IJSRuntime _jsRuntime { get; set; } = null;
        [Inject] IResizeListener _listener { get; set; } = null;
        [Inject] private IMapper _mapper { get; set; } = null;
        [Inject] JoinWebApiClient _apiClient { get; set; } = null!;
        [Inject] NavigationManager _navigation { get; set; } = null!;

        #region Layout

        /// <summary>
        /// Builds the page in code: the title, the header with breadcrumbs and error, the three-tab
        /// SfTab, then the three search dialogs and the create and rename popup. Sequence numbers
        /// restart inside each RenderFragment lambda because each fragment builds its own frames.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, "JoinWeb - Gruppi di utenti per ");
                title.AddContent(3, _operaNome);
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(4, "\r\n\r\n");

            builder.OpenComponent<PageHeader>(5);
            builder.AddComponentParameter(6, "Title", "Utenti e gruppi opera");
            builder.AddComponentParameter(7, "ObjectType", "Opera");
            builder.AddComponentParameter(8, "ObjectName", _operaNome);
            // The header shows _requestError and its message, which is how every failed API call
            // reaches the user.
            builder.AddComponentParameter(9, "Breadcrumbs", _breadcrumbs);
            builder.AddComponentParameter(10, "RequestError", _requestError);
            builder.AddComponentParameter(11, "RequestMessage", _requestErrorMessage);
            builder.CloseComponent();
            builder.AddMarkupContent(12, "\r\n\r\n\r\n");

            builder.OpenComponent<SfTab>(13);
            builder.AddComponentParameter(14, "ID", "tab");
            builder.AddComponentParameter(15, "HeaderPlacement", HeaderPosition.Top);
            builder.AddComponentParameter(16, "CssClass", "e-fill");
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(tab =>
            {
                tab.OpenComponent<TabItems>(18);
                tab.AddAttribute(19, "ChildContent", (RenderFragment)(items =>
                {
                    // Tab gruppi
                    AddTabItem(items, "Gruppi", "gruppi", cards =>
                    {
                        // Groups master card: single select with edit and delete, and its
                        // OnValueChanged fills the two detail cards next to it.
                        cards.OpenComponent<ListBoxCard>(0);
                        cards.AddComponentParameter(1, "ComplexDataSource", _gruppi);
                        cards.AddComponentParameter(2, "SelectedValues", (IEnumerable<IListBoxCardBaseModel>)_selectedGruppiGruppi);
                        cards.AddComponentParameter(3, "OnClickNew", EventCallback.Factory.Create(this, OnAddGruppiGruppi));
                        cards.AddComponentParameter(4, "OnClickEdit", EventCallback.Factory.Create<string>(this, OnEditGruppo));
                        cards.AddComponentParameter(5, "OnClickDelete", EventCallback.Factory.Create<string[]>(this, OnDelGruppiGruppi));
                        cards.AddComponentParameter(6, "MultiSelect", false);
                        cards.AddComponentParameter(7, "OnValueChanged", EventCallback.Factory.Create<string[]>(this, OnSelectedGruppiGruppiChanged));
                        cards.AddComponentParameter(8, "Title", "Gruppi dell'opera");
                        cards.AddComponentParameter(9, "NoRecordsString", "Nessun gruppo trovato");
                        // AddCardSize uses three sequence numbers (10, 11 and 12), which is why
                        // the next frame starts at 13.
                        AddCardSize(cards, 10, LargeCardWidth);
                        cards.CloseComponent();
                        cards.AddMarkupContent(13, "\r\n                    ");

                        cards.OpenComponent<ListBoxCard>(14);
                        cards.AddComponentParameter(15, "ComplexDataSource", _utentiGruppo);
                        // DisableNew lets the add button work only while a group is selected.
                        cards.AddComponentParameter(16, "DisableNew", DisableNewGruppiUtenti);
                        cards.AddComponentParameter(17, "OnClickNew", EventCallback.Factory.Create(this, OnAddGruppiUtenti));
                        cards.AddComponentParameter(18, "OnClickDelete", EventCallback.Factory.Create<string[]>(this, OnDelGruppiUtenti));
                        cards.AddComponentParameter(19, "MultiSelect", true);
                        cards.AddComponentParameter(20, "Title", "Utenti del gruppo selezionato");
                        cards.AddComponentParameter(21, "NoRecordsString", "Nessun utente trovato");
                        // The detail cards of the groups tab use the narrow width, while the
                        // master card uses the large one.
                        AddCardSize(cards, 22, NarrowCardWidth);
                        cards.CloseComponent();
                        cards.AddMarkupContent(25, "\r\n                    ");

                        cards.OpenComponent<ListBoxCard>(26);
                        cards.AddComponentParameter(27, "ComplexDataSource", _teamsGruppo);
                        cards.AddComponentParameter(28, "DisableNew", DisableNewGruppiTeams);
                        cards.AddComponentParameter(29, "OnClickNew", EventCallback.Factory.Create(this, OnAddGruppiTeams));
                        cards.AddComponentParameter(30, "OnClickDelete", EventCallback.Factory.Create<string[]>(this, OnDelGruppiTeams));
                        cards.AddComponentParameter(31, "MultiSelect", true);
                        cards.AddComponentParameter(32, "Title", "Teams del gruppo selezionato");
                        cards.AddComponentParameter(33, "NoRecordsString", "Nessun team trovato");
                        AddCardSize(cards, 34, NarrowCardWidth);
                        cards.CloseComponent();
                    });
                    items.AddMarkupContent(20, "\r\n        ");

                    // Tab utenti
                    AddTabItem(items, "Utenti", "utenti", cards =>
                    {
                        // Users master card, whose selection fills the groups card beside it.
                        cards.OpenComponent<ListBoxCard>(0);
                        cards.AddComponentParameter(1, "ComplexDataSource", _utenti);
                        cards.AddComponentParameter(2, "SelectedValues", (IEnumerable<IListBoxCardBaseModel>)_selectedUtentiUtenti);
                        cards.AddComponentParameter(3, "OnClickNew", EventCallback.Factory.Create(this, OnAddUtentiUtenti));
                        cards.AddComponentParameter(4, "OnClickDelete", EventCallback.Factory.Create<string[]>(this, OnDelUtentiUtenti));
                        cards.AddComponentParameter(5, "MultiSelect", false);
                        cards.AddComponentParameter(6, "OnValueChanged", EventCallback.Factory.Create<string[]>(this, OnSelectedUtentiUtentiChanged));
                        cards.AddComponentParameter(7, "Title", "Utenti dell'opera");
                        cards.AddComponentParameter(8, "NoRecordsString", "Nessun utente trovato");
                        AddCardSize(cards, 9, StandardCardWidth);
                        cards.CloseComponent();
                        cards.AddMarkupContent(12, "\r\n                    ");

                        cards.OpenComponent<ListBoxCard>(13);
                        cards.AddComponentParameter(14, "ComplexDataSource", _gruppiUtente);
                        cards.AddComponentParameter(15, "DisableNew", DisableNewUtentiGruppi);
                        cards.AddComponentParameter(16, "OnClickNew", EventCallback.Factory.Create(this, OnAddUtentiGruppi));
                        // Groups can be renamed from this card as well, because OnEditGruppo
                        // resolves the id against _gruppi.
                        cards.AddComponentParameter(17, "OnClickEdit", EventCallback.Factory.Create<string>(this, OnEditGruppo));
                        cards.AddComponentParameter(18, "OnClickDelete", EventCallback.Factory.Create<string[]>(this, OnDelUtentiGruppi));
                        cards.AddComponentParameter(19, "MultiSelect", true);
                        cards.AddComponentParameter(20, "Title", "Gruppi dell'utente selezionato");
                        cards.AddComponentParameter(21, "NoRecordsString", "Nessun gruppo trovato");
                        AddCardSize(cards, 22, StandardCardWidth);
                        cards.CloseComponent();
                    });
                    items.AddMarkupContent(21, "\r\n        ");

                    // Tab teams
                    AddTabItem(items, "Teams", "teams", cards =>
                    {
                        // Teams master card, with the same pattern as the users tab.
                        cards.OpenComponent<ListBoxCard>(0);
                        cards.AddComponentParameter(1, "ComplexDataSource", _teams);
                        cards.AddComponentParameter(2, "SelectedValues", (IEnumerable<IListBoxCardBaseModel>)_selectedTeamsTeams);
                        cards.AddComponentParameter(3, "OnClickNew", EventCallback.Factory.Create(this, OnAddTeamsTeams));
                        cards.AddComponentParameter(4, "OnClickDelete", EventCallback.Factory.Create<string[]>(this, OnDelTeamsTeams));
                        cards.AddComponentParameter(5, "MultiSelect", false);
                        cards.AddComponentParameter(6, "OnValueChanged", EventCallback.Factory.Create<string[]>(this, OnSelectedTeamsTeamsChanged));
                        cards.AddComponentParameter(7, "Title", "Teams dell'opera");
                        cards.AddComponentParameter(8, "NoRecordsString", "Nessun team trovato");
                        AddCardSize(cards, 9, StandardCardWidth);
                        cards.CloseComponent();
                        cards.AddMarkupContent(12, "\r\n                    ");

                        cards.OpenComponent<ListBoxCard>(13);
                        cards.AddComponentParameter(14, "ComplexDataSource", _gruppiTeam);
                        cards.AddComponentParameter(15, "DisableNew", DisableNewTeamsGruppi);
                        cards.AddComponentParameter(16, "OnClickNew", EventCallback.Factory.Create(this, OnAddTeamsGruppi));
                        cards.AddComponentParameter(17, "OnClickEdit", EventCallback.Factory.Create<string>(this, OnEditGruppo));
                        cards.AddComponentParameter(18, "OnClickDelete", EventCallback.Factory.Create<string[]>(this, OnDelTeamsGruppi));
                        cards.AddComponentParameter(19, "MultiSelect", true);
                        cards.AddComponentParameter(20, "Title", "Gruppi del team selezionato");
                        cards.AddComponentParameter(21, "NoRecordsString", "Nessun gruppo trovato");
                        AddCardSize(cards, 22, StandardCardWidth);
                        cards.CloseComponent();
                    });
                }));
                tab.CloseComponent();
            }));
            // Stores the SfTab instance in _tabs, which ComputeCardWidth and the dialog OK
            // handlers read to find the active tab.
            builder.AddComponentReferenceCapture(22, value => _tabs = (SfTab)value);
            builder.CloseComponent();
            builder.AddMarkupContent(23, "\r\n\r\n");

            // The groups and users tabs share this user dialog, and OnUserDialogOk branches on the
            // active tab.
            builder.OpenComponent<FindUserDialog>(24);
            builder.AddComponentParameter(25, "IsVisible", _showUserSearch);
            builder.AddComponentParameter(26, "OkCallback", EventCallback.Factory.Create<UtenteModel>(this, OnUserDialogOk));
            builder.AddComponentParameter(27, "CancelCallback", EventCallback.Factory.Create(this, OnUserDialogCancel));
            builder.CloseComponent();
            builder.AddMarkupContent(28, "\r\n");

            // The group search is scoped by the opera id.
            builder.OpenComponent<FindGroupDialog>(29);
            builder.AddComponentParameter(30, "OperaId", OperaId);
            builder.AddComponentParameter(31, "IsVisible", _showGroupSearch);
            builder.AddComponentParameter(32, "OkCallback", EventCallback.Factory.Create<GruppoUtentiModel>(this, OnGroupDialogOk));
            builder.AddComponentParameter(33, "CancelCallback", EventCallback.Factory.Create(this, OnGroupDialogCancel));
            builder.CloseComponent();
            builder.AddMarkupContent(34, "\r\n");

            // The team search is scoped by the opera's client, loaded in OnInitializedAsync.
            builder.OpenComponent<FindTeamDialog>(35);
            builder.AddComponentParameter(36, "ClienteId", ClienteId);
            builder.AddComponentParameter(37, "IsVisible", _showTeamSearch);
            builder.AddComponentParameter(38, "OkCallback", EventCallback.Factory.Create<TeamModel>(this, OnTeamDialogOk));
            builder.AddComponentParameter(39, "CancelCallback", EventCallback.Factory.Create(this, OnTeamDialogCancel));
            builder.CloseComponent();
            builder.AddMarkupContent(40, "\r\n\r\n");

            builder.OpenComponent<StringInputPopup>(41);
            builder.AddComponentParameter(42, "IsVisible", _createEditGruppoDialogOpen);
            builder.AddComponentParameter(43, "OnSubmit", EventCallback.Factory.Create<string>(this, OnCreateEditGruppoSubmit));
            builder.AddComponentParameter(44, "OnCancel", EventCallback.Factory.Create(this, OnCreateEditGruppoCancel));
            builder.AddComponentParameter(45, "PopupTitle", _createEditGruppoTitle);
            // Prefills the popup with the current name when renaming, and with empty text when
            // creating.
            builder.AddComponentParameter(46, "Value", (EditingGruppo as GruppoUtentiModel)?.Nome ?? string.Empty);
            builder.CloseComponent();
        }

        /// <summary>
        /// Adds one SfTab item with a text header and a content div. ComputeCardWidth measures that
        /// div by its id, so contentId must match the names in its tab switch.
        /// </summary>
        private static void AddTabItem(RenderTreeBuilder builder, string headerText, string contentId, RenderFragment cards)
        {
            builder.OpenComponent<TabItem>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<TabHeader>(2);
                header.AddComponentParameter(3, "Text", headerText);
                header.CloseComponent();
            }));
            builder.AddAttribute(4, "ContentTemplate", (RenderFragment)(content =>
            {
                content.OpenElement(5, "div");
                content.AddAttribute(6, "id", contentId);
                content.AddAttribute(7, "class", "control-section row");
                content.AddAttribute(8, "style", "min-height:100%");
                content.AddContent(9, cards);
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Adds Width, Height and MinHeight at sequence, sequence + 1 and sequence + 2, so callers
        /// skip three numbers after this call.
        /// </summary>
        private static void AddCardSize(RenderTreeBuilder builder, int sequence, string width)
        {
            builder.AddComponentParameter(sequence, "Width", width);
            builder.AddComponentParameter(sequence + 1, "Height", "stretch");
            builder.AddComponentParameter(sequence + 2, "MinHeight", "180px");
        }

        #endregion

        #region Window resize event handling

        /// <summary>
        /// Subscribe to the OnResized event
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            // Subscribing only on the first render keeps the handler from being attached again on
            // later renders.
            if (firstRender)
                _listener.OnResized += WindowResized;
        }

        /// <summary>
        /// Unsubscribe
        /// </summary>
        void IDisposable.Dispose() => _listener.OnResized -= WindowResized;

        /// <summary>
        /// async void because the event handler must return void. It ignores the window size it
        /// receives and measures the active tab's content instead.
        /// </summary>
        private async void WindowResized(object? _, BrowserWindowSize window)
        {
            await ComputeCardWidth();
        }

        #endregion

    }
}
