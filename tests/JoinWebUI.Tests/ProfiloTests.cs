/*
 * Renders the user profile page for a signed-in user, then checks editing, enabling, deletion and
 * the rules that block them, and reads the API's Store to confirm what was saved. Apri signs in
 * and fetches the current user through IAuthSyncService. It passes that user to the page as the
 * cascading JoinUser value, next to the UtenteId the page renders. A dialog provider is rendered
 * beside the page so that confirmation prompts have a host, and Conferma answers each prompt with
 * its primary button. The last test skips the page and calls the API client directly.
 */
extern alias api;
using AngleSharp.Dom;
using Bunit;
using Bunit.TestDoubles;
using JoinWebUI.Models;
using JoinWebUI.Pages;
using JoinWebUI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Syncfusion.Blazor.Popups;
using Xunit;
using Store = api::JoinWebApi.Store;

namespace JoinWebUI.Tests;

/// <summary>Jobs 81-83: one's own profile, its claims, edit, disable or re-enable, delete.</summary>
public class ProfiloTests : JoinTestContext
{
    private Store S => Api.Services.GetRequiredService<Store>();
    private IRenderedComponent<IComponent> _cut = null!;
    private UtenteModel _utente = null!;

    private void Apri(string email, Guid? id = null)
    {
        SignIn(email);
        // .Result blocks on the async call; the user is kept so tests can look up the same record
        // in the Store.
        _utente = Services.GetRequiredService<IAuthSyncService>().GetJoinUserInfoAsync().Result;
        _cut = Render(b =>
        {
            // Rendered beside the page so that the confirmation dialogs opened through the dialog
            // service have a place to appear.
            b.OpenComponent<SfDialogProvider>(0);
            b.CloseComponent();
            b.OpenComponent<CascadingValue<UtenteModel>>(1);
            // The cascading value is named, so the page receives it only under the name JoinUser.
            b.AddComponentParameter(2, "Name", "JoinUser");
            b.AddComponentParameter(3, "Value", _utente);
            b.AddComponentParameter(4, "ChildContent", (RenderFragment)(c =>
            {
                c.OpenComponent<UtenteProfilo>(0);
                // Defaults to the signed-in user's own id; a test passes another id to open
                // someone else's profile.
                c.AddComponentParameter(1, "UtenteId", id ?? _utente.Id);
                c.CloseComponent();
            }));
            b.CloseComponent();
        });
        Attendi(() => Assert.Contains("Profilo utente", _cut.Markup));
    }

    private void Attendi(Action verifica) => Attendi(_cut, verifica);

    private IElement Bottone(string testo) => _cut.FindAll("button").Single(b => b.TextContent.Trim() == testo);
    /// <summary>
    /// Null when the page renders no check box, which is how a test tells that the account cannot
    /// be disabled.
    /// </summary>
    private IElement? Abilitazione() => _cut.FindAll("input[type=checkbox]").FirstOrDefault();
    /// <summary>
    /// Submits the form directly, so the test does not depend on which button triggers the save.
    /// </summary>
    private void Salva() => Agisci(_cut, () => _cut.Find("form").Submit());
    private void Conferma(string testo)
    {
        // Waits until the prompt with this text is shown, then clicks its primary button, which
        // must be the confirming one.
        Attendi(() => Assert.Contains(testo, _cut.Find(".e-dlg-service").TextContent));
        Agisci(_cut, () => _cut.Find(".e-dlg-service .e-primary").Click());
    }

    [Fact]
    public void Job81_view_own_profile_and_the_sign_in_claims()
    {
        Apri("mario.rossi@example.com");
        // The first three inputs hold first name, last name and email, in that order.
        Assert.Equal(["Mario", "Rossi", "mario.rossi@example.com"], _cut.FindAll("form input.e-input").Select(i => i.GetAttribute("value")));
        Agisci(_cut, () => _cut.FindAll("[role=tab]")[1].Click());
        // Each claim row becomes key=value from its trimmed cells.
        var righe = _cut.FindAll("[role=tabpanel]")[1].QuerySelectorAll("tr.e-row").Select(r => string.Join("=", r.QuerySelectorAll("td").Select(td => td.TextContent.Trim()))).ToList();
        // The first row gives the sign-in source, ahead of the claims.
        Assert.Equal("Sorgente di autenticazione=QuataNia", righe[0]);
        Assert.Contains("email=mario.rossi@example.com", righe);
    }

