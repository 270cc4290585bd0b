using AutoMapper;
using ModelData.Dto;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using System.Collections.ObjectModel;
using JoinWebUI.Components;
using JoinWebUI.Models;
using JoinWebUI.Services;
using JoinWebUI.Utilities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;

namespace JoinWebUI.Pages
{
    [Authorize(Roles = "UtenteRegistrato")]
    public partial class ClienteTeams
    {
        // Cliente passato via parametro di rotta
        [Parameter]
        public Guid? ClienteId { get; set; }

        // Dialog confirm/alert/prompt
        [Inject] private SfDialogService _dialogService { get; set; }

        // Navigation
        [Inject] private NavigationManager _navMan { get; set; }

        // Internals
        [Inject] private IMapper _mapper { get; set; }

        // WebApi
        [Inject] private JoinWebApiClient _apiClient { get; set; }

        // Cliente corrente
        private ClienteModel _cliente;

        // Modo edit parametrizzato
        private bool _editMode;

        // Grid dei team del cliente
        private SfGrid<TeamModel> _gridT;

        // Grid degli utenti del team
        private SfGrid<UtenteModel> _gridU;

        // Collection per i team del cliente
        private ObservableCollection<TeamModel> _teams;

        // Collection per gli utenti del team selezionato
        private ObservableCollection<UtenteModel> _utenti;

        // Filters per la grid utenti
        private int _disabledFilterValue;
        private int _privacyFilterValue;

        // Breadcrumb
        IEnumerable<(string Text, string? Url)> _breadcrumbs;

        // Request result
        private bool _requestError;
        private string _requestErrorMessage;

        // Controlli UI
        private bool OneTeamSelected { get; set; }
        private bool AdminSelected { get; set; }
        private bool UtenteSelected { get; set; }

        // Dialogs
        private SfDialog _addEditDialog;
        private SfDialog _deleteDialog;

        // Operazioni
        private bool _addDialogOpen;
        private bool _editDialogOpen;

        // Dati del form di input
        private string _editedName;
        private bool _editedAdmin;
        private bool _editedLicensed;

        // Titolo dialog per aggiunta o modifica
        private string AddEditDialogHeader => _addDialogOpen ? "Crea team" : "Modifica team";

        // Video flags
        private bool InvalidName { get; set; }
        private bool UsedName { get; set; }
        private bool InvalidAdmin { get; set; }
        private bool InvalidLicensed { get; set; }

        // Flag di validazione generale su tutti gli input
        private bool InvalidInput => InvalidAdmin || InvalidLicensed || InvalidName || UsedName;

        // Ricerca utenti interna
        private bool _showUserSearch;

        // Lista combo filtro utente
        private List<NullableBoolChoices> _disabledChoices = [new() { Value = -1, Description = "Tutti" }, new() { Value = 0, BoolValue = false, Description = "No" }, new() { Value = 1, BoolValue = true, Description = "Sì" }];
        private List<NullableBoolChoices> _privacyChoices = [new() { Value = -1, Description = "Tutti" }, new() { Value = 0, BoolValue = false, Description = "No" }, new() { Value = 1, BoolValue = true, Description = "Sì" }];

