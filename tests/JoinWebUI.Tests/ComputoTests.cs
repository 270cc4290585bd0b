/*
 * Drives the bill-of-quantities module through bUnit against the test context's data, the way a
 * user would. RenderComputo signs in and renders the module with a 3D callback and the cascaded
 * refresh list. It then waits until seven items and three filter attributes have loaded, so every
 * test starts from the same full bill. Clic, Pulsante, Scegli and Condizione turn clicks on
 * buttons, comboboxes and list items into events that are waited for, so most tests read as UI
 * steps followed by checks on the codes returned by Codici. The later tests render the grouping
 * panel alone, on groupers fetched through the API client, and call its move methods directly.
 */
using AngleSharp.Dom;
using Bunit;
using JoinWebUI.Components;
using JoinWebUI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using ModelData.Dto;
using ModelData.Model;
using Xunit;

namespace JoinWebUI.Tests;

/// <summary>Jobs 36-38: the project's bill of quantities, rendered as ProgettoDetails renders it, with its filter and grouping panels.</summary>
public class ComputoTests : JoinTestContext
{
    /// <summary>
    /// Project id passed to every render and to the groupers request; the waits in RenderComputo
    /// expect its seeded data to give seven items and three filter attributes.
    /// </summary>
    private static readonly Guid Progetto = Guid.Parse("80000000-0000-0000-0000-000000000003");
    /// <summary>
    /// Upper bound for each WaitForAssertion: the check is retried after each render until it
    /// passes or this time runs out.
    /// </summary>
    private static readonly TimeSpan Attesa = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Cascaded as "OnInteractWithProjectDetails"; the module adds its callback here, and the last
    /// test calls the single entry with true to trigger the refresh.
    /// </summary>
    private readonly List<Func<bool, Task<bool>>> _aggiorna = new();
    /// <summary>
    /// Receives the list passed to OnShowIn3D; it stays null until "Mostra nel modello" fires, so
    /// the check falls back to an empty sequence.
    /// </summary>
    private List<GlobalIdPair>? _in3D;
    /// <summary>
    /// Set only by RenderComputo, so every helper below must run after it.
    /// </summary>
    private IRenderedComponent<ModuloProgettoComputo> _cut = null!;

    private void RenderComputo()
    {
        // Sign-in comes before Render, so the data the module loads on render is requested as an
        // authenticated user.
        SignIn("giulia.bianchi@example.com");
        _cut = Render<ModuloProgettoComputo>(p => p
            .Add(c => c.ProgettoId, Progetto)
            .Add(c => c.OnShowIn3D, (List<GlobalIdPair> sel) => _in3D = sel)
            .AddCascadingValue("OnInteractWithProjectDetails", _aggiorna));
        // Without these two waits, the first clicks could hit a bill or filter panel that is still
        // loading and find the wrong element or none.
        Attendi(() => Assert.Equal(7, Codici().Count));
        Attendi(() => Assert.Equal(3, _cut.FindComponent<FiltroGruppoComponent>().Instance.AttributiFiltroOptions?.Count));
    }

    /// <summary>
    /// Reads the first div of each item's values and strips its label, e.g. "Codice: C.01.001"
    /// becomes "C.01.001".
    /// </summary>
    private List<string> Codici() =>
        _cut.FindAll(".voce-valori > div:first-of-type").Select(d => d.TextContent.Replace("Codice:", "").Trim()).ToList();

    // Waits for the element (events on a busy renderer are queued, so the markup can lag behind a click).
    private void Clic(string css, int n = 0, Func<IElement, bool>? filtro = null)
    {
        // Queries again on every call because each render replaces the markup; ElementAtOrDefault
        // gives null while fewer than n + 1 elements match, which keeps the wait below retrying.
        IElement? Trova() => _cut.FindAll(css).Where(filtro ?? (_ => true)).ElementAtOrDefault(n);
        Attendi(() => Assert.NotNull(Trova()));
        // Looks the element up again inside the action instead of reusing the one found by the
        // wait, which a render in between could have replaced.
        Agisci(_cut, () => Trova()!.Click());
    }

    /// <summary>
    /// Takes the first button whose trimmed text matches exactly, skipping any under a [hidden]
    /// ancestor or marked disabled, so the Ok of a closed panel is never clicked.
    /// </summary>
    private void Pulsante(string testo) =>
        Clic("button", 0, b => b.TextContent.Trim() == testo && b.Closest("[hidden]") == null && !b.HasAttribute("disabled"));

