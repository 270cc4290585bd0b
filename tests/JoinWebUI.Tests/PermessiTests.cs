/*
 * Drives the client-permissions page through bUnit against an in-process API, then checks both
 * what the page shows and what the API's Store holds afterwards. Every test starts with Apri,
 * which signs in, renders ClientePermessi for one client, waits for the load and selects a subject
 * so that the permissions card has rows. Cards are found by their header title and buttons by the
 * icon class inside them. Righe turns each grid row into a text such as "Residenziale +Editore
 * +Revisore", so one assertion can compare a whole table. The dialog helpers open drop-downs, pick
 * items and tick role check boxes, and every action goes through Agisci with the rendered page.
 */
extern alias api;
using AngleSharp.Dom;
using Bunit;
using JoinWebUI.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using ModelData.Utilities;
using Xunit;
using Store = api::JoinWebApi.Store;

namespace JoinWebUI.Tests;

/// <summary>Jobs 71-76: a client's permissions by subject and by object, filtered by a user; grant, change, revoke.</summary>
public class PermessiTests : JoinTestContext
{
    /// <summary>
    /// Card titles as the page renders them; Card compares them exactly with the header text, so
    /// any wording change on the page must be copied here.
    /// </summary>
    private const string Soggetti = "Soggetti di permesso", SuoiOggetti = "Oggetti su cui il soggetto selezionato ha permessi",
        Oggetti = "Oggetti di permesso", SuoiSoggetti = "Soggetti con permessi sull'oggetto selezionato";
    /// <summary>
    /// Fixed ids that the tests compare against Store records after a grant, change or revoke; each
    /// field is named after the entry the page shows for it.
    /// </summary>
    private static readonly Guid Alfa = G("10000000-0000-0000-0000-000000000001"), Progettazione = G("30000000-0000-0000-0000-000000000002"),
        VillaColli = G("60000000-0000-0000-0000-000000000002"), Infrastrutture = G("40000000-0000-0000-0000-000000000002"), Editore = G("a1000000-0000-0000-0000-000000000002"),
        Lettore = G("a1000000-0000-0000-0000-000000000003"), Revisore = G("a1000000-0000-0000-0000-000000000004");
    /// <summary>
    /// Read from the API host's service provider on every use, so assertions see the Store as it is
    /// after the page has saved.
    /// </summary>
    private Store S => Api.Services.GetRequiredService<Store>();
    /// <summary>
    /// Set by Apri; every helper below reads it, so Apri must run first in each test.
    /// </summary>
    private IRenderedComponent<IComponent> _cut = null!;

    /// <summary>
    /// Guid.Parse throws on a malformed literal, so a typo in one of the ids above fails the whole
    /// class when its type is initialised.
    /// </summary>
    private static Guid G(string s) => Guid.Parse(s);

    private void Apri()
    {
        // Sign-in comes before Render so the page loads as this user.
        SignIn("mario.rossi@example.com");
        // Rendered through a fragment rather than Render<ClientePermessi>, so _cut is typed as
        // IComponent and every lookup goes through markup.
        _cut = Render(b =>
        {
            b.OpenComponent<ClientePermessi>(0);
            b.AddComponentParameter(1, "ClienteId", Alfa);
            b.CloseComponent();
        });
        // Revisore appears once the role columns of the permissions card have loaded; its rows may
        // still be empty at this point.
        Attendi(() => Assert.Contains("Revisore", Card(SuoiOggetti).TextContent));
        // The permissions come last in the load: select a subject, refreshing until its permissions show.
        Riga(Soggetti, "Progettazione");
        Attendi(() =>
        {
            Premi(SuoiOggetti, "icon-aggiorna");
            Assert.NotEmpty(Righe(SuoiOggetti));
        });
    }

    /// <summary>
    /// Binds the shared wait helper to this rendered page, so test bodies pass only the check.
    /// </summary>
    private void Attendi(Action verifica) => Attendi(_cut, verifica);

    /// <summary>
    /// Takes a finder rather than an element, so the element is looked up again at click time,
    /// after any earlier re-render has replaced the node.
    /// </summary>
    private void Click(Func<IElement> find) => Agisci(_cut, () => find().Click(new MouseEventArgs()));
    /// <summary>
    /// Single throws if no card, or more than one, carries the title; the null-forgiving header
    /// lookup throws on any card without a header title.
    /// </summary>
    private IElement Card(string titolo) => _cut.FindAll(".e-card").Single(c => c.QuerySelector(".e-card-header-title")!.TextContent == titolo);
    /// <summary>
    /// Header buttons have no text, so each is recognised by the icon class in its inner HTML, and
    /// the first match is taken.
    /// </summary>
    private IElement Bottone(string card, string icona) => Card(card).QuerySelectorAll(".e-card-header button").First(b => b.InnerHtml.Contains(icona));
    private void Premi(string card, string icona) => Click(() => Bottone(card, icona));
    /// <summary>
    /// Tree rows put the name in a div next to an expand arrow; Trim strips the arrows and spaces,
    /// so "▾ Residenziale" becomes "Residenziale", and a cell without a div uses its own text.
    /// </summary>
    private static string Nome(IElement td) => (td.QuerySelector("div") ?? td).TextContent.Trim('▾', '▸', ' ');

