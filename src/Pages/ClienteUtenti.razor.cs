/*
 * Loads one client by route id, lists its users in a grid and lets the user create, edit and
 * disable users and manage the selected user's team memberships through the API client. On init
 * the client is fetched, breadcrumbs are built, and users are loaded and sorted by surname then
 * name; selecting exactly one user row reloads the teams for that user. Add and edit share one
 * dialog whose mode is held in _addDialogOpen and _editDialogOpen until the close handler resets
 * both. Failures set _requestError and a message instead of throwing. Team rows are added to or
 * removed from _teams only after the server reports success.
 */
using System.Collections.ObjectModel;

using AutoMapper;

using JoinWebUI.Models;
using JoinWebUI.Services;
using JoinWebUI.Utilities;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using ModelData.Dto;

using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Cards;
using Syncfusion.Blazor.Data;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Lists;
using Syncfusion.Blazor.Popups;

namespace JoinWebUI.Pages;

[Authorize(Roles="UtenteRegistrato")]
public partial class ClienteUtenti : ComponentBase
{
   /// <summary>
   /// Route id of the client; a null or empty Guid makes initialisation stop with "Errore #0"
   /// before anything is loaded.
   /// </summary>
   [Parameter]
   public Guid? ClienteId { get; set; }

   [Inject] SfDialogService? _dialogService { get; set; }
   [Inject] NavigationManager? _navMan { get; set; }
   [Inject] IMapper? _mapper { get; set; }
   [Inject] JoinWebApiClient? _apiClient { get; set; }

   /// <summary>
   /// Stays null until the client fetch succeeds; the refresh handlers check its Id before calling
   /// the API.
   /// </summary>
   private ClienteModel? _cliente;
   private bool _editMode;

   /// <summary>
   /// Grid references whose SelectedRecords[0] is the target of every edit, disable and team action
   /// below.
   /// </summary>
   Syncfusion.Blazor.Grids.SfGrid<JoinWebUI.Models.UtenteModel> _gridU;
   Syncfusion.Blazor.Grids.SfGrid<JoinWebUI.Models.TeamModel> _gridT;
   
   /// <summary>
   /// Replaced as a whole by GetUtenti; a newly created user is appended to it rather than
   /// reloaded.
   /// </summary>
   private ObservableCollection<UtenteModel> _utenti;
   private ObservableCollection<TeamModel> _teams;
   private bool OneUtenteSelected { get; set; } = false;
   private bool TeamSelected { get; set; } = false;
   /// <summary>
   /// Hold the Value of the selected choice (-1, 0 or 1); initialisation sets the disabled filter
   /// to 0 ("No") and the privacy filter to -1 ("Tutti").
   /// </summary>
   private int _disabledFilterValue;
   private int _privacyFilterValue;

   private IEnumerable<(string Description, string URL)> _breadcrumbs;

   private bool _requestError;
   private string _requestErrorMessage;

   private SfDialog _addEditDialog;
   private SfDialog _disableDialog;

   /// <summary>
   /// Mode flags read by AddEditOkClick; if neither is set it reports "Operazione non valida".
   /// </summary>
   private bool _addDialogOpen = false;
   private bool _editDialogOpen = false;

   private SfDropDownList<string, string>? _mailCombo;
   private string _editedName;
   private string _editedSurname;
   private string _editedEmail;
   /// <summary>
   /// Domain part of the email being edited; it is null when the stored email has no '@'.
   /// </summary>
   private string _editedDomain;
   private string AddEditDialogHeader => (_addDialogOpen) ? "Crea utente" : "Modifica utente";
   private bool InvalidName { get; set; } = false;
   private bool InvalidSurname { get; set; } = false;
   private bool InvalidEmail { get; set; } = false;
   /// <summary>
   /// While true, AddEditOkClick does nothing and the dialog stays open.
   /// </summary>
   private bool InvalidInput => InvalidName || InvalidSurname || InvalidEmail;

   private bool _showTeamSearch = false;