    /// <summary>
    /// Opens the n-th combobox under the selector by clicking its input, then picks the first popup
    /// item whose text starts with voce.
    /// </summary>
    private void Scegli(string combo, int n, string voce)
    {
        Clic($"{combo} input", n);
        Clic("li.e-list-item", 0, li => li.TextContent.Trim().StartsWith(voce));
    }

    /// <summary>
    /// Condition n uses inputs 3n for the attribute and 3n + 2 for the value, leaving the middle
    /// one as it is; e.g. n = 1 uses inputs 3 and 5.
    /// </summary>
    private void Condizione(int n, string attributo, string valore)
    {
        Scegli(".secondline", n * 3, attributo);
        Scegli(".secondline", n * 3 + 2, valore);
    }

    private void Ok() => Pulsante("Ok");

    private void Attendi(Action verifica) => _cut.WaitForAssertion(verifica, Attesa);

    [Fact]
    public void Job36_browse_the_bill_open_an_item_and_show_items_in_3D()
    {
        RenderComputo();
        Assert.Contains("Tutte le voci", _cut.Find("#computoAccordion .e-acrdn-header").TextContent);
        // Index 5 is the sixth item row; the dialog header shows that this is item C.01.001.
        Clic(".voce-valori", 5);
        Attendi(() => Assert.Contains("Dettagli di \"C.01.001\"", _cut.Find(".e-dlg-header").TextContent));
        Assert.Contains("Gesso", _cut.Find(".e-dlg-content").TextContent);
        // The first and sixth checkboxes are ticked; the three GlobalIds expected below are those
        // of these two items together.
        Agisci(_cut, () => _cut.FindAll(".voce-computo input[type=checkbox]")[0].Change(true));
        Agisci(_cut, () => _cut.FindAll(".voce-computo input[type=checkbox]")[5].Change(true));
        Pulsante("Mostra nel modello");
        Attendi(() => Assert.Equal(["1MuroPT0Nord0000000001", "1MuroPT0Sud00000000002", "1MuroPT0Tramezzo000003"], _in3D?.Select(g => g.GlobalId) ?? []));
    }

    [Fact]
    public void Job37_filter_by_an_and_or_tree()
    {
        RenderComputo();
        Pulsante("Filtri");
        // Adds the first root condition, then a nested group whose own combobox (index 1) is set
        // to OR while the root's is left as it is.
        Clic(".condition-button");
        Condizione(0, "Livello", "Piano terra");
        Clic(".group-button");
        Scegli(".filtro-gruppo-combobox", 1, "OR");
        // Index 1 is the group's own add button, so both conditions go inside the OR group and
        // become conditions 1 and 2.
        Clic(".condition-button", 1);
        Clic(".condition-button", 1);
        Condizione(1, "Capitolo", "Murature");
        Condizione(2, "Capitolo", "Pavimenti");
        Ok();
        Attendi(() => Assert.Equal(["A.01.001", "A.02.001", "B.01.001"], Codici()));
    }

    [Fact]
    public void Job38_group_by_chosen_attributes_reordered_and_cancel()
    {
        RenderComputo();
        Pulsante("Raggruppatori");
        // Each id-based click moves one grouper to the right-hand side; the move-up on the second
        // right node then swaps the two, giving Livello before Capitolo.
        Clic("#btn-action-81000000-0000-0000-0000-000000000001");
        Clic("#btn-action-81000000-0000-0000-0000-000000000003");
        Clic(".move-up-icon", 1);
        Attendi(() => Assert.Equal(["Livello", "Capitolo"], _cut.FindAll(".accordion-right .node-name").Select(n => n.TextContent)));
        Ok();
        // The confirmed two-level grouping yields six accordion headers, the first starting with
        // the combined labels checked below.
        Attendi(() => Assert.Equal(6, _cut.FindAll("#computoAccordion .e-acrdn-header").Count));
        Assert.StartsWith("Villa¦Piano primo / Intonaci", _cut.Find("#computoAccordion .e-acrdn-header").TextContent);

        Pulsante("Raggruppatori");
        // Removing one grouper changes only the panel; Annulla must bring back the last confirmed
        // pair and leave the six headers in place.
        Clic(".remove-icon");
        Attendi(() => Assert.Single(_cut.FindAll(".accordion-right .node-name")));
        Pulsante("Annulla");
        Attendi(() => Assert.Equal(["Livello", "Capitolo"], _cut.FindAll(".accordion-right .node-name").Select(n => n.TextContent)));
        Assert.Equal(6, _cut.FindAll("#computoAccordion .e-acrdn-header").Count);
    }

