/*
 * Exercises the work's access page (groups, users and teams) through bUnit against the in-process
 * API. After each action it checks both the rendered cards and the API's Store. Open signs in,
 * answers the browser-size JS call, and renders a dialog provider for confirmations beside the
 * page; by default it then waits until the teams card has items. Card, Items, Pick, Button and Tab
 * find cards by their exact header title and act on their lists and header buttons. Dialog,
 * Choose, Ok, Cerca and Type drive the search or edit dialog, while Confirm accepts the message
 * box drawn by the separate provider.
 */
extern alias api;
using AngleSharp.Dom;
using BlazorPro.BlazorSize;
using Bunit;
using JoinWebUI.Pages;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Syncfusion.Blazor.Popups;
using Xunit;
using Store = api::JoinWebApi.Store;

namespace JoinWebUI.Tests;

/// <summary>Jobs 21-31: who has access to a work (groups, users, teams), at /opere/{id}/gruppi.</summary>
public class GruppiTests : JoinTestContext
{
    /// <summary>
    /// Ids of seeded works, groups, users and teams, named so the Store checks read plainly; G only
    /// parses them.
    /// </summary>
    private static readonly Guid Condominio = G("60000000-0000-0000-0000-000000000001"), Capannone = G("60000000-0000-0000-0000-000000000004"),
        Direzione = G("70000000-0000-0000-0000-000000000002"), Sicurezza = G("70000000-0000-0000-0000-000000000003"),
        Giulia = G("20000000-0000-0000-0000-000000000002"), Luca = G("20000000-0000-0000-0000-000000000003"),
        Paolo = G("20000000-0000-0000-0000-000000000005"), AmmAlfa = G("30000000-0000-0000-0000-000000000001"),
        Progettazione = G("30000000-0000-0000-0000-000000000002");
    /// <summary>
    /// The confirm boxes are drawn in this provider's markup, not the page's, so Confirm waits and
    /// clicks on it.
    /// </summary>
    private IRenderedComponent<SfDialogProvider> _confirm = null!;
    private IRenderedComponent<OperaGruppiUtenti> _page = null!;

    private static Guid G(string s) => Guid.Parse(s);
    /// <summary>
    /// Resolved from the API host's own services, so tests read the server-side data the page
    /// changed, without sending another request.
    /// </summary>
    private Store Store => Api.Services.GetRequiredService<Store>();
    /// <summary>
    /// Returns the group's Teams list when teams is true, otherwise its Utenti; Single throws if
    /// the group no longer exists.
    /// </summary>
    private List<Guid> Members(Guid gruppo, bool teams = false) { var g = Store.Gruppi.Single(g => g.Id == gruppo); return teams ? g.Teams : g.Utenti; }

    private void Open(string email = "mario.rossi@example.com", Guid? opera = null, bool loaded = true)
    {
        SignIn(email);
        // The page asks for the window size through this call; here it always gets a width of
        // 1200.
        JSInterop.Setup<BrowserWindowSize>("window.getElementDimensions", _ => true).SetResult(new BrowserWindowSize { Width = 1200 });
        _confirm = Render<SfDialogProvider>();
        _page = Render<OperaGruppiUtenti>(p => p.Add(x => x.OperaId, opera ?? Condominio));
        // Pass loaded false when the page is expected to fail loading, since the teams card would
        // never fill.
        if (loaded) _page.WaitForAssertion(() => Assert.NotEmpty(Items("Teams dell'opera")), TimeSpan.FromSeconds(10));
    }