        // OnInitializedAsync override
        protected override async Task OnInitializedAsync()
        {
            // Init
            _requestError = false;
            // Clear any earlier error so the header shows only problems from this load.
            _requestErrorMessage = string.Empty;

            // Se specificato un guid e quel guid esiste recupero il guid e inizializzo
            // il componente in modo "modifica"
            if (ClienteId != null && ClienteId != Guid.Empty)
            {
                // Edit mode is set before the client is read, so it stays true even if the read
                // fails.
                _editMode = true;

                // Recupero il cliente
                var clienteResult = await _apiClient.JsonGetAsync<ClienteDto>("clienti", ClienteId.ToString());

                // Gestione errore generica
                if (!clienteResult.Success)
                {
                    _requestError = true;
                    _requestErrorMessage = "Errore #1 - Cliente";
                    // Returning here skips loading teams, setting up the filters and the final
                    // StateHasChanged.
                    return;
                }

                // Converto in model
                _cliente = _mapper.Map<ClienteModel>(clienteResult.ResponseContentData);
                
                // Breadcrumbs
                _breadcrumbs = new List<(string Text, string? Url)>
                {
                    ("Amministrazione Clienti", "/clienti"),
                    (_cliente.Info, "/clienti/" + ClienteId),
                    ("Teams", "/clienti/" + ClienteId + "/teams"),
                };

                // Recupero i teams
                await GetTeams();

                // Inizializzo i filtri interni
                _disabledFilterValue = 0; // Default attivo
                // These initial values match the Value of the GridFilterColumn entries in the
                // markup, so the dropdowns and the grid filter start out in agreement.
                _privacyFilterValue = -1; // Default non attivo 

                // Lista ordinamento degli utenti
                var sortUtenti = new List<SortColumn>
                {
                    new() { Field = "Cognome", Direction = SortDirection.Ascending },
                    new() { Field = "Nome", Direction = SortDirection.Ascending },
                };

                // Ordinamento utenti
                await _gridU.SortColumnsAsync(sortUtenti);

            /* Modalita' non valida */
            }
            else
            {
                _requestError = true;
                _requestErrorMessage = "Errore #0 - Parametri cliente";
                // Without a valid client id nothing is loaded and the explicit refresh is skipped.
                return;
            }

            // Refresh della UI
            StateHasChanged();
        }

        // Pulsante di refresh
        private async Task OnClickRefreshTeams()
        {
            // Init
            _requestError = false;
            // Clear any earlier error so the header shows only problems from this refresh.
            _requestErrorMessage = string.Empty;

            // Lettura
            if (_cliente is { Id: { } } && _cliente.Id != Guid.Empty)
            {
                // Recupero i teams
                await GetTeams();

                // Forza un aggiornamento della grid
                _gridT.ForceUpdate = true;

                /* Modalita' non valida */
            }
            else
            {
                _requestError = true;
                _requestErrorMessage = "Errore #0 - Parametri cliente";
                // Returning here skips StateHasChanged; the error flags are shown on the next
                // render.
                return;
            }

            // Refresh della grid
            StateHasChanged();
        }

        // Recupero teams
        private async Task GetTeams()
        {
            // Recupero i team del cliente
            var teamsResult = await _apiClient.JsonGetAsync<IEnumerable<TeamDto>>
                ("teams/get-by-cliente", null, new Dictionary<string, string> {{"clienteId", _cliente.IdString}} );

            // Gestione errore
            if (!teamsResult.Success)
            {
                // Only the error is recorded. _teams keeps whatever it held before, and callers
                // carry on refreshing the grid.
                _requestError = true;
                _requestErrorMessage = "Errore #2 - Teams";
                // Returning leaves _teams unchanged; only success replaces it.
                return;
            }

            // Converto in model
            _teams = _mapper.Map<ObservableCollection<TeamModel>>(teamsResult.ResponseContentData);
        }

        // Teams selected changed
        private void OnTeamSelectedChanged()
        {
            // Lo stato dei pulsanti dipende dalle righe correntemente selezionate
            OneTeamSelected = _gridT.SelectedRowIndexes?.Count() == 1;

            // Verifico se tra i selezionati c'è un team amministrativo
            AdminSelected = _gridT.SelectedRecords?.Any(x => x.IsAdmin) == true;

            // Recupero gli utenti del team selezionato
            OnClickRefreshUtenti();
        }

        // Gestione create team
        private void OnClickAddTeam()
        {
            // Preset iniziali per l'aggiunta
            _editedName = string.Empty;

            // Se non c'è alcun team con permessi admin propongo come default che verrà
            // impostato come team amministrativo, in questo modo la UI deve anche essere
            // bloccata perchè il team deve rimanere amministrativo
            _editedAdmin = _teams.Where(t => t.IsAdmin).Count() < 1;
            // A new team starts unlicensed whatever the admin default is.
            _editedLicensed = false;

            // Avviso che la dialog è in modifica o aggiunta
            _addDialogOpen = true;
            // Each opening starts its checks from the values the dialog shows.
            ValidateNome(new InputEventArgs { Value = _editedName });
            InvalidAdmin = InvalidLicensed = false;

            // Apro la dialog
            _addEditDialog.ShowAsync();
        }