   /// <summary>
   /// The -1 entry sets no BoolValue; ChangeNullableBooleanFilter clears the column filter when the
   /// value arrives as null.
   /// </summary>
   private List<NullableBoolChoices> _disabledChoices = [new() { Value = -1, Description = "Tutti" }, new() { Value = 0, BoolValue = false, Description = "No" }, new() { Value = 1, BoolValue = true, Description = "Sì" }];
   private List<NullableBoolChoices> _privacyChoices = [new() { Value = -1, Description = "Tutti" }, new() { Value = 0, BoolValue = false, Description = "No" }, new() { Value = 1, BoolValue = true, Description = "Sì" }];

   protected override async Task OnInitializedAsync()
   {
      _requestError = false;
      _requestErrorMessage = "";

      if (ClienteId != null && ClienteId != Guid.Empty)
      {
         _editMode = true;

         JoinWebApiClient.RequestResult<ClienteDto> clienteResult = await _apiClient.JsonGetAsync<ClienteDto>("clienti", $"{ClienteId}");
         if (!clienteResult.Success)
         {
            _requestError = true;
            _requestErrorMessage = "Errore #1 - Cliente";
            return;
         }
         _cliente = _mapper.Map<ClienteModel>(clienteResult.ResponseContentData);

         // Trail: client administration list, this client's page, then this users page.
         _breadcrumbs = new List<(string, string)> { ("Amministrazione Clienti", "/clienti"), (_cliente.Info, $"/clienti/{ClienteId}"), ("Utenti", $"/clienti/{ClienteId}/utenti") };

         await GetUtenti();
         // Filter values are set only after the users have loaded successfully.
         _disabledFilterValue = 0;
         _privacyFilterValue = -1;
         // Sort keys are applied in order: surname first, then name within equal surnames.
         await _gridU.SortColumnsAsync(new List<SortColumn>{ new SortColumn { Field = "Cognome", Direction = Syncfusion.Blazor.Grids.SortDirection.Ascending },
                                                             new SortColumn { Field = "Nome", Direction = Syncfusion.Blazor.Grids.SortDirection.Ascending } });
      }
      else
      {
         _requestError = true;
         _requestErrorMessage = "Errore #0 - Parametri cliente";
         return;
      }      
      
      StateHasChanged();
   }
   
   private async Task OnClickRefreshUtenti()
   {
      _requestError = false;
      _requestErrorMessage = "";
      // A refresh needs a loaded client; without one the error is shown and no request is made.
      if (_cliente?.Id != null && _cliente.Id != Guid.Empty)
      {
         await GetUtenti();
         // Marks the grid for a redraw so it shows the replaced list.
         _gridU.ForceUpdate = true;
      }
      else
      {
         _requestError = true;
         _requestErrorMessage = "Errore #0 - Parametri cliente";
         return;
      }      
      
      StateHasChanged();
   }
   
   private async Task GetUtenti()
   {
      Dictionary<string, string> query = new Dictionary<string, string> { { "clienteId", _cliente.IdString } };

      JoinWebApiClient.RequestResult<IEnumerable<UtenteDto>> utentiResult = await _apiClient.JsonGetAsync<IEnumerable<UtenteDto>>("utenti/get-by-cliente", null, query);
      // On failure _utenti keeps the previously loaded list.
      if (!utentiResult.Success)
      {
         _requestError = true;
         _requestErrorMessage = "Errore #2 - Utenti";
         return;
      }
      _utenti = _mapper.Map<ObservableCollection<UtenteModel>>(utentiResult.ResponseContentData);
   }   

   private void OnUtenteSelectedChanged()
   {      
      // A null selection counts as -1, so only exactly one selected row enables the single-user
      // actions; the team list is then reloaded, and GetTeams empties it for zero or several rows.
      OneUtenteSelected = (_gridU.SelectedRowIndexes?.Count() ?? -1) == 1;
      OnClickRefreshTeams();
   }   