    /// <summary>
    /// Single means exactly one card must carry this title; none or two throw.
    /// </summary>
    private IElement Card(string title) => _page.FindAll(".e-card").Single(c => c.QuerySelector(".e-card-header-title")!.TextContent == title);
    private string[] Items(string title) => Card(title).QuerySelectorAll("li .text").Select(e => e.TextContent).ToArray();
    /// <summary>
    /// CtrlKey in the mouse event is what makes a list treat the click as adding to a multiple
    /// selection.
    /// </summary>
    private void Click(Func<IElement> find, bool ctrl = false) => Agisci(_page, () => find().Click(new MouseEventArgs { CtrlKey = ctrl }));
    private void Tab(int i) => Click(() => _page.FindAll("[role=tab]")[i]);
    /// <summary>
    /// Header buttons carry no text, so each is found by the icon class inside its HTML.
    /// </summary>
    private void Button(string title, string icon) => Click(() => Card(title).QuerySelectorAll("button").First(b => b.InnerHtml.Contains(icon)));

    // Selects the named items of a card, the later ones with Ctrl as a multiple selection.
    private void Pick(string title, params string[] names)
    {
        // The first name gets a plain click that replaces the selection, and each later one a Ctrl
        // click; e.g. two names give a click, then a Ctrl click.
        for (var i = 0; i < names.Length; i++)
            Click(() => Card(title).QuerySelectorAll("li").First(li => li.TextContent.Contains(names[i])), i > 0);
    }

    /// <summary>
    /// The only dialog with a content area; while no dialog or two are open, Single throws.
    /// </summary>
    private IElement Dialog() => _page.FindAll(".e-dialog").Single(d => d.QuerySelector(".e-dlg-content") != null);
    private void Choose(string name)
    {
        // The list in the dialog loads asynchronously, so the item is waited for before it is
        // clicked; Ok then confirms the choice.
        _page.WaitForAssertion(() => Assert.Contains(name, Dialog().TextContent));
        Click(() => Dialog().QuerySelectorAll("li.e-list-item").First(li => li.TextContent.Contains(name)));
        Ok();
    }
    private void Ok() => Click(() => Dialog().QuerySelectorAll(".e-footer-content button").First(b => b.TextContent == "OK"));
    private void Cerca() => Click(() => Dialog().QuerySelectorAll("button").First(b => b.TextContent == "Cerca"));
    private void Type(string text) => Agisci(_page, () => Dialog().QuerySelector("input")!.Input(text));

    private void Confirm(string message)
    {
        // Waits for the message itself, then clicks the box's primary button to accept it.
        _confirm.WaitForAssertion(() => Assert.Contains(message, _confirm.Markup));
        Agisci(_confirm, () => _confirm.Find(".e-dlg-service .e-primary").Click());
    }

    [Fact] // job 21
    public void Shows_groups_users_teams_and_the_links_of_the_selected_one()
    {
        Open();
        Assert.Equal(["Committenza", "Direzione lavori", "Sicurezza cantiere"], Items("Gruppi dell'opera"));
        Assert.Equal(["Giulia Bianchi", "Sara Conti", "Mario Rossi"], Items("Utenti dell'opera"));
        Assert.Equal(["Amministratori Alfa", "Progettazione"], Items("Teams dell'opera"));
        Pick("Gruppi dell'opera", "Sicurezza cantiere");
        // The selected group's users and teams load after the selection, hence the wait.
        _page.WaitForAssertion(() => Assert.Equal(["Giulia Bianchi", "Sara Conti"], Items("Utenti del gruppo selezionato")));
        Assert.Equal(["Amministratori Alfa"], Items("Teams del gruppo selezionato"));
        // Tab 1 shows users and tab 2 teams, each with a card of the selected item's groups.
        Tab(1);
        Pick("Utenti dell'opera", "Mario Rossi");
        _page.WaitForAssertion(() => Assert.Equal(["Committenza", "Direzione lavori"], Items("Gruppi dell'utente selezionato")));
        Tab(2);
        Pick("Teams dell'opera", "Amministratori Alfa");
        _page.WaitForAssertion(() => Assert.Equal(["Direzione lavori", "Sicurezza cantiere"], Items("Gruppi del team selezionato")));
    }

