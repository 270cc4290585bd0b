/*
 * Drives the client administration pages through bUnit and checks each change against the Store of
 * the API that the base class exposes as Api. Each test signs in, renders a page, waits for a text
 * showing its data has loaded, and then acts through helpers. The helpers find cards by title,
 * header buttons by icon class, list items by text, grid rows by their first two cells, and dialog
 * inputs by position. Actions go through Agisci and checks through Attendi, both from
 * JoinTestContext, so the page has finished rendering before the next step reads it. The fixed
 * Guids are ids of clients, users and teams that the tests expect to find in the store.
 */
extern alias api;
using AngleSharp.Dom;
using Bunit;
using JoinWebUI.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Syncfusion.Blazor.Popups;
using Xunit;
using Store = api::JoinWebApi.Store;

namespace JoinWebUI.Tests;

/// <summary>Jobs 42-46 and 55-70: pick a client, its panel, domains, sectors, users and teams.</summary>
public class ClientiTests : JoinTestContext
{
    /// <summary>
    /// Alfa and Beta are client ids, Giulia and Luca user ids, and AmmAlfa and Progettazione team
    /// ids; the tests look each one up in the store by these values.
    /// </summary>
    private static readonly Guid Alfa = G("10000000-0000-0000-0000-000000000001"), Beta = G("10000000-0000-0000-0000-000000000002"),
        Giulia = G("20000000-0000-0000-0000-000000000002"), Luca = G("20000000-0000-0000-0000-000000000003"),
        AmmAlfa = G("30000000-0000-0000-0000-000000000001"), Progettazione = G("30000000-0000-0000-0000-000000000002");
    /// <summary>
    /// Resolved anew on each use from the API's services, so a test can change the store before
    /// rendering (as one test does with an e-mail) and read back what the page saved.
    /// </summary>
    private Store S => Api.Services.GetRequiredService<Store>();
    /// <summary>
    /// Holds the page rendered last; a second call to Apri replaces it, so every helper then
    /// searches only the new page.
    /// </summary>
    private IRenderedComponent<IComponent> _cut = null!;

    private static Guid G(string s) => Guid.Parse(s);

    /// <summary>
    /// The dialog provider is rendered beside the page so that dialogs raised through the dialog
    /// service, the .e-dlg-service element read by Servizio and Conferma, have a host. The page
    /// gets the client id as its ClienteId parameter, and the wait on pronto keeps any test step
    /// from running before the page has loaded its data.
    /// </summary>
    private void Apri<T>(Guid cliente, string pronto) where T : IComponent
    {
        SignIn("mario.rossi@example.com");
        _cut = Render(b =>
        {
            b.OpenComponent<SfDialogProvider>(0);
            b.CloseComponent();
            b.OpenComponent<T>(1);
            b.AddComponentParameter(2, "ClienteId", cliente);
            b.CloseComponent();
        });
        Attendi(() => Assert.Contains(pronto, _cut.Markup));
    }

    // Waits for what the page shows, then until the renderer has finished the work in hand.
    private void Attendi(Action verifica) => Attendi(_cut, verifica);

    /// <summary>
    /// Takes a finder rather than an element, so the element is looked up inside Agisci at click
    /// time and never comes from a render that has been replaced; ctrl sets CtrlKey, which the
    /// removal test uses to add a second row to the selection.
    /// </summary>
    private void Click(Func<IElement> find, bool ctrl = false) => Agisci(_cut, () => find().Click(new MouseEventArgs { CtrlKey = ctrl }));
    /// <summary>
    /// Single throws when no card or more than one card has this exact header title, so the title
    /// constants must match the page text character for character.
    /// </summary>
    private IElement Card(string titolo) => _cut.FindAll(".e-card").Single(c => c.QuerySelector(".e-card-header-title")!.TextContent == titolo);
    /// <summary>
    /// Picks the first header button whose inner HTML contains the icon class, for example
    /// icon-elimina for delete or icon-edita for edit.
    /// </summary>
    private IElement Bottone(string card, string icona) => Card(card).QuerySelectorAll(".e-card-header button").First(b => b.InnerHtml.Contains(icona));
    private void Premi(string card, string icona) => Click(() => Bottone(card, icona));
    private string[] Voci(string id) => _cut.FindAll($"#{id} li").Select(li => li.TextContent.Trim()).ToArray();
    /// <summary>
    /// Selects the list item whose trimmed text equals nome; Single fails on a missing or repeated
    /// entry, and the later header button then acts on this selection.
    /// </summary>
    private void Voce(string id, string nome) => Click(() => _cut.FindAll($"#{id} li").Single(li => li.TextContent.Trim() == nome));