        // Gestione edit team
        private void OnClickEditTeam()
        {
            // Piccolo check
            if (OneTeamSelected)
            {
                // Posso modificare i team amministrativi, la validazione maggiore nella add edit ok
                _editedName = _gridT.SelectedRecords[0].Nome;
                // Copy the values into the form fields. The grid record stays unchanged until the
                // server accepts the update.
                _editedAdmin = _gridT.SelectedRecords[0].IsAdmin;
                _editedLicensed = _gridT.SelectedRecords[0].IsLicensed;

                // Avviso che la dialog è in modifica o aggiunta
                _editDialogOpen = true;
                ValidateNome(new InputEventArgs { Value = _editedName });
                InvalidAdmin = InvalidLicensed = false;

                // Apro la dialog
                _addEditDialog.ShowAsync();
            }
        }

        // Delete dei team
        private void OnClickDeleteTeams()
        {
            // Piccolo check
            if (OneTeamSelected)
            {

                // Administrative teams can never be deleted from here. This check repeats the
                // delete button's AdminSelected rule in case the handler runs anyway.
                if (_gridT.SelectedRecords[0].IsAdmin)
                {
                    // Evito la cancellazione di un team amministrativo
                    _dialogService.AlertAsync("Impossibile eliminare un team amministrativo", "Eliminazione impossibile", DialogOptions.AlertOptions);
                    // The alert is not awaited, so the method returns while it is still showing.
                    return;
                }
                else
                {
                    // Recupero il nome del team da eliminare, altrimenti a causa di OneTeamSelected la
                    // dialog di delete cancellerebbe anche l'id del team.
                    _editedName = _gridT.SelectedRecords[0].Nome;

                    // Apro la dialog
                    _deleteDialog.ShowAsync();
                }
            }
        }

        // Verifico cosa è stato inserito nella casella di inserimento nome
        private void ValidateNome(InputEventArgs args)
        {
            // Salvo
            _editedName = args.Value;

            // Input non valido
            InvalidName = string.IsNullOrWhiteSpace(_editedName);
            // Clear the flag first. If neither dialog flag is set, the name is never reported as
            // already in use.
            UsedName = false;

            // Names are compared with InvariantCultureIgnoreCase, so "Vendite" and "vendite" count
            // as the same name. When adding, every team is checked. When editing, the selected
            // team is skipped so it can keep its own name.
            if (_addDialogOpen)
            {
                // In aggiunta verifico se il nome è usato
                UsedName = _teams.Any(t => t.Nome.Equals(_editedName, StringComparison.InvariantCultureIgnoreCase));
            }
            else if (_editDialogOpen && OneTeamSelected)
            {
                // In modifica verifico se il nome è usato, escludendo il selezionato
                UsedName = _teams.Any(t => t.Id != _gridT.SelectedRecords[0].Id && t.Nome.Equals(_editedName, StringComparison.InvariantCultureIgnoreCase));
            }
        }

        // Verifico cosa è stato inserito in administrators
        private void ValidateAdmin(Syncfusion.Blazor.Buttons.ChangeEventArgs<bool> args)
        {
            // Salvo
            _editedAdmin = args.Checked;

            // Input non valido
            InvalidAdmin = _editDialogOpen && OneTeamSelected
                && _gridT.SelectedRecords[0].IsAdmin
                && !_editedAdmin
                && _teams.Where(t => t.IsAdmin).Count() <= 1
            ;
        }