    // Each row as its name followed by its roles: "+Ruolo" explicit (green), "~Ruolo" inherited (grey).
    private string[] Righe(string card)
    {
        // Header texts by position, so the cell at index i of a row is labelled with the title of
        // column i.
        var colonne = Card(card).QuerySelectorAll("th").Select(th => th.TextContent).ToList();
        // The first cell gives the name, and each cell holding a check icon adds " +" (green) or "
        // ~" plus its column title; a row with no checks is just its name.
        return Card(card).QuerySelectorAll("tr.e-row").Select(r => Nome(r.Children[0]) + string.Concat(r.Children.Select((td, i) =>
            td.QuerySelector(".icon-conferma") is { } v ? (v.ClassList.Contains("color-green") ? " +" : " ~") + colonne[i] : ""))).ToArray();
    }
    /// <summary>
    /// The grid selects a row when its first cell is clicked; if the name appears twice in the
    /// card, the first row wins.
    /// </summary>
    private void Riga(string card, string nome) => Click(() => Card(card).QuerySelectorAll("tr.e-row").First(r => Nome(r.Children[0]) == nome).Children[0]);

    /// <summary>
    /// Of all .e-dialog elements, only the one with a .e-dlg-content child is taken, and Single
    /// throws if there are none or several.
    /// </summary>
    private IElement Dialogo() => _cut.FindAll(".e-dialog").Single(d => d.QuerySelector(".e-dlg-content") != null);
    /// <summary>
    /// OK is matched by its exact text; tests read its disabled attribute to check that the dialog
    /// refuses incomplete input.
    /// </summary>
    private IElement Ok() => Dialogo().QuerySelectorAll(".e-footer-content button").First(b => b.TextContent == "OK");
    // Opens the drop-down list after that label and gives its items.
    private string[] Tendina(string etichetta)
    {
        // Each field is a d-flex div whose first child is the label, such as "Soggetto:"; clicking
        // that field's listbox opens its popup.
        Click(() => Dialogo().QuerySelectorAll(".e-dlg-content div.d-flex").First(d => d.FirstElementChild!.TextContent == etichetta).QuerySelector("[role=listbox]")!);
        // Read after the click, and only from a popup inside the dialog that carries the open
        // class.
        return Dialogo().QuerySelectorAll(".e-popup-open li").Select(li => li.TextContent).ToArray();
    }
    private void Scegli(string etichetta, string voce)
    {
        // The list is opened first, because the item lookup only searches an open popup.
        Tendina(etichetta);
        Click(() => Dialogo().QuerySelectorAll(".e-popup-open li").First(li => li.TextContent == voce));
    }
    /// <summary>
    /// Finds the first role row whose text contains the role name, then raises its check box's
    /// change event with the new value instead of clicking it.
    /// </summary>
    private void Spunta(string ruolo, bool si) => Agisci(_cut, () => Dialogo().QuerySelectorAll("tr.e-row")
        .First(r => r.TextContent.Contains(ruolo)).QuerySelector("input[type=checkbox]")!.Change(si));

    [Fact]
    public void Job71_by_subject_explicit_roles_and_those_inherited_down_the_tree()
    {
        Apri();
        // Seven subjects in tree order: two teams, a sector, a work, and then the work's three
        // groups.
        Assert.Equal(["Amministratori Alfa", "Progettazione", "Residenziale", "Condominio Via Roma", "Committenza", "Direzione lavori", "Sicurezza cantiere"],
            Card(Soggetti).QuerySelectorAll("tr.e-row").Select(r => Nome(r.Children[0])));
        // Editore is inheritable, Revisore is not: only Editore goes down to the works and projects of the sector.
        Attendi(() => Assert.Equal(["Alfa Costruzioni", "Residenziale +Editore +Revisore", "Condominio Via Roma ~Editore", "Architettonico ~Editore",
            "Strutturale ~Editore", "Villa Colli ~Editore", "Ampliamento ~Editore"], Righe(SuoiOggetti)));
    }