    // The grouping panel alone, on the project's groupers, as the page passes them.
    private IRenderedComponent<ModuloProgettoRaggruppatoriAttributi> RenderRaggruppatori(Action<List<AttributoRaggruppatoreDto>>? cambia = null)
    {
        SignIn("giulia.bianchi@example.com");
        // The groupers come through the same API endpoint and client the page uses, read
        // synchronously so the panel gets them as a ready parameter.
        var gruppi = Services.GetRequiredService<JoinWebApiClient>()
            .JsonGetAsync<List<AttributoRaggruppatoreDto>>($"computo/get-computo-raggruppatori/{Progetto}").GetAwaiter().GetResult().ResponseContentData!;
        // Lets a test edit the list or keep a reference to it before it is passed to the panel.
        cambia?.Invoke(gruppi);
        return Render<ModuloProgettoRaggruppatoriAttributi>(p => p.Add(c => c.ProgettoId, Progetto).Add(c => c.InputComputoData, gruppi));
    }

    private static string[] Lato(IRenderedComponent<ModuloProgettoRaggruppatoriAttributi> cut, string lato) =>
        cut.FindAll($".accordion-{lato} .node-name").Select(n => n.TextContent).ToArray();

    /// <summary>
    /// Appends one character to a fixed id prefix, so this helper only reaches groupers whose id
    /// ends in a single digit.
    /// </summary>
    private static void Sposta(IRenderedComponent<ModuloProgettoRaggruppatoriAttributi> cut, string attributo) =>
        Agisci(cut, () => cut.Find($"#btn-action-81000000-0000-0000-0000-00000000000{attributo}").Click());

    [Fact]
    public void Annulla_before_any_Ok_puts_the_moved_groupers_back()
    {
        var cut = RenderRaggruppatori();
        Sposta(cut, "1");
        Assert.Equal(["Capitolo"], Lato(cut, "right"));
        // Annulla before any Ok restores the order the panel started with and leaves the right
        // side empty.
        Agisci(cut, () => cut.FindAll("button").First(b => b.TextContent.Trim() == "Annulla").Click());
        Assert.Equal(["Capitolo", "Materiale", "Livello"], Lato(cut, "left"));
        Assert.Empty(Lato(cut, "right"));
    }

    [Fact]
    public void Moving_all_groupers_right_empties_the_left()
    {
        var cut = RenderRaggruppatori();
        // Wrapping the method in an EventCallback makes the panel render again, as after a click.
        Agisci(cut, () => EventCallback.Factory.Create(cut.Instance, cut.Instance.MoveAllFromFirstToSecond).InvokeAsync());
        Assert.Empty(Lato(cut, "left"));
        Assert.Equal(["Capitolo", "Materiale", "Livello"], Lato(cut, "right"));
    }

    [Fact]
    public void Moving_all_groupers_back_clears_the_selection_and_keeps_the_input()
    {
        var cut = RenderRaggruppatori();
        Sposta(cut, "1");
        // After moving everything back, a new move followed by Annulla still returns to the
        // original three, so the input list was not changed by the move.
        Agisci(cut, () => EventCallback.Factory.Create(cut.Instance, cut.Instance.MoveAllFromSecondToFirst).InvokeAsync());
        Assert.Empty(Lato(cut, "right"));
        Assert.Equal(["Capitolo", "Materiale", "Livello"], Lato(cut, "left"));
        Sposta(cut, "1");
        Agisci(cut, () => cut.FindAll("button").First(b => b.TextContent.Trim() == "Annulla").Click());
        Assert.Equal(["Capitolo", "Materiale", "Livello"], Lato(cut, "left"));
    }

    [Fact]
    public void A_grouper_moved_back_returns_to_its_group_and_the_others_stay_selected()
    {
        List<AttributoRaggruppatoreDto> gruppi = null!;
        var cut = RenderRaggruppatori(g => gruppi = g);
        Sposta(cut, "1");
        Sposta(cut, "3");
        // Passes the first child of the first group; only that grouper returns left, and the other
        // moved one stays selected.
        Agisci(cut, () => cut.Instance.MoveSelectedFromSecondToFirst(gruppi[0].SottoGruppo![0]));
        Assert.Equal(["Capitolo", "Materiale"], Lato(cut, "left"));
        Assert.Equal(["Livello"], Lato(cut, "right"));
    }

