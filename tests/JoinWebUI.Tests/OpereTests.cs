/*
 * Exercises the works list and the work edit page against the in-process API and its Store. Lista
 * signs in, answers the list's browser-size JS call with a width of 1200, renders OpereList and
 * waits for cards. Edit navigates to a create or edit URL before rendering OperaEdit, since the
 * page reads clienteId from the query. Scegli, Spunta and NuovoTag drive the dropdown, the tag
 * list box and the new-tag dialog, each waiting through Attendi for the markup to change before
 * going on. Results are checked in both the markup and the Store.
 */
extern alias api;
using BlazorPro.BlazorSize;
using Bunit;
using JoinWebUI.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Store = api::JoinWebApi.Store;

namespace JoinWebUI.Tests;

/// <summary>Jobs 6-11: the works list, search, delete, create and edit a work, a new tag from the edit page.</summary>
public class OpereTests : JoinTestContext
{
    /// <summary>
    /// Ids of a seeded client and of the seeded work Villa, used in URLs and Store lookups.
    /// </summary>
    private static readonly Guid Alfa = Guid.Parse("10000000-0000-0000-0000-000000000001");
    private static readonly Guid Villa = Guid.Parse("60000000-0000-0000-0000-000000000002");
    private Store S => Api.Services.GetRequiredService<Store>();
    private NavigationManager Nav => Services.GetRequiredService<NavigationManager>();

    private IRenderedComponent<OpereList> Lista(string email = "giulia.bianchi@example.com")
    {
        SignIn(email);
        // The list asks JS for the size of clientsList, and the fixed answer of width 1200 keeps
        // its layout the same on every run.
        JSInterop.Setup<BrowserWindowSize>("window.getElementDimensions", "clientsList").SetResult(new() { Width = 1200 });
        var cut = Render<OpereList>();
        Attendi(cut, () => Assert.NotEmpty(cut.FindAll(".e-card")));
        return cut;
    }

    private static string[] Titoli(IRenderedComponent<OpereList> cut) => cut.FindAll(".e-card-header-title").Select(t => t.TextContent).ToArray();

    private IRenderedComponent<OperaEdit> Edit(string url, Guid? operaId = null)
    {
        SignIn("giulia.bianchi@example.com");
        // Navigation comes first because the page takes values such as clienteId from the current
        // URL when it renders.
        Nav.NavigateTo(url);
        var cut = Render<OperaEdit>(p => p.Add(x => x.OperaId, operaId));
        // The tag list box filling in marks the page as loaded.
        Attendi(cut, () => Assert.NotEmpty(cut.FindAll(".e-listbox-wrapper li")));
        return cut;
    }

    private void Scegli(IRenderedComponent<OperaEdit> cut, int dropDown, string voce)
    {
        // dropDown indexes the .e-ddl inputs in page order. Items appear only after the input is
        // clicked, so the wait comes before choosing.
        Agisci(cut, () => cut.FindAll(".e-ddl .e-input")[dropDown].Click());
        Attendi(cut, () => Assert.Contains(cut.FindAll(".e-ddl li"), li => li.TextContent == voce));
        Agisci(cut, () => cut.FindAll(".e-ddl li").Single(li => li.TextContent == voce).Click());
    }

    private void Spunta(IRenderedComponent<OperaEdit> cut, string tag)
    {
        AngleSharp.Dom.IElement Voce() => cut.FindAll(".e-listbox-wrapper li").Single(li => li.TextContent == tag);
        // A click toggles the item, so the wait is for aria-selected to differ from its value
        // before the click, not for a fixed value.
        var prima = Voce().GetAttribute("aria-selected");
        Agisci(cut, () => Voce().Click());
        Attendi(cut, () => Assert.NotEqual(prima, Voce().GetAttribute("aria-selected")));
    }

    private void NuovoTag(IRenderedComponent<OperaEdit> cut, string nome)
    {
        Agisci(cut, () => cut.FindAll("button").Single(b => b.TextContent == "Aggiungi nuovo tag").Click());
        Attendi(cut, () => cut.Find(".e-dialog input"));
        // A blank name is never typed, so OK is pressed on an empty input.
        if (nome != "") Agisci(cut, () => cut.Find(".e-dialog input").Input(nome));
        Agisci(cut, () => cut.FindAll(".e-dialog button").Single(b => b.TextContent == "OK").Click());
    }

