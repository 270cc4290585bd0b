/*
 * Renders the project details page for a seeded project and drives its four views: the information
 * sheet, the bill of quantities, the 3D model and the spreadsheet. Open signs in and waits until
 * every view has loaded. The helpers then read which card is visible, the bill's codes and the
 * spreadsheet cells, and click through the view drop-down or the accordion entries. Several tests
 * also check effects outside the page: the Store the API serves, the JS interop calls made for
 * localStorage and the console, and files uploaded or offered for download. Every click goes
 * through Clic, which waits for the element before acting on it.
 */
extern alias api;
using System.Text.Json;
using AngleSharp.Dom;
using Bunit;
using JoinWebUI.Models;
using JoinWebUI.Pages;
using JoinWebUI.Utilities;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using ModelData.Dto;
using Telerik.Blazor.Components;
using Xunit;
using Store = api::JoinWebApi.Store;

namespace JoinWebUI.Tests;

/// <summary>Jobs 32-35 and 41, and 36-40 through the page: a project's four views joined by ProgettoDetails.</summary>
public class ProgettoTests : JoinTestContext
{
    /// <summary>
    /// The project that is opened when a test does not choose another.
    /// </summary>
    private const string Ampliamento = "80000000-0000-0000-0000-000000000003";
    private IRenderedComponent<ProgettoDetails> _page = null!;

    /// <summary>
    /// The API's Store; tests read seeded data from it, or change it to see whether a refresh picks
    /// the change up.
    /// </summary>
    private Store Db => Api.Services.GetRequiredService<Store>();
    /// <summary>
    /// The information sheet carries one of two classes, the second when it has no attributes.
    /// </summary>
    private IElement Info => _page.Find(".modulo-completo, .modulo-completo-vuoto");
    private List<string> Codici() =>
        _page.FindAll("#cardComputo .voce-valori > div:first-of-type").Select(d => d.TextContent.Replace("Codice:", "").Trim()).ToList();
    private string Vista() =>
        _page.FindAll(".project-card-info-computo-foglioelettronico, .project-card-ifc").Single(c => !c.HasAttribute("hidden")).Id!;
    /// <summary>
    /// The texts of all spreadsheet cells in order, so a sheet is compared as a flat list.
    /// </summary>
    private List<string> Celle() => _page.FindAll(".k-spreadsheet-view td").Select(c => c.TextContent).ToList();

    // Waits until every view has loaded, so that no later render replaces what the test clicks.
    private void Open(string progetto = Ampliamento, string email = "giulia.bianchi@example.com", Action? caricato = null)
    {
        SignIn(email);
        _page = Render<ProgettoDetails>(p => p.Add(x => x.ProgettoId, Guid.Parse(progetto)));
        Attendi(caricato ?? (() =>
        {
            // Two breadcrumb links, the description text, seven bill rows and some cells together
            // show that all views have loaded.
            Assert.Equal(2, _page.FindAll(".e-breadcrumb-item a").Count);
            Assert.Contains("con una nuova camera.", Info.TextContent);
            Assert.Equal(7, Codici().Count);
            Assert.NotEmpty(Celle());
        }));
    }

    /// <summary>
    /// Retries the check for up to ten seconds and fails the test if it still does not pass.
    /// </summary>
    private void Attendi(Action verifica) => _page.WaitForAssertion(verifica, TimeSpan.FromSeconds(10));

    private void Clic(string css, Func<IElement, bool>? filtro = null)
    {
        // Looked up again on each call, so the click lands on the element from the latest render.
        IElement? Trova() => _page.FindAll(css).FirstOrDefault(filtro ?? (_ => true));
        Attendi(() => Assert.NotNull(Trova()));
        Agisci(_page, () => Trova()!.Click());
    }

    /// <summary>
    /// Only a visible, enabled button counts, because hidden cards keep their buttons in the
    /// markup.
    /// </summary>
    private void Pulsante(string testo) => Clic("button", b => b.TextContent.Trim() == testo && b.Closest("[hidden]") == null && !b.HasAttribute("disabled"));

    private void Scegli(string id)
    {
        // The view menu is a drop-down button whose items have ids 1 to 4, for info, bill, model
        // and spreadsheet.
        Clic(".e-dropdown-btn");
        Clic($"li[id='{id}']");
    }

    /// <summary>
    /// Clicks the accordion button of the attribute whose text contains the label; this opens its
    /// detail dialog if it has one.
    /// </summary>
    private void Attributo(string etichetta) => Clic(".e-custom-button-accordion", d => d.TextContent.Contains(etichetta));

    [Fact]
    public void Job32_open_a_project_and_switch_among_its_views()
    {
        Open();
        Assert.Equal(["Opere", "Villa Colli"], _page.FindAll(".e-breadcrumb-item a").Select(a => a.TextContent));
        Assert.Equal("Ampliamento", _page.Find("h4").TextContent);
        Assert.Equal("cardInfo", Vista());
        // Each item shows its own card, and ending on 1 checks the way back to the first view.
        foreach (var (id, card) in new[] { ("2", "cardComputo"), ("3", "cardIfc"), ("4", "cardFoglioElettronico"), ("1", "cardInfo") })
        {
            Scegli(id);
            Attendi(() => Assert.Equal(card, Vista()));
        }
    }