    [Fact]
    public void An_RTF_grouper_opens_its_details_once_converted()
    {
        // Adds an RTF-typed grouper as a third child of the first group; its only value is RTF
        // text.
        var cut = RenderRaggruppatori(g => g[0].SottoGruppo!.Add(new AttributoRaggruppatoreDto
        {
            Codice = "Note", CodiceGruppo = "Classificazione_gruppo", DefinizionAttributoCodice = BuiltInCodes.DefinizioneAttributo.TestoRTF,
            ValoreEtichetta = "Note", ValoriUnivociOrdered = [@"{\rtf1\ansi Intonaco {\b civile}}"], SequenceNumber = 2, IsAllowMasterGrouping = true
        }));
        Agisci(cut, () => cut.FindAll(".accordion-left .node-name").First(n => n.TextContent == "Note").Click());
        // The details dialog must show the converted text, so the wait looks for a word from
        // inside the RTF.
        cut.WaitForAssertion(() => Assert.Contains("civile", cut.Find(".e-dlg-content").TextContent), Attesa);
        Assert.Contains("Dettagli di \"Note\"", cut.Find(".e-dlg-header").TextContent);
    }

    [Fact]
    public void A_root_holding_only_a_group_filters_by_the_group()
    {
        RenderComputo();
        Pulsante("Filtri");
        // The root gets no condition of its own, only a group, and the group's add button (index
        // 1) gives it the single condition.
        Clic(".group-button");
        Clic(".condition-button", 1);
        Condizione(0, "Materiale", "Gesso");
        Ok();
        Attendi(() => Assert.Equal(["C.01.001", "C.01.002"], Codici()));
    }

    [Fact]
    public void A_cleared_attribute_leaves_its_condition_incomplete()
    {
        RenderComputo();
        Pulsante("Filtri");
        Clic(".condition-button");
        Condizione(0, "Materiale", "Gesso");
        // Clears the first clearable combobox of the row, the attribute, so the condition lacks a
        // field when Ok is pressed.
        Clic(".secondline .e-clear-icon");
        Ok();
        Attendi(() => Assert.Contains("La struttura del filtro contiene campi mancanti", _cut.Find("#localDialog").TextContent));
        // A refused filter leaves all seven items shown.
        Assert.Equal(7, Codici().Count);
    }

    [Fact]
    public void And_of_conditions_no_item_meets_shows_no_data()
    {
        RenderComputo();
        Pulsante("Filtri");
        // Two root conditions on the same attribute with different values, under the root's own
        // operator, match no item.
        Clic(".condition-button");
        Clic(".condition-button");
        Condizione(0, "Capitolo", "Murature");
        Condizione(1, "Capitolo", "Pavimenti");
        Ok();
        Attendi(() => Assert.Contains("Nessun dato da visualizzare per il computo", _cut.Markup));
    }

    [Fact]
    public void Incomplete_filter_tree_gets_the_error_dialog_and_leaves_the_bill()
    {
        RenderComputo();
        Pulsante("Filtri");
        Clic(".condition-button");
        // The new condition row is on screen with nothing chosen before Ok is pressed.
        Attendi(() => Assert.Single(_cut.FindAll(".secondline")));
        Ok();
        Attendi(() => Assert.Contains("La struttura del filtro contiene campi mancanti", _cut.Find("#localDialog").TextContent));
        Assert.Equal(7, Codici().Count);
    }

    [Fact]
    public void Annulla_restores_the_last_confirmed_filter()
    {
        RenderComputo();
        Pulsante("Filtri");
        Clic(".condition-button");
        Condizione(0, "Materiale", "Gesso");
        Ok();
        Attendi(() => Assert.Equal(["C.01.001", "C.01.002"], Codici()));

        // The panel reopens with the one confirmed row; a second is added, and Annulla must drop
        // it again.
        Pulsante("Filtri");
        Clic(".condition-button");
        Attendi(() => Assert.Equal(2, _cut.FindAll(".secondline").Count));
        Pulsante("Annulla");
        Attendi(() => Assert.Single(_cut.FindAll(".secondline")));
        Assert.Equal(["C.01.001", "C.01.002"], Codici());
    }

    [Fact]
    public async Task Elements_from_the_model_narrow_the_bill_until_Aggiorna()
    {
        RenderComputo();
        // Called on the renderer's dispatcher, as the model viewer would call it; a single element
        // narrows the bill to one item.
        await _cut.InvokeAsync(() => _cut.Instance.OnFilterAggregatoShow([new GlobalIdPair { GlobalId = "2LocalePT0Soggiorno001" }]));
        Attendi(() => Assert.Equal(["B.01.001"], Codici()));
        // Invoking the callback the module added to the cascaded list brings back the full bill.
        await _cut.InvokeAsync(() => _aggiorna.Single()(true));
        Attendi(() => Assert.Equal(7, Codici().Count));
    }
}