    [Fact] // job 22
    public void Creates_a_group_and_ignores_a_blank_name()
    {
        Open();
        Button("Gruppi dell'opera", "icon-aggiungi-plus");
        Assert.Contains("Crea nuovo gruppo di utenti", Dialog().TextContent);
        // A whitespace-only name closes the dialog without creating a group, so the Store still
        // holds three for the work.
        Type("  ");
        Ok();
        Assert.Empty(_page.FindAll(".e-dlg-content"));
        Assert.Equal(3, Store.Gruppi.Count(g => g.OperaId == Condominio));
        Button("Gruppi dell'opera", "icon-aggiungi-plus");
        Type("Collaudatori");
        Ok();
        _page.WaitForAssertion(() => Assert.Contains("Collaudatori", Items("Gruppi dell'opera")));
        Assert.Contains(Store.Gruppi, g => g.OperaId == Condominio && g.Nome == "Collaudatori");
    }

    [Fact] // job 23
    public void Renames_a_group()
    {
        Open();
        Pick("Gruppi dell'opera", "Direzione lavori");
        Button("Gruppi dell'opera", "icon-edita");
        Assert.Contains("Rinomina gruppo di utenti", Dialog().TextContent);
        // The rename dialog opens with the current name already in its input.
        Assert.Equal("Direzione lavori", Dialog().QuerySelector("input")!.GetAttribute("value"));
        Type("Direzione cantiere");
        Ok();
        _page.WaitForAssertion(() => Assert.Contains("Direzione cantiere", Items("Gruppi dell'opera")));
        Assert.Equal("Direzione cantiere", Store.Gruppi.Single(g => g.Id == Direzione).Nome);
    }

    [Fact] // job 24
    public void Deletes_a_group_after_the_confirm()
    {
        Open();
        Pick("Gruppi dell'opera", "Direzione lavori");
        Button("Gruppi dell'opera", "icon-elimina");
        // Nothing is deleted until the confirm box is accepted.
        Confirm("Cancellare il gruppo selezionato?");
        _page.WaitForAssertion(() => Assert.Equal(["Committenza", "Sicurezza cantiere"], Items("Gruppi dell'opera")));
        Assert.DoesNotContain(Store.Gruppi, g => g.Id == Direzione);
    }

    [Fact] // job 25
    public void Adds_a_user_to_a_group_from_either_tab()
    {
        Open();
        Pick("Gruppi dell'opera", "Direzione lavori");
        _page.WaitForAssertion(() => Assert.NotEmpty(Items("Utenti del gruppo selezionato")));
        Button("Utenti del gruppo selezionato", "icon-aggiungi-plus");
        // The user search loads after the dialog opens; the wait ends once its entries are shown.
        _page.WaitForAssertion(() => Assert.Contains("Alfa Costruzioni", Dialog().TextContent));
        Assert.Contains("Beta Ingegneria", Dialog().TextContent);
        Choose("Luca Verdi");
        _page.WaitForAssertion(() => Assert.Contains("Luca Verdi", Items("Utenti del gruppo selezionato")));
        Assert.Contains(Luca, Members(Direzione));

        Tab(1);
        Assert.Contains("Luca Verdi", Items("Utenti dell'opera"));
        // The same add is done from the user side: a group is given to a selected user.
        Pick("Utenti dell'opera", "Mario Rossi");
        _page.WaitForAssertion(() => Assert.NotEmpty(Items("Gruppi dell'utente selezionato")));
        Button("Gruppi dell'utente selezionato", "icon-aggiungi-plus");
        Choose("Sicurezza cantiere");
        _page.WaitForAssertion(() => Assert.Contains("Sicurezza cantiere", Items("Gruppi dell'utente selezionato")));
        // The picked user's id must now be in the group's Utenti in the Store.
        Assert.Contains(G("20000000-0000-0000-0000-000000000001"), Members(Sicurezza));
    }