    [Fact]
    public async Task Job33_the_information_sheet_by_group_with_the_rtf_as_text_and_cached()
    {
        Open();
        Assert.Contains("Oggetto dei lavori: Ampliamento della villa al piano primo con una nuova camera.", Info.TextContent);
        // Attributes are grouped under three accordion headers, and internal notes are never
        // shown.
        Assert.Equal(["Dati generali", "Dati tecnici", "Documenti"], _page.FindAll("#progettoAccordion .e-acrdn-header").Select(h => h.TextContent));
        Assert.Contains("Importo lavori: 10.594,00 €", Info.TextContent);
        Assert.Contains("Elaborati: Tav. 01: Pianta piano terra;", Info.TextContent);
        Assert.Equal("\u00FE", _page.Find(".wingdings-font").TextContent.Trim());
        Assert.DoesNotContain("Note interne", Info.TextContent);

        // The first link in the accordion is the attached model; fetching its href from the API
        // returns IFC text, which opens with the ISO-10303-21 header.
        var allegato = _page.Find("#progettoAccordion a");
        Assert.Equal("Ampliamento.ifc", allegato.TextContent);
        Assert.StartsWith("ISO-10303-21", await Api.CreateClient().GetStringAsync(allegato.GetAttribute("href")));

        // The stored value is RTF; the page caches its plain text in localStorage under a key
        // derived from that RTF.
        var rtf = Db.InfoProgetti.First(i => i.ProgettoId == Guid.Parse(Ampliamento)).Attributi.Single(a => a.Codice == "OggettoLavori").Valore;
        var cache = JSInterop.Invocations["localStorage.setItem"].First();
        Assert.Equal(DataStorageHelper.GenerateKey(rtf), cache.Arguments[0]);
        Assert.StartsWith("Ampliamento della villa", JsonSerializer.Deserialize<DataPersistence>((string)cache.Arguments[1]!)!.TextData);
    }

    [Fact]
    public void Job34_an_attributes_detail_dialog()
    {
        Open();
        Attributo("Oggetto dei lavori");
        Attendi(() => Assert.Equal("Dettagli di \"Oggetto dei lavori\"", Info.QuerySelector(".e-dlg-header")!.TextContent.Trim()));
        Assert.Equal("nuova camera", Info.QuerySelector(".dialogcontainer strong")!.TextContent);
    }

    [Fact]
    public void Job35_Aggiorna_runs_each_registered_refresh()
    {
        Open();
        // Three views registered a refresh callback with the page, and a single click on Aggiorna
        // runs all of them.
        Assert.Equal(3, _page.Instance.OnInteractWithProjectDetails.Count);
        // Adds a bill row worth 10 × 100 = 1000 to the Store, so after a refresh there must be
        // eight codes and the amount must rise from 10.594,00 € to 11.594,00 €.
        Db.Computi[0].Voci.Add(new ComputoDto { Id = Guid.NewGuid(), Codice = "D.01.001", Descrizione = "Tinteggiatura", UnitaMisura = "m²", Quantita = 10, Prezzo = 100 });

        Clic("button", b => b.QuerySelector(".icon-aggiorna-header") != null);
        Attendi(() => Assert.Equal(8, Codici().Count));
        Attendi(() => Assert.Contains("Importo lavori: 11.594,00 €", Info.TextContent));
        // The spreadsheet's refresh only logs to the console, so its run is checked through the
        // recorded JS interop calls.
        Attendi(() => Assert.Contains(JSInterop.Invocations["console.info"], i => Equals(i.Arguments[0], "Aggiorna Foglio di Calcolo clicked")));
    }