    [Fact]
    public void Job82_edit_own_name_and_disable_the_account()
    {
        Apri("mario.rossi@example.com");
        Agisci(_cut, () => _cut.FindAll("form input.e-input")[0].Change("Marco"));
        Agisci(_cut, () => Abilitazione()!.Change(false));
        Salva();
        // Disabling one's own account asks for confirmation before saving.
        Conferma("Confermi di voler disabilitare la tua utenza JoinWeb?");
        Attendi(() => Assert.Contains("Salvataggio completato", _cut.Find(".alert-success").TextContent));
        // The new name and the disabled flag were both saved by one submit.
        Assert.Equal(("Marco", true), S.Utenti.Where(u => u.Id == _utente.Id).Select(u => (u.Nome, u.Disabled)).Single());
    }

    [Fact]
    public void Re_enabling_asks_no_confirm()
    {
        // This account starts disabled, and turning it on saves without any prompt.
        Apri("anna.neri@example.com");
        Agisci(_cut, () => Abilitazione()!.Change(true));
        Salva();
        Attendi(() => Assert.Contains("Salvataggio completato", _cut.Find(".alert-success").TextContent));
        Assert.False(S.Utenti.Single(u => u.Id == _utente.Id).Disabled);
    }

    [Fact]
    public void A_domain_managed_account_can_be_neither_disabled_nor_deleted()
    {
        Apri("luca.verdi@alfacostruzioni.it");
        // An account managed by a client's domain shows no check box and no delete button; the
        // page explains why instead.
        Assert.Null(Abilitazione());
        Assert.DoesNotContain(_cut.FindAll("button"), b => b.TextContent.Trim() == "Elimina utente");
        Assert.Contains("L'account è gestito dal Cliente 'Alfa Costruzioni'", _cut.Markup);
    }

    [Fact]
    public void Another_users_id_shows_the_banner_and_no_form()
    {
        Apri("mario.rossi@example.com", Guid.Parse("20000000-0000-0000-0000-000000000002"));
        // Asking for another user's id shows an error banner and no form, even though the caller
        // is signed in.
        Assert.Equal("Errore #0 - Parametri utente", _cut.Find(".alert-danger").TextContent.Trim());
        Assert.Empty(_cut.FindAll("form"));
    }

    [Fact]
    public void Job83_delete_own_account_then_signed_out()
    {
        Apri("giulia.bianchi@example.com");
        // Deletion asks twice and then reports success, and each prompt must be confirmed before
        // the next one appears.
        Agisci(_cut, () => Bottone("Elimina utente").Click());
        Conferma("Eliminare l'utente?");
        Conferma("Sei veramente sicuro di voler cancellare il tuo account?");
        Conferma("Eliminazione effettuata.");
        var nav = Services.GetRequiredService<NavigationManager>();
        // After deletion the page navigates to the sign-out route with the site root as the return
        // URL.
        Attendi(() => Assert.EndsWith("authentication/logout", nav.Uri));
        Assert.Contains("\"returnUrl\":\"/\"", ((BunitNavigationManager)nav).History.First().Options.HistoryEntryState);
        // The user is removed from the Store and from every team's member list.
        Assert.DoesNotContain(S.Utenti, u => u.Id == _utente.Id);
        Assert.DoesNotContain(S.Teams, t => t.Utenti.Contains(_utente.Id));
    }

    [Fact]
    public void Only_ones_own_account_can_be_deleted()
    {
        SignIn("mario.rossi@example.com");
        // Calls the API directly to check that the server refuses to delete someone else, whether
        // by id or by email, whatever the page offers.
        var api = Services.GetRequiredService<JoinWebApiClient>();
        var giulia = Guid.Parse("20000000-0000-0000-0000-000000000002");
        Assert.False(api.JsonSendAsync("utenti", HttpMethod.Delete, new Dictionary<string, string> { ["id"] = giulia.ToString() }).Result.Success);
        Assert.False(api.JsonSendAsync("utenti", HttpMethod.Delete, new Dictionary<string, string> { ["email"] = "giulia.bianchi@example.com" }).Result.Success);
        // The other user is still present after both refused calls.
        Assert.Contains(S.Utenti, u => u.Id == giulia);
    }
}
