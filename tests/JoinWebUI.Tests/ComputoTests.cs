using AngleSharp.Dom;
using Bunit;
using JoinWebUI.Components;
using ModelData.Model;
using Xunit;

namespace JoinWebUI.Tests;

/// <summary>Jobs 36-38: the project's bill of quantities, rendered as ProgettoDetails renders it, with its filter and grouping panels.</summary>
public class ComputoTests : JoinTestContext
{
    private static readonly Guid Progetto = Guid.Parse("80000000-0000-0000-0000-000000000001");
    private static readonly TimeSpan Attesa = TimeSpan.FromSeconds(10);
    private readonly List<Func<bool, Task<bool>>> _aggiorna = new();
    private List<GlobalIdPair>? _in3D;

    private IRenderedComponent<ModuloProgettoComputo> RenderComputo()
    {
        SignIn("giulia.bianchi@example.com");
        var cut = Render<ModuloProgettoComputo>(p => p
            .Add(c => c.ProgettoId, Progetto)
            .Add(c => c.OnShowIn3D, (List<GlobalIdPair> sel) => _in3D = sel)
            .AddCascadingValue("OnInteractWithProjectDetails", _aggiorna));
        cut.WaitForAssertion(() => Assert.Equal(6, Codici(cut).Count), Attesa);
        cut.WaitForState(() => cut.FindComponent<FiltroGruppoComponent>().Instance.AttributiFiltroOptions?.Count == 3, Attesa);
        return cut;
    }

    private static List<string> Codici(IRenderedComponent<ModuloProgettoComputo> cut) =>
        cut.FindAll(".voce-valori > div:first-of-type").Select(d => d.TextContent.Replace("Codice:", "").Trim()).ToList();

    // Waits for the element (events on a busy renderer are queued, so the markup can lag behind a click).
    private static void Clic(IRenderedComponent<ModuloProgettoComputo> cut, string css, int n = 0, Func<IElement, bool>? filtro = null)
    {
        IElement? e = null;
        cut.WaitForAssertion(() => Assert.NotNull(e = cut.FindAll(css).Where(filtro ?? (_ => true)).ElementAtOrDefault(n)), Attesa);
        e!.Click();
    }

    private static void Pulsante(IRenderedComponent<ModuloProgettoComputo> cut, string testo) =>
        Clic(cut, "button", 0, b => b.TextContent.Trim() == testo && b.Closest("[hidden]") == null && !b.HasAttribute("disabled"));

    private static void Scegli(IRenderedComponent<ModuloProgettoComputo> cut, string combo, int n, string voce)
    {
        Clic(cut, $"{combo} input", n);
        Clic(cut, "li.e-list-item", 0, li => li.TextContent.Trim().StartsWith(voce));
    }

    private static void Condizione(IRenderedComponent<ModuloProgettoComputo> cut, int n, string attributo, string valore)
    {
        Scegli(cut, ".secondline", n * 3, attributo);
        Scegli(cut, ".secondline", n * 3 + 2, valore);
    }

    private static void Ok(IRenderedComponent<ModuloProgettoComputo> cut) => Pulsante(cut, "Ok");

    private static void Attendi(IRenderedComponent<ModuloProgettoComputo> cut, Action verifica) => cut.WaitForAssertion(verifica, Attesa);

    [Fact]
    public void Job36_browse_the_bill_open_an_item_and_show_items_in_3D()
    {
        var cut = RenderComputo();
        Assert.Contains("Tutte le voci", cut.Find("#computoAccordion .e-acrdn-header").TextContent);
        Clic(cut, ".voce-valori", 4);
        Attendi(cut, () => Assert.Contains("Dettagli di \"C.01.001\"", cut.Find(".e-dlg-header").TextContent));
        Assert.Contains("Gesso", cut.Find(".e-dlg-content").TextContent);
        cut.FindAll(".voce-computo input[type=checkbox]")[0].Change(true);
        cut.FindAll(".voce-computo input[type=checkbox]")[4].Change(true);
        Pulsante(cut, "Mostra nel modello");
        Attendi(cut, () => Assert.Equal(["3xvONyNCvcIB5ovK1874OU", "0xfuPTb$0AwZqAWeTa38Dp"], _in3D?.Select(g => g.GlobalId) ?? []));
    }