    [Fact]
    public void Job41_the_spreadsheet_shows_the_workbook_opens_a_local_xlsx_and_downloads_it()
    {
        Open();
        Scegli("4");
        // The first sheet lists the chapter amounts and their total; the Superfici button switches
        // to another sheet.
        Attendi(() => Assert.Equal(["Capitolo", "Importo (€)", "Murature", "6408", "Pavimenti", "2002", "Intonaci", "2184", "Totale", "10594"], Celle()));
        Pulsante("Superfici");
        Attendi(() => Assert.Contains("Camera", Celle()));

        // Builds an xlsx with the API's own writer from a single sheet of two rows, then uploads
        // it through the spreadsheet's file input.
        var fogli = JsonSerializer.Deserialize<Dictionary<string, List<List<JsonElement>>>>("""{ "Offerta": [ [ "Voce", "Prezzo" ], [ "Scavo", 12.5 ] ] }""")!;
        var xlsx = new api::JoinWebApi.FoglioDiCalcolo { Fogli = fogli }.Xlsx();
        _page.FindComponent<TelerikSpreadsheet>().FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(xlsx, "Offerta.xlsx"));
        // The uploaded workbook replaces the one shown, and its number is displayed as 12.5.
        Attendi(() => Assert.Equal(["Voce", "Prezzo", "Scavo", "12.5"], Celle()));
        var download = _page.Find(".k-spreadsheet a[download]");
        // The download link is a data URL, and the part after the comma decodes to the very bytes
        // that were uploaded.
        Assert.Equal(xlsx, Convert.FromBase64String(download.GetAttribute("href")!.Split(',')[1]));
    }

    [Fact]
    public void Jobs36_40_rows_of_the_bill_shown_in_3D_and_elements_of_the_model_shown_in_the_bill()
    {
        Open();
        Scegli("2");
        // Ticks the second and third bill rows; showing them in the model switches to the 3D view
        // and highlights their elements.
        Agisci(_page, () => _page.FindAll("#cardComputo .voce-computo input[type=checkbox]")[1].Change(true));
        Agisci(_page, () => _page.FindAll("#cardComputo .voce-computo input[type=checkbox]")[2].Change(true));
        Pulsante("Mostra nel modello");
        Attendi(() => Assert.Equal("cardIfc", Vista()));
        // The two ticked rows map to three model elements, identified by their express ids.
        Attendi(() => Assert.Equal(["12", "13", "14"], _page.FindAll("#openBimViewer li.ifc-highlighted").Select(l => l.GetAttribute("data-express-id"))));

        // The same elements map back to four bill rows, not just the two that were ticked.
        Pulsante("Mostra nel computo");
        Attendi(() => Assert.Equal("cardComputo", Vista()));
        Attendi(() => Assert.Equal(["A.01.002", "A.02.001", "C.01.001", "C.01.002"], Codici()));
    }

    [Fact]
    public void Real_values_show_formula_description_and_value_lists_bold_lines_and_booleans_no_dialog()
    {
        Open();
        Attributo("Vincolo paesaggistico");
        // A boolean attribute opens no dialog, so its container stays hidden after the click.
        Assert.Equal("display:none", Info.QuerySelector(".e-dlg-container")!.GetAttribute("style"));
        Attributo("Superficie lorda");
        // A real value shows its formula and description in bold, then the value with its unit.
        Attendi(() => Assert.Equal(["96 + 56", "Piano terra + piano primo"], Info.QuerySelectorAll(".dialogcontainer b").Select(b => b.TextContent)));
        Assert.Contains("152,00 m²", Info.QuerySelector(".dialogcontainer")!.TextContent);
        Attributo("Elaborati");
        // A list value shows the bold part of each of its lines.
        Attendi(() => Assert.Equal(["Tav. 01", "Tav. 02"], Info.QuerySelectorAll(".dialogcontainer b").Select(b => b.TextContent)));
    }

    [Fact]
    public void Another_project_reads_its_rtf_from_the_cache_shows_false_and_no_amount_without_a_bill()
    {
        // Both localStorage calls are stubbed to report cached text, so the page must use that
        // text and never write the cache.
        JSInterop.Setup<bool>("localStorage.hasOwnProperty", _ => true).SetResult(true);
        JSInterop.Setup<string>("localStorage.getItem", _ => true).SetResult(JsonSerializer.Serialize(new DataPersistence { TextData = "Testo dalla cache" }));
        Open(progetto: "80000000-0000-0000-0000-000000000001", caricato: () => Assert.Contains("Oggetto dei lavori: Testo dalla cache", Info.TextContent));
        Assert.Empty(JSInterop.Invocations["localStorage.setItem"]);
        // This project's boolean is false and is shown with a different glyph.
        Assert.Equal("o", _page.Find(".wingdings-font").TextContent.Trim());
        // Without a bill, no amount attribute is shown.
        Assert.DoesNotContain("Importo", Info.TextContent);
    }

    [Fact]
    public void A_project_without_sheet_or_workbook_shows_no_attributes_and_an_empty_grid()
    {
        // Loading is detected differently here: a spinner container precedes the sheet, which
        // carries the empty class.
        Open(progetto: "80000000-0000-0000-0000-000000000004", caricato: () => Assert.Equal("spinnercontainer", Info.PreviousElementSibling!.ClassName));
        Assert.Equal("modulo-completo-vuoto", Info.ClassName);
        Assert.Empty(Info.QuerySelectorAll(".e-custom-button-accordion"));
        Scegli("4");
        Attendi(() => Assert.Equal("cardFoglioElettronico", Vista()));
        Assert.Empty(Celle());
        // With no workbook, the download link has no href.
        Assert.Null(_page.Find(".k-spreadsheet a[download]").GetAttribute("href"));
    }

    [Fact]
    public void A_project_the_caller_does_not_see_gets_the_error()
    {
        // A user who cannot see the project gets the download error banner, and the heading stays
        // generic.
        Open(email: "paolo.gialli@betaingegneria.it", caricato: () => Assert.Equal("Errore scaricamento dati - progetto", _page.Find(".alert-danger").TextContent));
        Assert.Equal("Dettaglio progetto", _page.Find("h4").TextContent);
    }
}