   /// <summary>
   /// Every field starts empty and flagged invalid, so InvalidInput holds until each field has been
   /// filled.
   /// </summary>
   private void OnClickAddUtente()
   {
      _editedName = string.Empty;
      InvalidName = true;
      _editedSurname = string.Empty;
      InvalidSurname = true;
      _editedEmail = string.Empty;
      InvalidEmail = true;
      _addDialogOpen = true;
      _addEditDialog.ShowAsync();
   }
   
   /// <summary>
   /// Prefills the dialog from the selected row and runs the same validators the inputs use, so the
   /// flags match the loaded values.
   /// </summary>
   private void OnClickEditUtente()
   {
      if (OneUtenteSelected)
      {
         _editedName = _gridU.SelectedRecords[0].Nome ?? string.Empty;
         ValidateNome(new InputEventArgs { Value = _editedName });
         _editedSurname = _gridU.SelectedRecords[0].Cognome ?? string.Empty;
         ValidateCognome(new InputEventArgs { Value = _editedSurname });
         _editedEmail = (_gridU.SelectedRecords[0].Email ?? string.Empty).Split('@')[0];
         _editedDomain = (_gridU.SelectedRecords[0].Email ?? string.Empty).Split('@').ElementAtOrDefault(1);
         ValidateEmail(new InputEventArgs { Value = _editedEmail});
         _editDialogOpen = true;
         _addEditDialog.ShowAsync();
      }
   }
   
   private void OnClickDisableUtenti()
   {
      if (OneUtenteSelected)
      {
         // The disable dialog uses Info as the display text of the user.
         _editedName = _gridU.SelectedRecords[0].Info;
         _disableDialog.ShowAsync();
      }
   }

   private void ValidateNome(InputEventArgs args)
   {
      _editedName = args.Value;
      InvalidName = string.IsNullOrWhiteSpace(_editedName);
   }   
   
   private void ValidateCognome(InputEventArgs args)
   {
      _editedSurname = args.Value;
      InvalidSurname = string.IsNullOrWhiteSpace(_editedSurname);
   }   

   private void ValidateEmail(InputEventArgs args)
   {
      _editedEmail = args.Value;
      // The local part is invalid if it is blank or contains '@', because the domain is always
      // appended from _mailCombo.
      InvalidEmail = string.IsNullOrWhiteSpace(_editedEmail) || _editedEmail.Contains('@');
   }

   private async Task AddEditOkClick()
   {
      _requestError = false;
      _requestErrorMessage = string.Empty;

      if (!InvalidInput)
      {
         if (_addDialogOpen)
         {
            UtenteDto dto = new UtenteDto
            {
               Nome = _editedName,
               Cognome = _editedSurname,
               Email = _editedEmail + '@' + _mailCombo.Value,  
               Disabled = false,
               PrivacyConsent = true
            };

            JoinWebApiClient.RequestResult<UtenteDto> result = await _apiClient.JsonPostAsync<UtenteDto>("utenti", dto);
            if (result.Success)
            {
               UtenteModel newUtente = _mapper.Map<UtenteModel>(result.ResponseContentData);
               // The created user returned by the server is appended locally instead of reloading
               // the whole list.
               _utenti.Add(newUtente);
               _gridU.ForceUpdate = true;
            }
            else
            {
               _requestError = true;
               _requestErrorMessage =  "Errore creazione nuovo utente";
            }
         }
         else if (_editDialogOpen)
         {
            // Starts from the selected record mapped to a DTO and overrides only name, surname and
            // email before the PUT.
            UtenteDto dto = _mapper.Map<UtenteDto>(_gridU.SelectedRecords[0]);

            dto.Nome = _editedName;
            dto.Cognome = _editedSurname;
            dto.Email = _editedEmail + '@' + _mailCombo.Value;

            JoinWebApiClient.RequestResult result = await _apiClient.JsonPutAsync("utenti", _gridU.SelectedRecords[0].IdString, dto);
            if (result.Success)
            {
               // The grid row is changed only after the PUT succeeds, so a failure leaves the
               // displayed values as they were.
               _gridU.SelectedRecords[0].Nome = _editedName;
               _gridU.SelectedRecords[0].Cognome = _editedSurname;
               _gridU.SelectedRecords[0].Email = _editedEmail + '@' + _mailCombo.Value;
               _gridU.ForceUpdate = true;
            }
            else
            {
               _requestError = true;
               _requestErrorMessage = "Errore in modifica utente";
            }
         }
         else
         {
            _requestError = true;
            _requestErrorMessage = "Operazione non valida";
         }

         // The dialog is hidden after success or failure; AddEditDialogClosed then resets the mode
         // flags and fields.
         await _addEditDialog.HideAsync();
         StateHasChanged();
      }
   }