    [Fact]
    public void Job6_works_grouped_by_client_and_sector()
    {
        var cut = Lista();
        // Maps each client's h4 name to its sectors, each written as sector: titles and joined
        // with " | ", so the asserts compare one string per client.
        var gruppi = cut.FindAll("#clientsList > ul > li").ToDictionary(li => li.QuerySelector("h4")!.TextContent,
            li => string.Join(" | ", li.QuerySelectorAll("ul > li").Select(s => s.QuerySelector(".h5")!.TextContent + ": " +
                string.Join(", ", s.QuerySelectorAll(".e-card-header-title").Select(t => t.TextContent)))));
        Assert.Equal("Residenziale: Condominio Via Roma, Villa Colli | Infrastrutture: Ponte sul Serio", gruppi["Alfa Costruzioni"]);
        Assert.Equal("Strutturale: Capannone Nord | Impianti: Ospedale Est", gruppi["Beta Ingegneria"]);
    }

    [Fact]
    public void Job7_search_by_tag_and_show_the_tags()
    {
        var cut = Lista();
        // The tag: prefix searches only tags.
        Agisci(cut, () => cut.Find("#SearchBox").Input("tag:gara"));
        Attendi(cut, () => Assert.Equal(["Ponte sul Serio"], Titoli(cut)));
        // The switch shows tag badges, compared sorted so their order on the card does not matter.
        Agisci(cut, () => cut.Find(".e-switch-wrapper input").Change(true));
        Attendi(cut, () => Assert.Equal(["Gara", "Urgente"], cut.FindAll(".badge-tag").Select(b => b.TextContent).Order()));
    }

    [Fact]
    public void Job8_delete_a_work_after_the_confirm()
    {
        var cut = Lista();
        // The card's first button asks for deletion. The confirm dialog names the work before OK
        // removes it from the list and the Store.
        Agisci(cut, () => cut.FindAll(".e-card").Single(c => c.QuerySelector(".e-card-header-title")!.TextContent == "Villa Colli").QuerySelector("button")!.Click());
        Attendi(cut, () => Assert.Contains("Sei sicuro di eliminare l'opera “Villa Colli”", cut.Find(".e-dialog").TextContent));
        Agisci(cut, () => cut.FindAll(".e-dialog button").Single(b => b.TextContent == "OK").Click());
        Attendi(cut, () => Assert.DoesNotContain("Villa Colli", Titoli(cut)));
        Assert.DoesNotContain(S.Opere, o => o.Id == Villa);
    }

    [Fact]
    public void Job9_create_a_work_with_sector_and_tags()
    {
        var cut = Edit("/opere/create?clienteId=" + Alfa);
        Scegli(cut, 1, "Infrastrutture");
        // Input 0 is the name and input 1 the description, as the Store check below confirms.
        Agisci(cut, () => cut.FindAll("input.e-input")[0].Change("Scuola Media"));
        Agisci(cut, () => cut.FindAll("input.e-input")[1].Change("Nuovo plesso"));
        Spunta(cut, "Gara");
        Agisci(cut, () => cut.Find("form").Submit());
        // Saving a new work returns to /opere, while saving an edit returns to the work's own
        // page.
        Attendi(cut, () => Assert.EndsWith("/opere", Nav.Uri));
        var o = S.Opere.Single(x => x.Nome == "Scuola Media");
        Assert.Equal(("Infrastrutture", "Nuovo plesso", Alfa), (S.Settori.Single(x => x.Id == o.SettoreId).Nome, o.Descrizione, o.ClienteId));
        Assert.Equal(["Gara"], o.TagIds.Select(id => S.Tags.Single(t => t.Id == id).Nome));
    }

    [Fact]
    public void Job10_edit_name_description_and_tags()
    {
        var cut = Edit($"/opere/{Villa}/edit", Villa);
        Agisci(cut, () => cut.FindAll("input.e-input")[0].Change("Villa Colli Alti"));
        Agisci(cut, () => cut.FindAll("input.e-input")[1].Change("Solo ampliamento"));
        Spunta(cut, "Ristrutturazione");
        Spunta(cut, "Urgente");
        Agisci(cut, () => cut.Find("form").Submit());
        Attendi(cut, () => Assert.EndsWith($"/opere/{Villa}", Nav.Uri));
        var o = S.Opere.Single(x => x.Id == Villa);
        Assert.Equal(("Villa Colli Alti", "Solo ampliamento"), (o.Nome, o.Descrizione));
        // Spunta toggles, so Ristrutturazione, ticked before, is unticked and Urgente is added,
        // leaving only Urgente.
        Assert.Equal(["Urgente"], o.TagIds.Select(id => S.Tags.Single(t => t.Id == id).Nome));
    }