    [Fact] // job 26
    public void Removes_users_from_a_group()
    {
        Open();
        Pick("Gruppi dell'opera", "Sicurezza cantiere");
        _page.WaitForAssertion(() => Assert.NotEmpty(Items("Utenti del gruppo selezionato")));
        // Two users selected with Ctrl are removed by one delete and one confirm.
        Pick("Utenti del gruppo selezionato", "Giulia Bianchi", "Sara Conti");
        Button("Utenti del gruppo selezionato", "icon-elimina");
        Confirm("Rimuovere gli utenti selezionati dal gruppo?");
        _page.WaitForAssertion(() => Assert.Empty(Items("Utenti del gruppo selezionato")));
        Assert.Empty(Members(Sicurezza));
        // Removal is per group: a removed user stays in the other groups it belongs to.
        Assert.Contains(Giulia, Members(Direzione));
    }

    [Fact] // job 27
    public void Adds_a_team_to_a_group_from_either_tab()
    {
        Open();
        Pick("Gruppi dell'opera", "Committenza");
        _page.WaitForAssertion(() => Assert.NotEmpty(Items("Utenti del gruppo selezionato")));
        Button("Teams del gruppo selezionato", "icon-aggiungi-plus");
        Choose("Amministratori Alfa");
        _page.WaitForAssertion(() => Assert.Contains("Amministratori Alfa", Items("Teams del gruppo selezionato")));
        // The group picked at the start is checked by its inline id, on its Teams list.
        Assert.Contains(AmmAlfa, Members(G("70000000-0000-0000-0000-000000000005"), true));

        Tab(2);
        Pick("Teams dell'opera", "Progettazione");
        // The team starts with one group, so the added group is the only change.
        _page.WaitForAssertion(() => Assert.Equal(["Direzione lavori"], Items("Gruppi del team selezionato")));
        Button("Gruppi del team selezionato", "icon-aggiungi-plus");
        Choose("Sicurezza cantiere");
        _page.WaitForAssertion(() => Assert.Contains("Sicurezza cantiere", Items("Gruppi del team selezionato")));
        Assert.Contains(Progettazione, Members(Sicurezza, true));
    }

    [Fact] // job 28
    public void Removes_teams_from_a_group()
    {
        Open();
        Tab(2);
        Pick("Teams dell'opera", "Amministratori Alfa");
        _page.WaitForAssertion(() => Assert.Equal(2, Items("Gruppi del team selezionato").Length));
        // Both groups selected, one delete removes the team from both of them.
        Pick("Gruppi del team selezionato", "Direzione lavori", "Sicurezza cantiere");
        Button("Gruppi del team selezionato", "icon-elimina");
        Confirm("Rimuovere il team dai gruppi selezionati?");
        _page.WaitForAssertion(() => Assert.Empty(Items("Gruppi del team selezionato")));
        Assert.DoesNotContain(AmmAlfa, Members(Direzione, true));
        Assert.DoesNotContain(AmmAlfa, Members(Sicurezza, true));
    }

    [Fact] // job 29: out of every group of the work at once
    public void Removes_a_user_from_the_whole_work()
    {
        Open();
        Tab(1);
        Pick("Utenti dell'opera", "Giulia Bianchi");
        Button("Utenti dell'opera", "icon-elimina");
        Confirm("Rimuovere l'utente selezionato da tutti i gruppi dell'opera?");
        _page.WaitForAssertion(() => Assert.Equal(["Sara Conti", "Mario Rossi"], Items("Utenti dell'opera")));
        // No group of the work may still list the user; groups of other works are not checked.
        Assert.DoesNotContain(Store.Gruppi, g => g.OperaId == Condominio && g.Utenti.Contains(Giulia));
    }

    [Fact] // job 30
    public void Removes_a_team_from_the_whole_work()
    {
        Open();
        Tab(2);
        Pick("Teams dell'opera", "Amministratori Alfa");
        Button("Teams dell'opera", "icon-elimina");
        Confirm("Rimuovere il team selezionato da tutti i gruppi dell'opera?");
        _page.WaitForAssertion(() => Assert.Equal(["Progettazione"], Items("Teams dell'opera")));
        Assert.DoesNotContain(Store.Gruppi, g => g.OperaId == Condominio && g.Teams.Contains(AmmAlfa));
    }