        // Verifico cosa è stato inserito in licensed
        private void ValidateLicensed(Syncfusion.Blazor.Buttons.ChangeEventArgs<bool> args)
        {
            // Salvo
            _editedLicensed = args.Checked;

            // Input non valido
            InvalidLicensed = false;
        }

        // Conferma l'input della dialog per team.
        private async Task AddEditOkClick()
        {
            // Init
            _requestError = false;
            _requestErrorMessage = string.Empty;

            // Solo quando i dati sono stati inseriti
            if (!InvalidInput)
            {
                // Operazione di aggiunta
                if (_addDialogOpen)
                {
                    // Build the object to send
                    var dto = new TeamCreateDto
                    {
                        ClienteId = ClienteId ?? Guid.NewGuid(),
                        Nome = _editedName,
                        IsAdmin = _editedAdmin,
                        IsLicensed = _editedLicensed
                    };

                    // Add the team
                    var result = await _apiClient.JsonPostAsync<TeamDto>("teams", dto);

                    // Check
                    if (result.Success)
                    {
                        // Adding to internal list
                        var newTeam = _mapper.Map<TeamModel>(result.ResponseContentData);
                        // The created team is appended to the local list instead of reloading all
                        // teams. ForceUpdate makes the grid redraw with the new row.
                        _teams.Add(newTeam);

                        // Forza un aggiornamento della grid
                        _gridT.ForceUpdate = true;
                    }
                    else
                    {
                        _requestError = true;
                        _requestErrorMessage = "Errore creazione nuovo team";
                    }
                }
                // Modifica 
                else if (_editDialogOpen)
                {
                    // Build the object to send
                    var dto = new TeamUpdateDto
                    {
                        Id = _gridT.SelectedRecords[0].Id,
                        Nome = _editedName,
                        IsAdmin = _editedAdmin,
                        IsLicensed = _editedLicensed
                    };

                    // Edit the team
                    var result = await _apiClient.JsonPutAsync("teams", _gridT.SelectedRecords[0].IdString, dto);

                    // Check
                    if (result.Success)
                    {
                        // Update internal teams collection
                        _gridT.SelectedRecords[0].Nome = _editedName;
                        // The local record changes only after a successful PUT, so the grid never
                        // shows values the server rejected.
                        _gridT.SelectedRecords[0].IsAdmin = _editedAdmin;
                        _gridT.SelectedRecords[0].IsLicensed = _editedLicensed;

                        // Forza un aggiornamento della grid
                        _gridT.ForceUpdate = true;
                    }
                    else
                    {
                        _requestError = true;
                        _requestErrorMessage = "Errore in modifica team";
                    }
                }
                // Operazine non valida
                else
                {
                    _requestError = true;
                    // Reached only if OK is pressed with neither the add nor the edit flag set.
                    _requestErrorMessage = "Operazione non valida";
                }

                // Hide
                await _addEditDialog.HideAsync();

                // Refresh UI
                StateHasChanged();
            }
        }

        // Gestione cancel
        private void AddEditCancelClick()
        {
            // The dialog's Closed event resets the form, so cancelling needs no cleanup here.
            _addEditDialog.HideAsync();
        }

        // Quando la dialog si chiude
        private void AddEditDialogClosed()
        {
            // Reset input fields
            _addDialogOpen = false;
            // Clearing both flags makes the next opening choose its header and its name check from
            // scratch.
            _editDialogOpen = false;
            _editedName = string.Empty;
            _editedAdmin = false;
            _editedLicensed = false;
        }

        // Gestione OK della dialog di cancellazione
        private async Task DeleteOkClick()
        {
            // Init
            _requestError = false;
            // Clear any earlier message so a stale error isn't shown after this delete.
            _requestErrorMessage = string.Empty;

            // Delete the team
            var result = await _apiClient.JsonDeleteAsync("teams", _gridT.SelectedRecords[0].IdString);

            // Check
            if (result.Success)
            {
                // First remove from model
                _teams.Remove(_gridT.SelectedRecords[0]);

                // Then clear selection
                await _gridT.ClearSelectionAsync();

                // Refresh clearing selection
                _gridT.ForceUpdate = true;
            }
            else
            {
                // The team stays in the list and stays selected when the server refuses the
                // delete.
                _requestError = true;
                _requestErrorMessage = "Errore eliminazione team";
            }

            // Hide
            await _deleteDialog.HideAsync();

            // Refresh UI
            StateHasChanged();
        }