    // The rows of a grid card, by their first two cells (name and surname of a user, name of a team).
    private string[] Righe(string card) => Card(card).QuerySelectorAll("tr.e-row")
        .Select(r => string.Join(" ", r.QuerySelectorAll("td").Take(2).Select(td => td.TextContent.Trim())).Trim()).ToArray();
    /// <summary>
    /// Matches a row the same way Righe builds its text, then clicks the row's first cell. For
    /// example, a team row whose second cell has no text gives "Progettazione ", which Trim turns
    /// into "Progettazione".
    /// </summary>
    private void Riga(string card, string riga, bool ctrl = false) =>
        Click(() => Card(card).QuerySelectorAll("tr.e-row").Single(r => string.Join(" ", r.QuerySelectorAll("td").Take(2).Select(td => td.TextContent.Trim())).Trim() == riga).QuerySelector("td")!, ctrl);

    /// <summary>
    /// The one open form dialog: dialogs of the dialog service are excluded, and Single throws
    /// unless exactly one dialog with a content area is open.
    /// </summary>
    private IElement Dialogo() => _cut.FindAll(".e-dialog:not(.e-dlg-service)").Single(d => d.QuerySelector(".e-dlg-content") != null);
    /// <summary>
    /// Tests read the disabled attribute of this button to see whether the form accepts its current
    /// input.
    /// </summary>
    private IElement Ok() => Dialogo().QuerySelectorAll(".e-footer-content button").First(b => b.TextContent == "OK");
    /// <summary>
    /// casella counts every input in the dialog in document order; in the user form, 0, 1 and 2
    /// receive the name, the surname and the part of the e-mail before the @.
    /// </summary>
    private void Scrivi(int casella, string testo) => Agisci(_cut, () => Dialogo().QuerySelectorAll("input")[casella].Input(testo));
    private string Servizio() => _cut.Find(".e-dlg-service").TextContent;
    /// <summary>
    /// Waits for the question first, because the service dialog opens only after the header
    /// button's handler has run; it then clicks that dialog's primary button.
    /// </summary>
    private void Conferma(string testo)
    {
        Attendi(() => Assert.Contains(testo, Servizio()));
        Click(() => _cut.Find(".e-dlg-service .e-primary"));
    }
    /// <summary>
    /// The index counts checkboxes only, so 0 is the first checkbox even when text inputs come
    /// before it.
    /// </summary>
    private void Spunta(int casella, bool si) => Agisci(_cut, () => Dialogo().QuerySelectorAll("input[type=checkbox]")[casella].Change(si));

    /// <summary>
    /// Two clicks: the items under .e-ddl exist only once the drop-down has been opened, and the
    /// item must match voce exactly.
    /// </summary>
    private void Scegli(string filtro, string voce)
    {
        Click(() => _cut.Find($"#{filtro}"));
        Click(() => _cut.FindAll(".e-ddl li").Single(li => li.TextContent == voce));
    }