   private void AddEditCancelClick()
   {
      _addEditDialog.HideAsync();
   }

   private void AddEditDialogClosed()
   {
      _addDialogOpen = false;
      _editDialogOpen = false;
      _editedName = string.Empty;
      _editedSurname = string.Empty;
      _editedEmail = string.Empty;
   }

   private async Task DisableOkClick()
   {
      _requestError = false;
      _requestErrorMessage = string.Empty;

      // Sends the selected user back in full with Disabled set to true.
      UtenteDto dto = _mapper.Map<UtenteDto>(_gridU.SelectedRecords[0]);

      dto.Disabled = true;

      JoinWebApiClient.RequestResult result = await _apiClient.JsonPutAsync("utenti", _gridU.SelectedRecords[0].IdString, dto);
      if (result.Success)
      {
         // The row is flagged locally only after the server accepts the change.
         _gridU.SelectedRecords[0].Disabled = true;
         _gridU.ForceUpdate = true;
      }
      else
      {
         _requestError = true;
         _requestErrorMessage = "Errore in disabilitazione utente";
      }

      await _disableDialog.HideAsync();
      StateHasChanged();
   }

   private void DisableCancelClick()
   {
      _disableDialog.HideAsync();
   }

   private void DisableDialogClosed()
   {
      _editedName = string.Empty;
      _editedSurname = string.Empty;
      _editedEmail = string.Empty;
   }

   private void ChangeDisabledFilter(Syncfusion.Blazor.DropDowns.ChangeEventArgs<int, NullableBoolChoices> args)
   {
      ChangeNullableBooleanFilter("Disabled", args.ItemData.BoolValue);
   }

   private void ChangePrivacyFilter(Syncfusion.Blazor.DropDowns.ChangeEventArgs<int, NullableBoolChoices> args)
   {
      ChangeNullableBooleanFilter("PrivacyConsent", args.ItemData.BoolValue);
   }

   /// <summary>
   /// A null value removes the column filter; otherwise an "equal" filter is set, so choosing "No"
   /// for Disabled keeps rows where Disabled equals false.
   /// </summary>
   private void ChangeNullableBooleanFilter(string field, bool? value)
   {
      if (value == null)
         _gridU.ClearFilteringAsync(field);
      else
         _gridU.FilterByColumnAsync(field, "equal", value);            
   }   

   private void OnTeamSelectedChanged()
   {
      // Any number of selected teams above zero enables removal.
      TeamSelected = (_gridT.SelectedRowIndexes?.Count() ?? -1) > 0;
      StateHasChanged();
   }   

   private void OnClickAddTeam()
   {
      _showTeamSearch = true;
   }