        // Gestione cancel della dialog di cancellazione
        private void DeleteCancelClick()
        {
            // The delete dialog's Closed event clears the shared form fields.
            _deleteDialog.HideAsync();
        }

        // Gestione chiusura dialog (Uguale alla add edit close)
        private void DeleteDialogClosed()
        {
            // The delete dialog shares _editedName with the add/edit form to show the team name,
            // so it is reset here too.
            _editedName = string.Empty;
            _editedAdmin = false;
            _editedLicensed = false;
        }

        // Gestione cambiamento filtri
        private void ChangeDisabledFilter(Syncfusion.Blazor.DropDowns.ChangeEventArgs<int, NullableBoolChoices> args)
        {
            // The dropdown item's BoolValue carries the choice, which may be null.
            ChangeNullableBooleanFilter("Disabled", args.ItemData.BoolValue);
        }

        private void ChangePrivacyFilter(Syncfusion.Blazor.DropDowns.ChangeEventArgs<int, NullableBoolChoices> args)
        {
            ChangeNullableBooleanFilter("PrivacyConsent", args.ItemData.BoolValue);
        }

        /// <summary>
        /// A null choice means no filter on that column. The filter is cleared rather than matched
        /// against null.
        /// </summary>
        private void ChangeNullableBooleanFilter(string field, bool? value)
        {
            if (value == null) 
            {
                _gridU.ClearFilteringAsync(field);
            }
            else
            {
                // A true or false choice filters the column to rows equal to that value.
                _gridU.FilterByColumnAsync(field, "equal", value);
            }
        }

        // Utenti selected changed
        private void OnUtenteSelectedChanged()
        {
            // Any selected user, one or many, enables the remove button.
            UtenteSelected = _gridU.SelectedRowIndexes?.Count() > 0;
            // The remove button's Disabled state depends on UtenteSelected, so re-render now.
            StateHasChanged();
        }

        // Aggiungi un utente al team selezionato
        private void OnClickAddUtente()
        {
            // This opens FindUserDialog. The chosen user is assigned in OnUserDialogOk, and
            // cancelling just hides the dialog.
            _showUserSearch = true;
        }

        // Elimina gli utenti selezionati da team
        private async Task OnClickRemoveUtenti()
        {
            // This repeats the button's Disabled rule, so nothing happens with no users selected.
            if (UtenteSelected)
            {
                // Chiedere conferma messaggio in caso di selezione singola o multipla
                string msg = string.Empty;

                // Evito la cancellazione di tutti gli utenti da un team amministrativo unico
                if (_gridT.SelectedRecords[0].IsAdmin && _teams.Where(t => t.IsAdmin).Count() <= 1 && _gridU.SelectedRecords.Count() == _gridU.TotalItemCount)
                {
                    _dialogService.AlertAsync("Impossibile rimuovere tutti gli utenti dall'unico team amministrativo", "Eliminazione impossibile", DialogOptions.AlertOptions);
                    // The alert is not awaited, so the method returns while it is still showing.
                    return;
                }

                // The number of selected users decides the wording of the confirmation. With zero
                // selected we leave without asking anything.
                switch (_gridU.SelectedRecords.Count())
                {
                    case 0:
                        return;

                    case 1:
                        msg = "Rimuovere l'utente selezionato dal team?";
                        break;

                    default:
                        msg = "Rimuovere gli utenti selezionati dal team?";
                        break;
                }

                // Conferma cancellazione
                var confirm = await _dialogService.ConfirmAsync(msg, "Conferma cancellazione", DialogOptions.ConfirmOptions);

                // Solo in caso di un team selezionato
                if (_gridT.SelectedRecords?.Count() == 1 && confirm)
                {
                    // Chiamata server

                    // Loop sui selezionati
                    foreach (var utente in _gridU.SelectedRecords)
                    {
                        // Chiamata la server
                        var dto = new AssignUtenteTeamDto
                        {
                            UtenteId = utente.Id,
                            TeamId = _gridT.SelectedRecords[0].Id,
                        };

                        // Rimuovo il team dall'utente
                        var result = await _apiClient.JsonPostAsync("utenti/remove-utente-team", dto);

                        // Check
                        if (!result.Success)
                        {
                            // Stop at the first failure. Users processed earlier in the loop stay
                            // removed on the server and in the local list, so the grid shows a
                            // partial removal.
                            _requestError = true;
                            _requestErrorMessage = "Errore rimozione";
                            return;
                        }

                        // Modifica della gestione i nterna degli utenti
                        var userRemove = _utenti.Where(u => u.IdString == utente.IdString).Single();
                        // The user is dropped from the local list only after the server call
                        // succeeds. Single() throws unless exactly one user in _utenti has that
                        // id.
                        _utenti.Remove(userRemove);
                    }
                }

                // Refresh UI
                StateHasChanged();
            }
        }
        