    [Fact]
    public void Job42_pick_one_of_the_administered_clients()
    {
        SignIn("mario.rossi@example.com");
        _cut = Render(b => { b.OpenComponent<Administration>(0); b.CloseComponent(); });
        // The button text joins the client name and code with no space between them, because
        // TextContent concatenates the text of the child elements.
        Attendi(() => Assert.Equal(2, _cut.FindAll("#buttonGroup button").Count));
        Assert.Equal(["Alfa CostruzioniCodice cliente ALFA01", "Beta IngegneriaCodice cliente BETA01"], _cut.FindAll("#buttonGroup button").Select(b => b.TextContent.Trim()));
        Click(() => _cut.FindAll("#buttonGroup button")[1]);
        Assert.EndsWith($"/clienti/{Beta}", Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public void Job43_the_client_panel_and_its_six_buttons()
    {
        Apri<ClienteAdmin>(Alfa, "Domini associati");
        Assert.Equal(["Domini associati", "Licenze", "Settori", "Utenti", "Teams", "Permessi"], _cut.FindAll("#buttonGroup h4").Select(h => h.TextContent));
        // Index 4 is the fifth button, Teams, and clicking it navigates to the client's teams
        // page.
        Click(() => _cut.FindAll("#buttonGroup button")[4]);
        Assert.EndsWith($"/clienti/{Alfa}/teams", Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public void Job44_view_the_domains()
    {
        Apri<ClienteDomains>(Beta, "betaingegneria.it");
        Assert.Equal(["betaingegneria.it", "beta-ing.it"], Voci("domains"));
    }

    [Fact]
    public void Job45_associate_a_domain()
    {
        Apri<ClienteDomains>(Alfa, "alfacostruzioni.it");
        Premi("Domini associati al Cliente", "icon-aggiungi-plus");
        // The spaces around the domain are trimmed before saving, so the store ends with
        // "alfa-group.com" after the existing domain.
        Scrivi(0, " alfa-group.com ");
        Click(Ok);
        Attendi(() => Assert.Contains("alfa-group.com", Voci("domains")));
        Assert.Equal(["alfacostruzioni.it", "alfa-group.com"], S.Clienti.Single(c => c.Id == Alfa).DominiAssociati);

        // A provider's name inside a company's own name ("tin" in "martinelli") is no generic domain.
        Premi("Domini associati al Cliente", "icon-aggiungi-plus");
        Scrivi(0, "martinelli.it");
        Click(Ok);
        Attendi(() => Assert.Contains("martinelli.it", Voci("domains")));
        Assert.Contains("martinelli.it", S.Clienti.Single(c => c.Id == Alfa).DominiAssociati);
    }

    [Fact]
    public void Job46_remove_a_domain_after_the_confirm()
    {
        Apri<ClienteDomains>(Beta, "betaingegneria.it");
        Voce("domains", "beta-ing.it");
        Premi("Domini associati al Cliente", "icon-elimina");
        // Nothing is deleted until the confirmation is accepted; the store is checked afterwards
        // to prove the removal was saved.
        Conferma("Eliminare il dominio 'beta-ing.it'?");
        Attendi(() => Assert.Equal(["betaingegneria.it"], Voci("domains")));
        Assert.Equal(["betaingegneria.it"], S.Clienti.Single(c => c.Id == Beta).DominiAssociati);
    }

    /// <summary>
    /// Each case shows its message and leaves the client with only its existing domain: text
    /// without a dot, a domain of a generic provider, and a domain that Beta already uses.
    /// </summary>
    [Theory]
    [InlineData("alfacostruzioni", "Non è stato inserito un dominio valido")]
    [InlineData("posta.gmail.com", "Dominio generico non inseribile")]
    [InlineData("betaingegneria.it", "Il dominio indicato è già in uso")]
    public void A_domain_not_valid_generic_or_in_use_is_refused(string dominio, string messaggio)
    {
        Apri<ClienteDomains>(Alfa, "alfacostruzioni.it");
        Premi("Domini associati al Cliente", "icon-aggiungi-plus");
        Scrivi(0, dominio);
        Click(Ok);
        Attendi(() => Assert.Contains(messaggio, _cut.Markup));
        Assert.Equal(["alfacostruzioni.it"], S.Clienti.Single(c => c.Id == Alfa).DominiAssociati);
    }

    [Fact]
    public void Job55_view_the_sectors()
    {
        Apri<ClienteSettori>(Beta, "Impianti");
        Assert.Equal(["Impianti", "Strutturale"], Voci("sectors"));
    }

    [Fact]
    public void Job56_create_a_sector()
    {
        Apri<ClienteSettori>(Alfa, "Residenziale");
        Premi("Settori associati al Cliente", "icon-aggiungi-plus");
        Scrivi(0, "Industriale");
        Click(Ok);
        Attendi(() => Assert.Contains("Industriale", Voci("sectors")));
        Assert.Contains(S.Settori, x => x.ClienteId == Alfa && x.Nome == "Industriale");
    }

    [Fact]
    public void Job57_rename_a_sector()
    {
        Apri<ClienteSettori>(Alfa, "Residenziale");
        Voce("sectors", "Infrastrutture");
        Premi("Settori associati al Cliente", "icon-edita");
        Scrivi(0, "Opere pubbliche");
        Click(Ok);
        // The wait is on the store because saving finishes after the click; sorting makes the
        // check independent of the order the store keeps.
        Attendi(() => Assert.Equal(["Opere pubbliche", "Residenziale"], S.Settori.Where(x => x.ClienteId == Alfa).Select(x => x.Nome).Order()));
        Assert.Contains("Opere pubbliche", Voci("sectors"));
    }

    [Fact]
    public void Job58_delete_a_sector_after_the_confirm()
    {
        Apri<ClienteSettori>(Beta, "Impianti");
        Voce("sectors", "Impianti");
        Premi("Settori associati al Cliente", "icon-elimina");
        Conferma("Eliminare il settore 'Impianti'?");
        Attendi(() => Assert.Equal(["Strutturale"], Voci("sectors")));
        Assert.Equal(["Strutturale"], S.Settori.Where(x => x.ClienteId == Beta).Select(x => x.Nome));
    }

    /// <summary>
    /// Card titles as the page shows them; Card needs them exact.
    /// </summary>
    private const string Utenti = "Utenti del Cliente", SuoiTeam = "Teams dell'utente selezionato'";

    [Fact]
    public void Job59_view_the_users_and_filter_them()
    {
        Apri<ClienteUtenti>(Beta, "Gialli");
        Assert.Equal(["Giulia Bianchi", "Paolo Gialli", "Mario Rossi"], Righe(Utenti));
        // "No" keeps only the users without privacy consent, leaving one row; "Tutti" brings all
        // three back.
        Scegli("PrivacyFilter", "No");
        Attendi(() => Assert.Equal(["Paolo Gialli"], Righe(Utenti)));
        Scegli("PrivacyFilter", "Tutti");
        Attendi(() => Assert.Equal(3, Righe(Utenti).Length));
    }

    [Fact]
    public void Job60_create_a_user_of_a_domain_of_the_client()
    {
        Apri<ClienteUtenti>(Alfa, "Verdi");
        Premi(Utenti, "icon-aggiungi-plus");
        // The form starts empty, so OK stays disabled until it is filled in.
        Assert.True(Ok().HasAttribute("disabled"));
        Scrivi(0, "Elena");
        Scrivi(1, "Galli");
        Scrivi(2, "elena.galli");
        Click(Ok);
        Attendi(() => Assert.Contains("Elena Galli", Righe(Utenti)));
        // Only the part before the @ is typed, and the saved address ends in the client's domain;
        // a new user is saved with consent given and not disabled.
        Assert.Contains(S.Utenti, u => u.Email == "elena.galli@alfacostruzioni.it" && u.PrivacyConsent && !u.Disabled);
        // Reloading the grid from the server still shows the new user, so the row came from saved
        // data and not only from the grid's local copy.
        Premi(Utenti, "icon-aggiorna");
        Attendi(() => Assert.Contains("Elena Galli", Righe(Utenti)));
    }

    [Fact]
    public void Job61_edit_a_user()
    {
        Apri<ClienteUtenti>(Alfa, "Verdi");
        Riga(Utenti, "Luca Verdi");
        Premi(Utenti, "icon-edita");
        // The edit form shows only the part of the e-mail before the domain.
        Assert.Equal("luca.verdi", Dialogo().QuerySelectorAll("input")[2].GetAttribute("value"));
        Assert.False(Ok().HasAttribute("disabled"));
        Scrivi(0, "Luigi");
        Click(Ok);
        Attendi(() => Assert.Contains("Luigi Verdi", Righe(Utenti)));
        Assert.Equal(("Luigi", "luca.verdi@alfacostruzioni.it"), S.Utenti.Where(u => u.Id == Luca).Select(u => (u.Nome, u.Email)).Single());
    }

    [Fact]
    public void Editing_a_user_of_the_second_domain_keeps_the_domain()
    {
        // Moves this user onto Beta's second domain before rendering, so that the rename has to
        // keep beta-ing.it and not replace it with the client's first domain.
        S.Utenti.Single(u => u.Nome == "Paolo").Email = "paolo.gialli@beta-ing.it";
        Apri<ClienteUtenti>(Beta, "Gialli");
        Riga(Utenti, "Paolo Gialli");
        Premi(Utenti, "icon-edita");
        Scrivi(0, "Paolino");
        Click(Ok);
        Attendi(() => Assert.Equal("paolo.gialli@beta-ing.it", S.Utenti.Single(u => u.Nome == "Paolino").Email));
    }

    [Fact]
    public void Job62_disable_a_user()
    {
        Apri<ClienteUtenti>(Alfa, "Verdi");
        Riga(Utenti, "Giulia Bianchi");
        Premi(Utenti, "icon-elimina");
        // Disabling uses a form dialog, not the service confirm, and it sets the user's Disabled
        // flag without removing the user from the store.
        Attendi(() => Assert.Contains("Disabilitare l'utente Giulia Bianchi", Dialogo().TextContent));
        Click(Ok);
        Attendi(() => Assert.True(S.Utenti.Single(u => u.Id == Giulia).Disabled));
    }

    [Fact]
    public void Job63_the_teams_of_a_user()
    {
        Apri<ClienteUtenti>(Alfa, "Verdi");
        Riga(Utenti, "Giulia Bianchi");
        // Selecting a user fills the second card with that user's teams, and selecting another
        // user replaces them.
        Attendi(() => Assert.Equal(["Progettazione"], Righe(SuoiTeam)));
        Riga(Utenti, "Mario Rossi");
        Attendi(() => Assert.Equal(["Amministratori Alfa"], Righe(SuoiTeam)));
    }

    private const string Teams = "Teams del Cliente", Membri = "Utenti del team selezionato";

    [Fact]
    public void Job64_view_the_teams()
    {
        Apri<ClienteTeams>(Alfa, "Progettazione");
        Assert.Equal(["Amministratori Alfa", "Progettazione"], Righe(Teams));
        // Counts the check icons in each team row: two in the first row, one in the second.
        Assert.Equal([2, 1], Card(Teams).QuerySelectorAll("tr.e-row").Select(r => r.QuerySelectorAll(".icon-conferma").Length));
    }

    [Fact]
    public void Job65_create_a_team_with_a_new_name_only()
    {
        Apri<ClienteTeams>(Alfa, "Progettazione");
        Premi(Teams, "icon-aggiungi-plus");
        Assert.True(Ok().HasAttribute("disabled"));
        // A name that differs from an existing team only in case is refused, and so is a blank
        // one; both keep OK disabled.
        Scrivi(0, "progettazione");
        Assert.True(Ok().HasAttribute("disabled"));
        Scrivi(0, " ");
        Assert.True(Ok().HasAttribute("disabled"));
        Scrivi(0, "Cantiere");
        Click(Ok);
        Attendi(() => Assert.Contains("Cantiere", Righe(Teams)));
        // A team created from this form is never an admin team.
        Assert.Contains(S.Teams, t => t.ClienteId == Alfa && t.Nome == "Cantiere" && !t.IsAdmin);
    }

    [Fact]
    public void Job66_edit_a_team()
    {
        Apri<ClienteTeams>(Alfa, "Progettazione");
        Riga(Teams, "Progettazione");
        Premi(Teams, "icon-edita");
        Scrivi(0, "Progetti");
        // The first checkbox is the admin flag: after saving, IsAdmin is true.
        Spunta(0, true);
        Click(Ok);
        Attendi(() => Assert.Contains("Progetti", Righe(Teams)));
        var t = S.Teams.Single(x => x.Id == Progettazione);
        Assert.Equal(("Progetti", true, true), (t.Nome, t.IsAdmin, t.IsLicensed));
    }

    [Fact]
    public void The_last_admin_team_keeps_its_flag()
    {
        Apri<ClienteTeams>(Alfa, "Progettazione");
        Riga(Teams, "Amministratori Alfa");
        Premi(Teams, "icon-edita");
        // Unticking the admin flag of the client's only admin team disables OK.
        Spunta(0, false);
        Assert.True(Ok().HasAttribute("disabled"));

        // Cancelled, the refusal does not carry over to the next opening.
        Click(() => Dialogo().QuerySelectorAll(".e-footer-content button").First(b => b.TextContent == "Annulla"));
        Riga(Teams, "Progettazione");
        Premi(Teams, "icon-edita");
        Assert.False(Ok().HasAttribute("disabled"));
    }

    [Fact]
    public void Job67_delete_a_team_but_not_an_admin_one()
    {
        Apri<ClienteTeams>(Alfa, "Progettazione");
        Riga(Teams, "Amministratori Alfa");
        // The delete button is disabled while an admin team is selected and enabled for an
        // ordinary one.
        Attendi(() => Assert.True(Bottone(Teams, "icon-elimina").HasAttribute("disabled")));
        Riga(Teams, "Progettazione");
        Attendi(() => Assert.False(Bottone(Teams, "icon-elimina").HasAttribute("disabled")));
        Premi(Teams, "icon-elimina");
        Attendi(() => Assert.Contains("Eliminare il team Progettazione?", Dialogo().TextContent));
        Click(Ok);
        Attendi(() => Assert.Equal(["Amministratori Alfa"], Righe(Teams)));
        Assert.DoesNotContain(S.Teams, t => t.Id == Progettazione);
    }

    [Fact]
    public void Job68_the_members_of_a_team()
    {
        Apri<ClienteTeams>(Alfa, "Progettazione");
        Riga(Teams, "Progettazione");
        Attendi(() => Assert.Equal(["Giulia Bianchi"], Righe(Membri)));
        // By default the members list hides disabled users; "Tutti" adds them.
        Scegli("DisabledFilter", "Tutti");
        Attendi(() => Assert.Equal(["Giulia Bianchi", "Anna Neri"], Righe(Membri)));
    }

    [Fact]
    public void Job69_add_a_user_to_a_team_from_either_page()
    {
        Apri<ClienteUtenti>(Alfa, "Verdi");
        Riga(Utenti, "Giulia Bianchi");
        Attendi(() => Assert.Equal(["Progettazione"], Righe(SuoiTeam)));
        Premi(SuoiTeam, "icon-aggiungi-plus");
        Attendi(() => Assert.Contains("Amministratori Alfa", Dialogo().TextContent));
        Click(() => Dialogo().QuerySelectorAll("li").First(li => li.TextContent.Contains("Amministratori Alfa")));
        Click(Ok);
        Attendi(() => Assert.Contains("Amministratori Alfa", Righe(SuoiTeam)));
        // The new membership is checked in the store on the team's list of user ids.
        Assert.Contains(Giulia, S.Teams.Single(t => t.Id == AmmAlfa).Utenti);
        // A team the user is already in is listed once.
        Premi(SuoiTeam, "icon-aggiungi-plus");
        Attendi(() => Assert.Contains("Progettazione", Dialogo().TextContent));
        Click(() => Dialogo().QuerySelectorAll("li").First(li => li.TextContent.Contains("Progettazione")));
        Agisci(_cut, () => Ok().ClickAsync(new MouseEventArgs()));
        // Choosing a team the user already belongs to leaves Progettazione listed once, not twice.
        Attendi(() => Assert.Equal(["Progettazione", "Amministratori Alfa"], Righe(SuoiTeam)));

        // The page is opened afresh; _cut now refers to the teams page.
        Apri<ClienteTeams>(Alfa, "Progettazione");
        Riga(Teams, "Progettazione");
        Attendi(() => Assert.NotEmpty(Righe(Membri)));
        Premi(Membri, "icon-aggiungi-plus");
        Attendi(() => Assert.Contains("Luca Verdi", Dialogo().TextContent));
        Click(() => Dialogo().QuerySelectorAll("li.e-list-item").First(li => li.TextContent.Contains("Luca Verdi")));
        Click(Ok);
        Attendi(() => Assert.Contains("Luca Verdi", Righe(Membri)));
        Assert.Contains(Luca, S.Teams.Single(t => t.Id == Progettazione).Utenti);
        // A member added again is listed once.
        Premi(Membri, "icon-aggiungi-plus");
        Attendi(() => Assert.Contains("Giulia Bianchi", Dialogo().TextContent));
        Click(() => Dialogo().QuerySelectorAll("li.e-list-item").First(li => li.TextContent.Contains("Giulia Bianchi")));
        Agisci(_cut, () => Ok().ClickAsync(new MouseEventArgs()));
        // Adding an existing member again still leaves one row per member.
        Attendi(() => Assert.Equal(["Giulia Bianchi", "Luca Verdi"], Righe(Membri)));
    }

    [Fact]
    public void Job70_remove_users_from_a_team_from_either_page()
    {
        Apri<ClienteTeams>(Alfa, "Progettazione");
        Riga(Teams, "Amministratori Alfa");
        // The admin team starts with three members; two are selected, the second one with Ctrl
        // held.
        Attendi(() => Assert.Equal(3, Righe(Membri).Length));
        Riga(Membri, "Luca Verdi");
        Riga(Membri, "Sara Conti", true);
        Premi(Membri, "icon-chiudi");
        Conferma("Rimuovere gli utenti selezionati dal team?");
        Attendi(() => Assert.Equal(["Mario Rossi"], Righe(Membri)));
        // Only the one remaining member's id is left in the team's list.
        Assert.Equal([G("20000000-0000-0000-0000-000000000001")], S.Teams.Single(t => t.Id == AmmAlfa).Utenti);

        Apri<ClienteUtenti>(Alfa, "Verdi");
        Riga(Utenti, "Giulia Bianchi");
        Attendi(() => Assert.Equal(["Progettazione"], Righe(SuoiTeam)));
        Riga(SuoiTeam, "Progettazione");
        Premi(SuoiTeam, "icon-chiudi");
        Conferma("Rimuovere l'utente dal team selezionato?");
        Attendi(() => Assert.Empty(Righe(SuoiTeam)));
        Assert.DoesNotContain(Giulia, S.Teams.Single(t => t.Id == Progettazione).Utenti);
    }

    [Fact]
    public void The_only_admin_team_cannot_be_emptied()
    {
        Apri<ClienteTeams>(Beta, "Strutture");
        Riga(Teams, "Amministratori Beta");
        Attendi(() => Assert.Equal(["Mario Rossi"], Righe(Membri)));
        Riga(Membri, "Mario Rossi");
        Premi(Membri, "icon-chiudi");
        // Beta has a single admin team with a single member; removing that member is refused with
        // a service message, and the store still holds one member.
        Attendi(() => Assert.Contains("Impossibile rimuovere tutti gli utenti dall'unico team amministrativo", Servizio()));
        Assert.Single(S.Teams.Single(t => t.Nome == "Amministratori Beta").Utenti);
    }
}