    [Fact]
    public void Job37_filter_by_an_and_or_tree()
    {
        var cut = RenderComputo();
        Pulsante(cut, "Filtri");
        Clic(cut, ".condition-button");
        Condizione(cut, 0, "Livello", "Piano terra");
        Clic(cut, ".group-button");
        Scegli(cut, ".filtro-gruppo-combobox", 1, "OR");
        Clic(cut, ".condition-button", 1);
        Clic(cut, ".condition-button", 1);
        Condizione(cut, 1, "Capitolo", "Murature");
        Condizione(cut, 2, "Capitolo", "Pavimenti");
        Ok(cut);
        Attendi(cut, () => Assert.Equal(["A.01.001", "B.01.001"], Codici(cut)));
    }

    [Fact]
    public void Job38_group_by_chosen_attributes_reordered_and_cancel()
    {
        var cut = RenderComputo();
        Pulsante(cut, "Raggruppatori");
        Clic(cut, "#btn-action-81000000-0000-0000-0000-000000000001");
        Clic(cut, "#btn-action-81000000-0000-0000-0000-000000000003");
        Clic(cut, ".move-up-icon", 1);
        Attendi(cut, () => Assert.Equal(["Livello", "Capitolo"], cut.FindAll(".accordion-right .node-name").Select(n => n.TextContent)));
        Ok(cut);
        Attendi(cut, () => Assert.Equal(6, cut.FindAll("#computoAccordion .e-acrdn-header").Count));
        Assert.StartsWith("Edificio A¦Piano primo / Intonaci", cut.Find("#computoAccordion .e-acrdn-header").TextContent);

        Pulsante(cut, "Raggruppatori");
        Clic(cut, ".remove-icon");
        Attendi(cut, () => Assert.Single(cut.FindAll(".accordion-right .node-name")));
        Pulsante(cut, "Annulla");
        Attendi(cut, () => Assert.Equal(["Livello", "Capitolo"], cut.FindAll(".accordion-right .node-name").Select(n => n.TextContent)));
        Assert.Equal(6, cut.FindAll("#computoAccordion .e-acrdn-header").Count);
    }

    [Fact]
    public void And_of_conditions_no_item_meets_shows_no_data()
    {
        var cut = RenderComputo();
        Pulsante(cut, "Filtri");
        Clic(cut, ".condition-button");
        Clic(cut, ".condition-button");
        Condizione(cut, 0, "Capitolo", "Murature");
        Condizione(cut, 1, "Capitolo", "Pavimenti");
        Ok(cut);
        Attendi(cut, () => Assert.Contains("Nessun dato da visualizzare per il computo", cut.Markup));
    }

    [Fact]
    public void Incomplete_filter_tree_gets_the_error_dialog_and_leaves_the_bill()
    {
        var cut = RenderComputo();
        Pulsante(cut, "Filtri");
        Clic(cut, ".condition-button");
        Attendi(cut, () => Assert.Single(cut.FindAll(".secondline")));
        Ok(cut);
        Attendi(cut, () => Assert.Contains("La struttura del filtro contiene campi mancanti", cut.Find("#localDialog").TextContent));
        Assert.Equal(6, Codici(cut).Count);
    }

    [Fact]
    public void Annulla_restores_the_last_confirmed_filter()
    {
        var cut = RenderComputo();
        Pulsante(cut, "Filtri");
        Clic(cut, ".condition-button");
        Condizione(cut, 0, "Materiale", "Gesso");
        Ok(cut);
        Attendi(cut, () => Assert.Equal(["C.01.001", "C.01.002"], Codici(cut)));

        Pulsante(cut, "Filtri");
        Clic(cut, ".condition-button");
        Attendi(cut, () => Assert.Equal(2, cut.FindAll(".secondline").Count));
        Pulsante(cut, "Annulla");
        Attendi(cut, () => Assert.Single(cut.FindAll(".secondline")));
        Assert.Equal(["C.01.001", "C.01.002"], Codici(cut));
    }

    [Fact]
    public async Task Elements_from_the_model_narrow_the_bill_until_Aggiorna()
    {
        var cut = RenderComputo();
        await cut.InvokeAsync(() => cut.Instance.OnFilterAggregatoShow([new GlobalIdPair { GlobalId = "0QNoC5IRuX1gbn99BQV1ll" }]));
        Attendi(cut, () => Assert.Equal(["B.01.001"], Codici(cut)));
        await cut.InvokeAsync(() => _aggiorna.Single()(true));
        Attendi(cut, () => Assert.Equal(6, Codici(cut).Count));
    }
}
