/*
 * A Blazor dialog that lets the user pick a user from a list loaded from the server and filtered
 * by text typed into a search box. Each time the component receives parameters while visible, it
 * clears its state, downloads the known users, and runs the filter with an empty input so the
 * whole list shows. Typed text is filtered locally. A full email address can also be looked up on
 * the server, and the match is added to both lists. The list selection sets the chosen user, which
 * the OK button hands to the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AutoMapper;
using JoinWebUI.Models;
using JoinWebUI.Services;
using Microsoft.AspNetCore.Components;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace JoinWebUI.Components;

public partial class FindUserDialog : ComponentBase
{
    [Parameter] public bool IsVisible { get; set; } = false;
    [Parameter] public EventCallback<UtenteModel> OkCallback { get; set; }
    [Parameter] public EventCallback CancelCallback { get; set; }

    private bool _requestError = false;
    private string _requestErrorMessage = "";
    /// <summary>
    /// Every user downloaded by the last load, plus any found by email lookup; _filteredUsers is
    /// the subset currently shown.
    /// </summary>
    private List<UtenteWithCliente> _knownUsers = new();
    private List<UtenteWithCliente> _filteredUsers = new();
    private UtenteModel _chosenFoundUser;
    private string _filter = "";
    /// <summary>
    /// Stays true until the filter looks like a complete email address; FindUnknownUsers queries
    /// the server only when it is false.
    /// </summary>
    private bool _filterIsNotEmail = true;
    private SfListBox<string[], UtenteWithCliente> _list;
    /// <summary>
    /// Load counter, so a response can tell whether a newer load has started since its request.
    /// </summary>
    private int _loads = 0;

    [Inject] private IMapper _mapper { get; set; } = null;
    [Inject] private JoinWebApiClient _apiClient { get; set; } = null;

    /// <summary>
    /// Pairs a user with a client label. Equality needs the same user Id and the same label, so one
    /// user listed under two clients gives two entries.
    /// </summary>
    protected class UtenteWithCliente : IEquatable<UtenteWithCliente>
    {
        public UtenteModel Utente { get; }
        public string Cliente { get; }

        public UtenteWithCliente(UtenteModel utente, string cliente)
        {
            Utente = utente;
            Cliente = cliente;
        }

        public bool Equals(UtenteWithCliente other) => Utente.Id.Equals(other.Utente.Id) && Cliente == other.Cliente;
    }

    /// <summary>
    /// OK stays disabled until the list selection resolves to a known user.
    /// </summary>
    private bool DisableOKButton => _chosenFoundUser == null;


    protected override void OnInitialized()
    {
    }

    private async Task OnSearchInput(InputEventArgs e)
    {
        _filter = e?.Value ?? string.Empty;
        _filterIsNotEmail = !Regex.IsMatch(_filter, @"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.IgnoreCase);

        if (_filterIsNotEmail)
        {
            // A null event (used after loading) gives an empty filter, so the branch below shows
            // every known user.
            var filters = _filter.Split(" ,;".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            if (filters == null || filters.Count() == 0)
                _filteredUsers = _knownUsers.OrderBy(uc => uc.Utente.NomeCompleto).ToList();
            else
            {
                // cerco di capire se l'utente mi sta indicando filtri o solo un nome
                var mailFilter =
                    filters.Where(f => f.Contains("email:", StringComparison.CurrentCultureIgnoreCase) || !f.Contains(":")).Select(f => f.Replace("email:", "", StringComparison.CurrentCultureIgnoreCase)).ToList();
                // For "mario email:rossi" the tokens are "mario" and "email:rossi". Mail filters
                // become "mario" and "rossi", and the only name filter is "mario", because tokens
                // containing ":" count only under their own prefix.
                var nameFilter =
                    filters.Where(f => f.Contains("nome:", StringComparison.CurrentCultureIgnoreCase) || !f.Contains(":")).Select(f=>f.Replace("nome:","", StringComparison.CurrentCultureIgnoreCase)).ToList();

                // Cross join of users and filters, so a user is kept if any filter term occurs in
                // its Nome.
                var filteredByName = _knownUsers.SelectMany(uc => nameFilter, (uc, nf) => new { uc, nf })
                    .Where(a => a.uc.Utente.Nome.Contains(a.nf, StringComparison.CurrentCultureIgnoreCase))
                    .Select(a => a.uc);
                var filteredByEmail = _knownUsers.SelectMany(uc => mailFilter, (uc, tf) => new { uc, tf })
                    .Where(a => a.uc.Utente.Email.Contains(a.tf, StringComparison.CurrentCultureIgnoreCase))
                    .Select(a => a.uc);

                _filteredUsers = (filteredByName.Union(filteredByEmail)).Distinct()
                    .OrderBy(uc => uc.Utente.Nome).ToList();
            }
        }
        else
        {
            // An email-shaped filter matches only users whose whole Email equals it, ignoring
            // case.
            _filteredUsers = _knownUsers.Where(uc => uc.Utente.Email.Equals(_filter.Trim(), StringComparison.CurrentCultureIgnoreCase)).ToList();
        }



        StateHasChanged();
    }

    protected void OnValueChanged(ListBoxChangeEventArgs<string[], UtenteWithCliente> e)
    {
        if (e?.Value != null && e.Value.Length > 0)
            _chosenFoundUser = _knownUsers.Where(u => u.Utente.Id.ToString() == e.Value[0])?.FirstOrDefault()?.Utente;
        else
            _chosenFoundUser = null;

        StateHasChanged();
    }

    private async Task FindUnknownUsers()
    {
        if (_filterIsNotEmail)
            return;

        var result = await _apiClient.JsonGetAsync<ModelData.Dto.UtenteDto>($"utenti/get-utente-by-email/{_filter.Trim()}");

        if (result.Success)
        {
            var user = _mapper.Map<UtenteModel>(result.ResponseContentData);
            // An already known user is not added again, so repeated lookups of the same address do
            // not duplicate rows.
            if (!_knownUsers.Any(uc => uc.Utente.IdString == user.Id.ToString()))
            {
                // Users found by email have no client, so they are grouped under a fixed label.
                var uc = new UtenteWithCliente(user,"[Altri utenti conosciuti]");
                _knownUsers.Add(uc);
                _filteredUsers.Add(uc);
                StateHasChanged();
            }
            else
            {
                // utente già noto
            }
        }
        else
        {

        }
    }

    /// <summary>
    /// Each parameter update while visible resets the state and reloads known users from the
    /// server. A load overtaken by a later one leaves the lists to it.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();

        if (IsVisible)
        {
            // Taking the token before resetting the lists lets any earlier load still awaiting its
            // response detect that it is stale.
            var load = ++_loads;
            _requestError = false;
            _filter = string.Empty;
            _filterIsNotEmail = true;
            _chosenFoundUser = null;
            _filteredUsers = new List<UtenteWithCliente>();
            _knownUsers = new List<UtenteWithCliente>();

            var result = await _apiClient.JsonGetAsync<List<ModelData.Dto.UtenteInfoWithClienteDto>>("utenti/get-utenti-noti");
            // If a second opening started load 2 while load 1 was pending, load 1 sees _loads
            // equal to 2 and drops its result.
            if (load != _loads)
                return;

            if (result.Success)
            {
                foreach (var dto in result.ResponseContentData)
                {
                    var u = _mapper.Map<UtenteModel>(dto);
                    _knownUsers.Add(new UtenteWithCliente(u, dto.Cliente));
                }
            }
            else
            {
                _requestError = true;
                _requestErrorMessage = "Errore download utenti";
            }

            // A null event resets the filter and fills _filteredUsers with all known users ordered
            // by NomeCompleto.
            await OnSearchInput(null);
        }
    }

    private async Task OkClick()
    {
        // Without a chosen user the click is only logged; the dialog stays open.
        if (_chosenFoundUser == null)
        {
            System.Console.Error.WriteLine("FindUserPopup - Errore - codice 2");
        }
        else if (OkCallback.HasDelegate)
        {
            await OkCallback.InvokeAsync(_chosenFoundUser);
            // The dialog is hidden only after a parent callback has run; with no OkCallback
            // nothing happens.
            IsVisible = false;
        }
    }

    private async Task CancelClick()
    {
        if (CancelCallback.HasDelegate) { await CancelCallback.InvokeAsync(); }
        IsVisible = false;
    }

    /// <summary>
    /// Escape closes the dialog as Annulla does, so the parent's flag is cleared and the next
    /// opening shows it again.
    /// </summary>
    private Task OnVisibleChanged() => IsVisible ? Task.CompletedTask : CancelCallback.InvokeAsync();
}