    [Fact]
    public void Job72_by_object_with_the_roles_inherited_from_its_ancestors()
    {
        Apri();
        // The second tab lists objects instead of subjects.
        Click(() => _cut.FindAll("[role=tab]")[1]);
        Riga(Oggetti, "Architettonico");
        // Waits for a row that appears only once the permissions have loaded, then reads the card
        // once for an exact comparison.
        Attendi(() => Assert.Contains("Direzione lavori ~Lettore", Righe(SuoiSoggetti)));
        var righe = Righe(SuoiSoggetti);
        // Progettazione inherits Editore from its sector, and not its non-inheritable Revisore.
        Assert.Equal(["Amministratori Alfa ~Amministratore", "Progettazione ~Editore", "Residenziale", "Condominio Via Roma", "Direzione lavori ~Lettore"], righe);
    }

    [Fact]
    public void Job73_filter_the_subjects_by_a_user_and_clear_the_filter()
    {
        Apri();
        // The filter button sits outside the cards, so it is found among all buttons by its search
        // icon.
        Click(() => _cut.FindAll("button").First(b => b.InnerHtml.Contains("icon-trova")));
        Attendi(() => Assert.Contains("Giulia Bianchi", Dialogo().TextContent));
        // Picking a user in the dialog changes nothing on the page until OK is pressed.
        Click(() => Dialogo().QuerySelectorAll("li.e-list-item").First(li => li.TextContent.Contains("Giulia Bianchi")));
        Click(Ok);
        // With the filter on, five of the seven subjects remain.
        Attendi(() => Assert.Equal(["Progettazione", "Residenziale", "Condominio Via Roma", "Direzione lavori", "Sicurezza cantiere"],
            Card(Soggetti).QuerySelectorAll("tr.e-row").Select(r => Nome(r.Children[0]))));
        // The input shows the chosen user's name as the current filter.
        Assert.Equal("Giulia Bianchi", _cut.Find("#mainDiv input").GetAttribute("value"));
        // The clear icon removes the filter: all seven subjects return and the input is empty, and
        // a missing value attribute counts as empty.
        Click(() => _cut.FindAll("button").First(b => b.InnerHtml.Contains("icon-chiudi")));
        Attendi(() => Assert.Equal(7, Card(Soggetti).QuerySelectorAll("tr.e-row").Length));
        Assert.Equal("", _cut.Find("#mainDiv input").GetAttribute("value") ?? "");
    }

    [Fact]
    public void Job74_grant_a_team_a_role_on_a_work()
    {
        Apri();
        Click(() => _cut.FindAll("[role=tab]")[1]);
        Riga(Oggetti, "Villa Colli");
        // The add button becomes enabled only after the object's permissions have loaded, so the
        // test waits for it instead of clicking at once.
        Attendi(() => Assert.False(Bottone(SuoiSoggetti, "icon-aggiungi-plus").HasAttribute("disabled")));
        Premi(SuoiSoggetti, "icon-aggiungi-plus");
        Attendi(() => Assert.Contains("Nuovo permesso", Dialogo().TextContent));
        // OK stays disabled in the empty dialog and with only a subject chosen; it is enabled only
        // once a role is also ticked.
        Assert.True(Ok().HasAttribute("disabled"));
        Scegli("Soggetto:", "Progettazione");
        Assert.True(Ok().HasAttribute("disabled"));
        Spunta("Revisore", true);
        Assert.False(Ok().HasAttribute("disabled"));
        Click(Ok);
        // The new row shows the granted role as explicit, next to the Editore inherited from the
        // sector.
        Attendi(() => Assert.Contains("Progettazione ~Editore +Revisore", Righe(SuoiSoggetti)));
        // The saved record holds the object's type as well as its id: a work is stored as
        // Aggregazione, and RuoliIds holds only the ticked role.
        var p = S.Permessi.Single(p => p.SoggettoId == Progettazione && p.OggettoId == VillaColli);
        Assert.Equal(TipiOggettoPermessi.Aggregazione, p.OggettoTipo);
        Assert.Equal([Revisore], p.RuoliIds);
    }

    [Fact]
    public void Job74_another_sector_drops_the_work_and_project_chosen_under_the_first()
    {
        Apri();
        // Granting from the subject view targets the selected subject, and the dialog picks the
        // object through its sector, work and project fields.
        Premi(SuoiOggetti, "icon-aggiungi-plus");
        Attendi(() => Assert.Contains("Nuovo permesso", Dialogo().TextContent));
        Scegli("Settore:", "Residenziale");
        Scegli("Opera:", "Villa Colli");
        Scegli("Progetto:", "Ampliamento");
        // Choosing a second sector must clear the work and project chosen under the first, so the
        // permission lands on the sector itself.
        Scegli("Settore:", "Infrastrutture");
        Spunta("Lettore", true);
        Click(Ok);
        // Waits on the Store rather than the page, because the new object may not be among the
        // rows shown.
        Attendi(() => Assert.Contains(S.Permessi, p => p.SoggettoId == Progettazione && p.RuoliIds.Contains(Lettore)));
        var p = S.Permessi.Single(p => p.SoggettoId == Progettazione && p.RuoliIds.Contains(Lettore));
        Assert.Equal((TipiOggettoPermessi.Settore, Infrastrutture), (p.OggettoTipo, p.OggettoId));
    }