    [Fact] // job 31: nothing is sent until a group is given
    public void A_user_put_in_the_list_stays_once_given_a_group()
    {
        Open();
        Tab(1);
        Button("Utenti dell'opera", "icon-aggiungi-plus");
        Choose("Luca Verdi");
        _page.WaitForAssertion(() => Assert.Contains("Luca Verdi", Items("Utenti dell'opera")));
        // Putting a user in the list sends nothing, so no group of the work holds them yet.
        Assert.DoesNotContain(Store.Gruppi, g => g.OperaId == Condominio && g.Utenti.Contains(Luca));
        Pick("Utenti dell'opera", "Luca Verdi");
        Button("Gruppi dell'utente selezionato", "icon-aggiungi-plus");
        Choose("Direzione lavori");
        _page.WaitForAssertion(() => Assert.Contains("Direzione lavori", Items("Gruppi dell'utente selezionato")));
        // Only giving the user a group stores the membership.
        Assert.Contains(Luca, Members(Direzione));
    }

    [Fact] // job 25: Escape cancels the group search, so the add button opens it again
    public void Escape_closes_the_group_search_until_the_add_button_opens_it_again()
    {
        Open();
        Tab(1);
        Pick("Utenti dell'opera", "Mario Rossi");
        _page.WaitForAssertion(() => Assert.NotEmpty(Items("Gruppi dell'utente selezionato")));
        Button("Gruppi dell'utente selezionato", "icon-aggiungi-plus");
        _page.WaitForAssertion(() => Assert.Contains("Sicurezza cantiere", Dialog().TextContent));
        // After Escape, picking another user must not reopen the search; only the add button does.
        Agisci(_page, () => Dialog().KeyDown(new KeyboardEventArgs { Key = "Escape" }));
        Pick("Utenti dell'opera", "Giulia Bianchi");
        Assert.Empty(_page.FindAll(".e-dlg-content"));
        Button("Gruppi dell'utente selezionato", "icon-aggiungi-plus");
        _page.WaitForAssertion(() => Assert.Contains("Sicurezza cantiere", Dialog().TextContent));
    }

    [Fact] // job 31: the user search opened again while its first load is on the way
    public void The_user_search_reopened_while_loading_lists_each_user_once()
    {
        // Two answers to the known-users path are expected; the HttpClient registered next sends
        // through Risposte, so the test can tell when both have been read.
        var risposte = new Risposte("utenti/get-utenti-noti", 2);
        Services.AddScoped(_ => Api.CreateDefaultClient(new Uri("http://localhost/api/"), risposte));
        Open();
        Tab(1);
        IElement Add() => Card("Utenti dell'opera").QuerySelectorAll("button").First(b => b.InnerHtml.Contains("icon-aggiungi-plus"));
        // Open, cancel and reopen run in one action, so the renderer cannot go on with the first
        // load before the second starts.
        Agisci(_page, () =>
        {
            Add().Click();
            Dialog().QuerySelectorAll(".e-footer-content button").First(b => b.TextContent == "Annulla").Click();
            Add().Click();
            // Both answers are in before the renderer goes on with either load.
            Assert.True(risposte.Attese.Wait(TimeSpan.FromSeconds(10)));
        });
        Attendi(_page, () => Assert.Contains("Luca Verdi", Dialog().TextContent));
        // Despite two loads landing, the user appears once in the list.
        Assert.Single(Dialog().QuerySelectorAll("li.e-list-item"), li => li.TextContent.Contains("Luca Verdi"));
    }