    [Fact]
    public void Job11_add_a_new_tag_from_the_edit_page()
    {
        var cut = Edit($"/opere/{Villa}/edit", Villa);
        NuovoTag(cut, "Preventivo");
        // The new tag is stored under the work's client, comes back ticked in the list, and its
        // dialog closes.
        Attendi(cut, () => Assert.Equal("true", cut.FindAll(".e-listbox-wrapper li").Single(li => li.TextContent == "Preventivo").GetAttribute("aria-selected")));
        Assert.Contains(S.Tags, t => t.Nome == "Preventivo" && t.ClienteId == Alfa);
        Assert.Empty(cut.FindAll(".e-dlg-content"));
    }

    // Rules the jobs rest on.

    [Theory]
    [InlineData("nome:villa", "Villa Colli")]
    [InlineData("urgente", "Condominio Via Roma, Ponte sul Serio")]
    [InlineData("colli,tag:collaudo", "Ospedale Est, Villa Colli")]
    [InlineData("nome:bim;TAG:bim", "Capannone Nord, Ospedale Est")]
    [InlineData("altro:villa", "")]
    public void Search_terms_tag_and_nome(string testo, string attese)
    {
        // Terms split on commas and semicolons and match regardless of case, and a work is listed
        // if any term matches. nome: limits a term to the name, tag: to tags, a bare term matches
        // a name or a tag, and an unknown prefix matches nothing.
        var cut = Lista();
        Agisci(cut, () => cut.Find("#SearchBox").Input(testo));
        Attendi(cut, () => Assert.Equal(attese, string.Join(", ", Titoli(cut))));
    }

    [Fact]
    public void Works_seen_through_a_group_and_clients_without_works()
    {
        // A user who reaches works through a group sees exactly these four.
        Assert.Equal(["Capannone Nord", "Condominio Via Roma", "Ponte sul Serio", "Villa Colli"], Titoli(Lista("luca.verdi@alfacostruzioni.it")).Order());
        // With the other client's works removed from the Store, that client is still listed, but
        // with no sector headers.
        S.Opere.RemoveAll(o => o.ClienteId != Alfa);
        var cut = Lista();
        var beta = cut.FindAll("#clientsList > ul > li").Single(li => li.QuerySelector("h4")!.TextContent == "Beta Ingegneria");
        Assert.Empty(beta.QuerySelectorAll(".h5"));
    }

    [Fact]
    public void Create_with_a_used_name_shows_the_duplicate_message()
    {
        var cut = Edit("/opere/create?clienteId=" + Alfa);
        Scegli(cut, 1, "Residenziale");
        Agisci(cut, () => cut.FindAll("input.e-input")[0].Change("villa colli"));
        Agisci(cut, () => cut.Find("form").Submit());
        // The name check ignores case: villa colli clashes with Villa Colli, and no second work is
        // added.
        Attendi(cut, () => Assert.Equal("Esiste già un'opera con il nome specificato", cut.Find(".alert-danger").TextContent));
        Assert.Single(S.Opere, o => o.Nome.Equals("Villa Colli", StringComparison.OrdinalIgnoreCase));
    }

    [Fact]
    public void Create_for_a_client_outside_the_teams_stops()
    {
        SignIn("luca.verdi@alfacostruzioni.it");
        Nav.NavigateTo("/opere/create?clienteId=10000000-0000-0000-0000-000000000002");
        var cut = Render<OperaEdit>();
        // A client outside the user's teams stops the page with the client-list error message.
        Attendi(cut, () => Assert.Equal("Errore #4 - Lista Clienti", cut.Find(".alert-danger").TextContent));
    }

    [Fact]
    public void New_tag_blank_is_ignored_and_a_used_name_shows_the_message()
    {
        var cut = Edit($"/opere/{Villa}/edit", Villa);
        var tags = S.Tags.Count;
        // A blank name closes the dialog without adding a tag. A name that differs from Gara only
        // in case is refused with a message.
        NuovoTag(cut, "");
        Attendi(cut, () => Assert.Empty(cut.FindAll(".e-dlg-content")));
        Assert.Equal(tags, S.Tags.Count);
        NuovoTag(cut, "gara");
        Attendi(cut, () => Assert.Equal("Esiste già un tag con il nome inserito", cut.Find(".alert-danger").TextContent));
        Assert.Equal(tags, S.Tags.Count);
    }
}