    [Fact]
    public void Job75_change_the_roles_of_a_permission()
    {
        Apri();
        // Selects the subject's explicit permission row; edit and revoke act on the selected row.
        Riga(SuoiOggetti, "Residenziale");
        Premi(SuoiOggetti, "icon-edita");
        Attendi(() => Assert.Contains("Modifica permesso", Dialogo().TextContent));
        // One role is unticked and another ticked, so the dialog must send the whole new set of
        // roles.
        Spunta("Revisore", false);
        Spunta("Lettore", true);
        Click(Ok);
        // The inherited marks on the rows below the sector change with it.
        Attendi(() => Assert.Contains("Residenziale +Editore +Lettore", Righe(SuoiOggetti)));
        Assert.Contains("Villa Colli ~Editore ~Lettore", Righe(SuoiOggetti));
        // Single also proves that editing replaced the record instead of adding a second one.
        Assert.Equal([Editore, Lettore], S.Permessi.Single(p => p.SoggettoId == Progettazione).RuoliIds);
    }

    [Fact]
    public void Job76_revoke_a_permission()
    {
        Apri();
        Riga(SuoiOggetti, "Residenziale");
        Premi(SuoiOggetti, "icon-elimina");
        // Revoking the only explicit permission also removes every inherited row, leaving the card
        // empty; no confirmation is answered here.
        Attendi(() => Assert.Empty(Righe(SuoiOggetti)));
        Assert.DoesNotContain(S.Permessi, p => p.SoggettoId == Progettazione);
    }

    [Fact]
    public void A_role_of_restricted_visibility_has_no_column_and_no_mark()
    {
        Apri();
        Riga(Soggetti, "Amministratori Alfa");
        Attendi(() => Assert.Equal("Alfa Costruzioni +Amministratore", Righe(SuoiOggetti)[0]));
        // Only these six headers exist, so a role the page hides has no column and no mark in any
        // row.
        Assert.Equal(["Nome", "Tipo", "Amministratore", "Editore", "Lettore", "Revisore"], Card(SuoiOggetti).QuerySelectorAll("th").Select(th => th.TextContent));
    }

    [Fact]
    public void In_the_object_view_only_team_and_group_rows_can_be_edited_or_revoked()
    {
        Apri();
        Click(() => _cut.FindAll("[role=tab]")[1]);
        // On a work, the sector's row carries inherited roles while the group's row is explicit.
        Riga(Oggetti, "Condominio Via Roma");
        Attendi(() => Assert.Contains("Direzione lavori +Lettore", Righe(SuoiSoggetti)));
        Riga(SuoiSoggetti, "Residenziale");
        // Selecting the sector's row disables edit and revoke; selecting the group's row enables
        // them.
        Attendi(() => Assert.True(Bottone(SuoiSoggetti, "icon-edita").HasAttribute("disabled")));
        Assert.True(Bottone(SuoiSoggetti, "icon-elimina").HasAttribute("disabled"));
        Riga(SuoiSoggetti, "Direzione lavori");
        Attendi(() => Assert.False(Bottone(SuoiSoggetti, "icon-edita").HasAttribute("disabled")));
        Assert.False(Bottone(SuoiSoggetti, "icon-elimina").HasAttribute("disabled"));
    }

    [Fact]
    public void Groups_are_offered_only_for_the_chosen_work()
    {
        Apri();
        Click(() => _cut.FindAll("[role=tab]")[1]);
        // A sector is offered no groups, and a work is offered its three groups.
        foreach (var (oggetto, gruppi) in new[] { ("Residenziale", new string[0]), ("Condominio Via Roma", ["Committenza", "Direzione lavori", "Sicurezza cantiere"]) })
        {
            Riga(Oggetti, oggetto);
            Premi(SuoiSoggetti, "icon-aggiungi-plus");
            Attendi(() => Assert.Contains("Nuovo permesso", Dialogo().TextContent));
            // Setting the subject type to Gruppo fills the subject list with groups only.
            Scegli("Tipo:", "Gruppo");
            Assert.Equal(gruppi, Tendina("Soggetto:"));
            // Cancel closes the dialog so that the next pass opens a fresh one.
            Click(() => Dialogo().QuerySelectorAll(".e-footer-content button").First(b => b.TextContent == "Annulla"));
        }
    }
}