    [Fact] // job 25: a user already in the group
    public void A_user_added_again_to_a_group_is_listed_once()
    {
        Open();
        Pick("Gruppi dell'opera", "Direzione lavori");
        _page.WaitForAssertion(() => Assert.Equal(["Giulia Bianchi", "Mario Rossi"], Items("Utenti del gruppo selezionato")));
        Button("Utenti del gruppo selezionato", "icon-aggiungi-plus");
        _page.WaitForAssertion(() => Assert.Contains("Giulia Bianchi", Dialog().TextContent));
        Click(() => Dialog().QuerySelectorAll("li.e-list-item").First(li => li.TextContent.Contains("Giulia Bianchi")));
        // ClickAsync is awaited in the action, so the list can be checked right after without a
        // wait: adding a user already in the group leaves it unchanged.
        Agisci(_page, () => Dialog().QuerySelectorAll(".e-footer-content button").First(b => b.TextContent == "OK").ClickAsync(new MouseEventArgs()));
        Assert.Equal(["Giulia Bianchi", "Mario Rossi"], Items("Utenti del gruppo selezionato"));
    }

    [Fact]
    public void Cerca_finds_by_full_email_a_user_not_known_and_nobody_for_an_email_no_user_has()
    {
        // Signs in as another user on another work, whose list of known users differs.
        Open("luca.verdi@alfacostruzioni.it", Capannone);
        Pick("Gruppi dell'opera", "Consulenti esterni");
        _page.WaitForAssertion(() => Assert.NotEmpty(Items("Utenti del gruppo selezionato")));
        Button("Utenti del gruppo selezionato", "icon-aggiungi-plus");
        _page.WaitForAssertion(() => Assert.Contains("Sara Conti", Dialog().TextContent));
        // The first list holds only known users; a full email finds someone outside it.
        Assert.DoesNotContain("Paolo", Dialog().TextContent);
        Type("nessuno@example.com");
        Cerca();
        // An email no user has gives the empty-result message.
        _page.WaitForAssertion(() => Assert.Contains("Nessun utente trovato", Dialog().TextContent));
        Type("paolo.gialli@betaingegneria.it");
        Cerca();
        // The found user shows up under the section for other known users, and can be chosen and
        // added like any other.
        _page.WaitForAssertion(() => Assert.Contains("[Altri utenti conosciuti]", Dialog().TextContent));
        Choose("Paolo Gialli");
        _page.WaitForAssertion(() => Assert.Contains("Paolo Gialli", Items("Utenti del gruppo selezionato")));
        Assert.Contains(Paolo, Members(G("70000000-0000-0000-0000-000000000001")));
    }

    [Fact]
    public void A_duplicate_group_name_and_an_unknown_work_show_their_banners()
    {
        Open();
        Button("Gruppi dell'opera", "icon-aggiungi-plus");
        Type("sicurezza cantiere");
        Ok();
        // A name that differs from an existing one only in case is refused with a banner, and the
        // count stays three.
        _page.WaitForAssertion(() => Assert.Contains("Errore creazione nuovo gruppo", _page.Markup));
        Assert.Equal(3, Store.Gruppi.Count(g => g.OperaId == Condominio));

        // A random work id makes the page load fail, so the wait for the teams card is skipped.
        Open(opera: Guid.NewGuid(), loaded: false);
        _page.WaitForAssertion(() => Assert.Contains("Errore download opera", _page.Markup));
    }

    /// <summary>Counts the answers to one path down, each read in full before it counts.</summary>
    private sealed class Risposte(string path, int attese) : DelegatingHandler
    {
        /// <summary>
        /// Starts at the number of answers expected; each matching answer signals once, and Wait
        /// returns true when it reaches zero. A further matching answer would make Signal throw,
        /// since the count cannot drop below zero.
        /// </summary>
        public readonly CountdownEvent Attese = new(attese);

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
        {
            // Off the renderer's context, which the test holds while the answers come in.
            var response = await Task.Run(() => base.SendAsync(request, token)).ConfigureAwait(false);
            // Matched by the end of the path, so the base address and query string do not matter.
            if (request.RequestUri!.AbsolutePath.EndsWith(path))
            {
                // The body is buffered before signalling, so once Wait returns both answers have
                // been read in full.
                await response.Content.LoadIntoBufferAsync().ConfigureAwait(false);
                Attese.Signal();
            }
            return response;
        }
    }
}