   private async Task OnClickRemoveTeams()
   {
      if (TeamSelected)
      {
         // Blocks removal when the first selected team is an admin team, the loaded list holds at
         // most one admin team and the selected user count equals the grid's total item count,
         // e.g. a grid of one user whose only admin team is being removed.
         if (_gridT.SelectedRecords[0].IsAdmin && _teams.Where(t => t.IsAdmin).Count() <= 1 && (_gridU.SelectedRecords.Count() == _gridU.TotalItemCount))
         {
            _dialogService.AlertAsync("Impossibile rimuovere tutti gli utenti dall'unico team amministrativo", "Eliminazione impossibile", JoinWebUI.Utilities.DialogOptions.AlertOptions);
         }
         else
         {
            string msg = string.Empty;
            // Chooses a singular or plural prompt; with no selected team nothing happens.
            switch (_gridT.SelectedRecords.Count())
            {
               case 0:
                  return;
               case 1:
                  msg = "Rimuovere l'utente dal team selezionato?";
                  break;
               default:
                  msg = "Rimuovere l'utente dai team selezionati?";
                  break;
            }            

            bool confirm =  await _dialogService.ConfirmAsync(msg, "Conferma cancellazione", JoinWebUI.Utilities.DialogOptions.ConfirmOptions);

            // Removal proceeds only when the prompt is confirmed and exactly one user is selected.
            if (_gridU.SelectedRecords?.Count() == 1 && confirm)
            {
               // Each team is removed by its own request; the first failure stops the loop, so
               // teams handled before it stay removed on both server and list.
               foreach (TeamModel team in _gridT.SelectedRecords)
               {
                  AssignUtenteTeamDto dto = new AssignUtenteTeamDto();

                  dto.UtenteId = _gridU.SelectedRecords[0].Id;
                  dto.TeamId = team.Id;

                  JoinWebApiClient.RequestResult result = await _apiClient.JsonPostAsync("utenti/remove-utente-team", dto);

                  if (result.Success)
                  {
                     // The local entry is matched by IdString and removed so the grid no longer
                     // shows it.
                     TeamModel removedTeam = _teams.Where(t => t.IdString == team.IdString).Single();
                     _teams.Remove(removedTeam);
                  }
                  else
                  {
                     _requestError = true;
                     _requestErrorMessage = "Errore rimozione";
                     return;
                  }                  
               }            
            }
            StateHasChanged();
         }
      }
   }

   /// <summary>
   /// Assigns the team chosen in the search dialog to the selected user.
   /// </summary>
   private async Task OnTeamDialogOk(TeamModel team)
   {
      _showTeamSearch = false;

      AssignUtenteTeamDto dto = new AssignUtenteTeamDto();

      dto.UtenteId = _gridU.SelectedRecords[0].Id;
      dto.TeamId = team.Id;

      JoinWebApiClient.RequestResult result = await _apiClient.JsonPostAsync("utenti/assign-utente-team", dto);

      if (result.Success)
      {
         // Adding only when the Id is absent keeps a repeated assignment from showing the team
         // twice.
         if (!_teams.Select(t => t.Id).Contains(team.Id)) _teams.Add(team);
      } 
      StateHasChanged();  
   }

   private async Task OnTeamDialogCancel()
   {
      _showTeamSearch = false;      
   }

   /// <summary>
   /// Clears any previous error, then reloads the selected user's teams if a client is loaded.
   /// </summary>
   private async Task OnClickRefreshTeams()
   {
      _requestError = false;
      _requestErrorMessage = "";

      if (_cliente?.Id != null && _cliente.Id != Guid.Empty)
      {
         await GetTeams();
         _gridT.ForceUpdate = true;
      }
      else
      {
         _requestError = true;
         _requestErrorMessage = "Errore #0 - Parametri cliente";
         return;
      }      
      
      StateHasChanged();
   }

   private async Task GetTeams()
   {
      // Teams are requested only for a single selected user, filtered by both client and user.
      if (OneUtenteSelected)
      {
         Dictionary<string, string> query = new Dictionary<string, string> { 
            { "clienteId", _cliente.IdString },
            { "utenteId", _gridU.SelectedRecords[0].IdString }
         };

         JoinWebApiClient.RequestResult<IEnumerable<TeamDto>> teamsResult = await _apiClient.JsonGetAsync<IEnumerable<TeamDto>>("teams/get-by-cliente-utente", null, query);
         if (!teamsResult.Success)
         {
            _requestError = true;
            _requestErrorMessage = "Errore #2 - Teams";
            return;
         }
         // On success the whole team list is replaced; on failure the previous list stays.
         _teams = _mapper.Map<ObservableCollection<TeamModel>>(teamsResult.ResponseContentData);
      } 
      else
      {       
         // With zero or several users selected the team grid is emptied and team selection is
         // reset, which disables the remove button. Before any load there is no list to empty.
         _teams?.Clear();
         TeamSelected = false;   
      }      
   }   
}