        // Selezionato utente da aggiungere
        private async Task OnUserDialogOk(UtenteModel utente)
        {
            // Chiude la dialog
            _showUserSearch = false;

            // Chiamata la server
            var dto = new AssignUtenteTeamDto
            {
                UtenteId = utente.Id,
                TeamId = _gridT.SelectedRecords[0].Id,
            };

            // Aggiungo il team all'utente
            var result = await _apiClient.JsonPostAsync("utenti/assign-utente-team", dto);

            // Check
            if (result.Success)
            {
                // Aggiungo alla grid interna
                if (!_utenti.Select(u => u.Id).Contains(utente.Id)) _utenti.Add(utente);
            }

            // Refresh UI
            StateHasChanged();
        }

        // Annullata aggiunta utente
        private async Task OnUserDialogCancel()
        {
            // Chiude la dialog
            _showUserSearch = false;
        }

        // Pulsante di refresh
        private async Task OnClickRefreshUtenti()
        {
            // Init
            _requestError = false;
            // Clear any earlier error so the header shows only problems from this refresh.
            _requestErrorMessage = string.Empty;

            // Lettura
            if (_cliente is { Id: { } } && _cliente.Id != Guid.Empty)
            {
                // Recupero gli utenti
                await GetUtenti();

                // Forza un aggiornamento della grid
                _gridU.ForceUpdate = true;

            /* Modalita' non valida */
            }
            else
            {
                _requestError = true;
                _requestErrorMessage = "Errore #0 - Parametri cliente";
                // Returning here skips StateHasChanged; the error flags are shown on the next
                // render.
                return;
            }

            // Refresh della grid
            StateHasChanged();
        }

        // Recupero utenti
        private async Task GetUtenti()
        {
            // Users are loaded only when exactly one team is selected. With none or several
            // selected the list is emptied instead.
            if (OneTeamSelected)
            {
                // Recupero gli utenti del team
                var utentiResult = await _apiClient.JsonGetAsync<IEnumerable<UtenteDto>>
                    ("utenti/get-by-team", null, new Dictionary<string, string> { { "teamId", _gridT.SelectedRecords[0].IdString } });

                // Gestione errore
                if (!utentiResult.Success)
                {
                    // Only the error is recorded; _utenti keeps its previous contents.
                    _requestError = true;
                    _requestErrorMessage = "Errore #2 - Teams";
                    return;
                }

                // Converto in model
                _utenti = _mapper.Map<ObservableCollection<UtenteModel>>(utentiResult.ResponseContentData);
            }
            else
            {
                // The list is emptied in place so the grid keeps the same bound collection; before
                // any load there is none yet.
                _utenti?.Clear();
                // With no users listed, the remove button must be disabled.
                UtenteSelected = false;
            }
        }
    }
}
