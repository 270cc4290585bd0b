/*
 * Runs the work details page against the API host in process. Open signs in, renders OperaDetails
 * for one work and waits until its attachments have loaded. The card helpers find Syncfusion cards
 * by header title, then their grid rows and their icon-only toolbar buttons. UI actions go through
 * Agisci, and their effect is checked both in the markup and in the API's Store. Upload drives an
 * SfUploader through bUnit's InputFile support. ChunkLog sits in the page's HttpClient to record
 * chunk sizes, and the rule tests call the API directly with a bearer token from TokenIssuer.
 */
extern alias api;
using System.Net;
using System.Text;
using AngleSharp.Dom;
using Bunit;
using JoinWebUI.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using ModelData.Dto;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using Xunit;
using Store = api::JoinWebApi.Store;
using TokenIssuer = api::JoinWebApi.TokenIssuer;

namespace JoinWebUI.Tests;

/// <summary>Jobs 12-20: a work's projects and attachments, upload, download, delete, 3D conversion.</summary>
public class OperaDetailsTests : JoinTestContext
{
    /// <summary>
    /// Ids of the seeded work and its two projects; the page URLs checked below end in these.
    /// </summary>
    private const string Opera = "60000000-0000-0000-0000-000000000001", Architettonico = "80000000-0000-0000-0000-000000000001",
        Strutturale = "80000000-0000-0000-0000-000000000002";
    /// <summary>
    /// Set by Open; every card helper assumes Open has already run.
    /// </summary>
    private IRenderedComponent<OperaDetails> _page = null!;

    /// <summary>
    /// The API's own Store, read after UI actions to confirm the server state and not only the
    /// rendered rows.
    /// </summary>
    private Store Db => Api.Services.GetRequiredService<Store>();
    private string Uri => Services.GetRequiredService<NavigationManager>().Uri;

    private void Open()
    {
        SignIn("mario.rossi@example.com");
        _page = Render<OperaDetails>(p => p.Add(x => x.OperaId, Guid.Parse(Opera)));
        _page.WaitForAssertion(() => Assert.Contains("Capitolato.pdf", _page.Markup), TimeSpan.FromSeconds(10));
    }

    /// <summary>
    /// Cards are matched on exact header text, so a renamed header makes First throw.
    /// </summary>
    private IElement Card(string title) => _page.FindAll(".e-card").First(c => c.QuerySelector(".e-card-header-title")!.TextContent == title);
    /// <summary>
    /// A row's text is its cells' text run together, such as ArchitettonicoProgetto architettonico
    /// for name plus description.
    /// </summary>
    private List<string> Rows(string card) => Card(card).QuerySelectorAll("tr.e-row").Select(r => r.TextContent).ToList();
    private IElement Row(string card, string text) => Card(card).QuerySelectorAll("tr.e-row").First(r => r.TextContent.Contains(text));
    private void Click(Func<IElement> find, bool twice = false) =>
        Agisci(_page, () => { if (twice) find().DoubleClick(); else find().Click(); });
    private void Select(string card, string text) => Click(() => Row(card, text).QuerySelector("td")!);
    /// <summary>
    /// Toolbar buttons hold only an icon, so the icon is found by class and its parent button is
    /// clicked.
    /// </summary>
    private void Press(string card, string icon) => Click(() => Card(card).QuerySelector("." + icon)!.ParentElement!);

    private HttpClient Client()
    {
        // Client on the in-process API with base /api/ and a bearer token for the signed-in user,
        // for calls that bypass the page.
        var http = Api.CreateDefaultClient(new Uri("http://localhost/api/"));
        http.DefaultRequestHeaders.Authorization = new("Bearer", TokenIssuer.CreateAccessToken("mario.rossi@example.com"));
        return http;
    }

    private void Upload(string uploaderId, string plusCard, byte[] bytes, string name)
    {
        // The plus button reveals the uploader. The right one is picked by ID because the page
        // holds one uploader per card.
        Press(plusCard, "icon-aggiungi-plus");
        var uploader = _page.FindComponents<SfUploader>().First(u => u.Instance.ID == uploaderId);
        // bUnit feeds the bytes to the uploader's InputFile. The upload button appears only once
        // the file is listed, so it is awaited before the click.
        uploader.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(bytes, name));
        uploader.WaitForElement(".e-file-upload-btn");
        Click(() => uploader.Find(".e-file-upload-btn"));
    }

    [Fact]
    public void Job12_shows_projects_and_attachments_and_the_cross_selection()
    {
        Open();
        Assert.Equal(["ArchitettonicoProgetto architettonico", "StrutturaleProgetto delle strutture"], Rows("Progetti opera"));
        // Selecting a project lists its attachments, and selecting an attachment lists the
        // projects that use it, so the two grids filter each other.
        Select("Progetti opera", "Architettonico");
        _page.WaitForAssertion(() => Assert.Equal(2, Rows("Allegati del progetto selezionato").Count));
        Select("Allegati opera", "Relazione tecnica.pdf");
        _page.WaitForAssertion(() => Assert.Equal(["StrutturaleProgetto delle strutture"], Rows("Progetti che usano l'allegato selezionato")));
    }

    [Fact]
    public void Job13_filters_projects_and_attachments_by_text()
    {
        Open();
        // The search ignores case and applies to both grids. STRUTT keeps one project; capitol
        // leaves no project and a single attachment, Capitolato.pdf.
        Agisci(_page, () => _page.Find("#SearchBox").Input("STRUTT"));
        _page.WaitForAssertion(() => Assert.Equal(["StrutturaleProgetto delle strutture"], Rows("Progetti opera")));
        Agisci(_page, () => _page.Find("#SearchBox").Input("capitol"));
        _page.WaitForAssertion(() => Assert.Empty(Rows("Progetti opera")));
        Assert.StartsWith("Capitolato.pdf", Assert.Single(Rows("Allegati opera")));
    }

    [Fact]
    public void Job14_double_click_or_edit_opens_the_project()
    {
        Open();
        // A double-click on a row and the edit button on a selected row both navigate to that
        // project's page.
        Click(() => Row("Progetti opera", "Strutturale"), twice: true);
        Assert.EndsWith("/progetti/" + Strutturale, Uri);
        Select("Progetti opera", "Architettonico");
        Press("Progetti opera", "icon-edita");
        Assert.EndsWith("/progetti/" + Architettonico, Uri);
    }

    [Fact]
    public void Modifica_and_Utenti_e_Gruppi_lead_to_their_pages()
    {
        Open();
        Click(() => _page.FindAll("button").First(b => b.TextContent.Contains("Modifica")));
        Assert.EndsWith($"/opere/{Opera}/edit", Uri);
        Click(() => _page.FindAll("button").First(b => b.TextContent.Contains("Utenti e Gruppi")));
        Assert.EndsWith($"/opere/{Opera}/gruppi", Uri);
    }

    [Fact]
    public void Job15_uploads_a_project_file()
    {
        var chunks = new List<(string Told, string Sent)>();
        // Registered before Open, so the page's HttpClient calls reach the in-process API through
        // ChunkLog.
        Services.AddScoped(_ => Api.CreateDefaultClient(new Uri("http://localhost/api/"), new ChunkLog(chunks)));
        Open();
        // A small IFC text fits in one chunk, so this first upload checks only that the new
        // project row appears.
        Upload("uploaderProgetti", "Progetti opera", Encoding.ASCII.GetBytes("ISO-10303-21;\nEND-ISO-10303-21;\n"), "Impianti.ifc");
        _page.WaitForAssertion(() => Assert.Contains(Rows("Progetti opera"), r => r.StartsWith("Impianti")), TimeSpan.FromSeconds(10));

        // A file of several chunks goes in chunks of the size the server is told with them.
        Upload("uploaderProgetti", "Progetti opera", new byte[5_200_000], "Rilievo.dwg");
        _page.WaitForAssertion(() => Assert.Contains(Rows("Progetti opera"), r => r.StartsWith("Rilievo")), TimeSpan.FromSeconds(10));
        // NotEmpty makes sure the 5,200,000-byte file really went in several chunks, since
        // ChunkLog records only chunks before the last. Each recorded chunk must carry as many
        // bytes as its chunkSize field claims.
        Assert.NotEmpty(chunks);
        Assert.All(chunks, c => Assert.Equal(c.Told, c.Sent));
    }

    /// <summary>Notes the chunkSize field and the bytes of each upload chunk but the last of its file.</summary>
    private sealed class ChunkLog(List<(string Told, string Sent)> chunks) : DelegatingHandler
    {
        /// <summary>
        /// Only multipart requests are read, with their parts keyed by Content-Disposition name and
        /// the quotes trimmed.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.Content is MultipartFormDataContent form)
            {
                var parts = form.ToDictionary(c => c.Headers.ContentDisposition!.Name!.Trim('"'));
                async Task<string> Field(string name) => await parts[name].ReadAsStringAsync(cancellationToken);
                // The last chunk is skipped because it holds the remainder and may be shorter than
                // chunkSize. With total-chunk 3, for example, only indexes 0 and 1 are recorded.
                if (int.Parse(await Field("chunk-index")) < int.Parse(await Field("total-chunk")) - 1)
                    chunks.Add((await Field("chunkSize"), (await parts["chunkFile"].ReadAsByteArrayAsync(cancellationToken)).Length.ToString()));
            }
            // Every request, multipart or not, goes on to the API.
            return await base.SendAsync(request, cancellationToken);
        }
    }

    [Fact]
    public void Job16_deletes_projects()
    {
        Open();
        Select("Progetti opera", "Strutturale");
        Press("Progetti opera", "icon-elimina");
        _page.WaitForAssertion(() => Assert.Equal(["ArchitettonicoProgetto architettonico"], Rows("Progetti opera")));
        // Deleting a project also removes it from the Progetti list of every attachment in the
        // Store.
        Assert.DoesNotContain(Db.Allegati, a => a.Progetti.Contains(Guid.Parse(Strutturale)));
    }

    [Fact]
    public void Job17_uploads_an_attachment_in_chunks_joined_in_order()
    {
        Open();
        // Random bytes from a fixed seed, 2,500,000 of them, so the stored data matches byte for
        // byte only if the chunks were joined in index order.
        var bytes = new byte[2_500_000];
        new Random(6).NextBytes(bytes);
        Upload("uploadFiles", "Allegati opera", bytes, "Rilievo.las");
        _page.WaitForAssertion(() => Assert.Contains(Rows("Allegati opera"), r => r.StartsWith("Rilievo.las")), TimeSpan.FromSeconds(10));
        var stored = Db.Allegati.Single(a => a.FileName == "Rilievo.las");
        Assert.Equal(bytes, stored.Dati);
        // A newly uploaded attachment starts in the ToConvert state.
        Assert.Equal(AllegatoConversionState.ToConvert, stored.ConversionState);
    }

    [Fact]
    public async Task Job18_downloads_an_attachment_without_a_token()
    {
        Open();
        Select("Allegati opera", "Capitolato.pdf");
        Press("Allegati opera", "icon-download-file");
        // The download goes through the JS function downloadFileFromUrl with the file name and a
        // URL. Fetching that URL with a client that carries no token shows the link needs none.
        var call = JSInterop.VerifyInvoke("downloadFileFromUrl");
        Assert.Equal("Capitolato.pdf", call.Arguments[0]);
        var bytes = await Api.CreateClient().GetByteArrayAsync((string)call.Arguments[1]!);
        Assert.StartsWith("Capitolato speciale", Encoding.UTF8.GetString(bytes));

        // A child attachment, under its parent in the tree, is selected like a root one.
        Select("Allegati opera", "allegato A");
        Assert.Equal(["StrutturaleProgetto delle strutture"], Rows("Progetti che usano l'allegato selezionato"));
        Press("Allegati opera", "icon-download-file");
        // [^1] reads the latest invocation, the one for the child file, since the earlier download
        // is still recorded.
        Assert.Equal("Relazione tecnica - allegato A.pdf", JSInterop.Invocations["downloadFileFromUrl"][^1].Arguments[0]);
    }

    [Fact]
    public void Job19_deletes_an_attachment_with_its_children()
    {
        Open();
        Select("Allegati opera", "Relazione tecnica.pdf");
        Press("Allegati opera", "icon-elimina");
        _page.WaitForAssertion(() => Assert.DoesNotContain(Rows("Allegati opera"), r => r.StartsWith("Relazione")));
        Assert.DoesNotContain(Db.Allegati, a => a.FileName.StartsWith("Relazione tecnica"));

        // The reloaded list shows nothing selected, so Delete has nothing left to delete.
        Attendi(_page, () => Assert.Empty(Rows("Progetti che usano l'allegato selezionato")));
        Select("Allegati opera", "Capitolato.pdf");
        // Refreshing after selecting Capitolato.pdf clears the selection again, so the delete that
        // follows leaves that file in the Store.
        Press("Allegati opera", "icon-aggiorna");
        Attendi(_page, () => Assert.Empty(Rows("Progetti che usano l'allegato selezionato")));
        Press("Allegati opera", "icon-elimina");
        Assert.Contains(Db.Allegati, a => a.FileName == "Capitolato.pdf");
    }

    [Fact]
    public void Job20_converts_an_IFC_attachment_and_undoes_it()
    {
        Open();
        // The settings icon on the IFC row starts its conversion. After the refresh a green mark
        // shows the converted state, and the undo icon brings back the Converti option.
        Click(() => Row("Allegati opera", "Architettonico.ifc").QuerySelector(".icon-impostazioni")!.ParentElement!);
        Press("Allegati opera", "icon-aggiorna");
        _page.WaitForAssertion(() => Assert.NotNull(Row("Allegati opera", "Architettonico.ifc").QuerySelector(".color-green")));
        Click(() => Row("Allegati opera", "Architettonico.ifc").QuerySelector(".icon-annulla-azione")!.ParentElement!);
        _page.WaitForAssertion(() => Assert.Contains("Converti", Row("Allegati opera", "Architettonico.ifc").TextContent));
    }

    [Fact]
    public async Task Rules_chunks_join_by_index_and_conversion_reads_the_IFC_header()
    {
        var http = Client();
        var guid = Guid.NewGuid();
        // Posts one chunk of a two-chunk upload with the multipart fields the API reads; the
        // shared uploadGuid ties both chunks to one attachment.
        async Task<HttpStatusCode> Chunk(int index, string text)
        {
            var form = new MultipartFormDataContent { { new StringContent(Opera), "operaId" }, { new StringContent(guid.ToString()), "uploadGuid" },
                { new StringContent(index.ToString()), "chunk-index" }, { new StringContent("2"), "total-chunk" } };
            form.Add(new ByteArrayContent(Encoding.ASCII.GetBytes(text)), "chunkFile", "Modello.ifc");
            return (await http.PostAsync("allegati/upload", form)).StatusCode;
        }
        // Chunk 1 arrives first and is accepted, yet no attachment exists until chunk 0 completes
        // the set. The stored data then joins the chunks by index, not by order of arrival.
        Assert.Equal(HttpStatusCode.OK, await Chunk(1, "-21;\n"));
        Assert.Empty(Db.Allegati.Where(a => a.Id == guid));
        Assert.Equal(HttpStatusCode.OK, await Chunk(0, "ISO-10303"));
        Assert.Equal("ISO-10303-21;\n", Encoding.ASCII.GetString(Db.Allegati.Single(a => a.Id == guid).Dati));

        // Converting the uploaded text, which starts with the ISO-10303-21 header, ends Converted.
        // The second call's attachment, which the asserts below find as Capitolato.pdf, ends
        // Failed.
        await http.PatchAsync($"allegati/convert3D?sourceUploadGuid={guid}", null);
        await http.PatchAsync("allegati/convert3D?sourceUploadGuid=90000000-0000-0000-0000-000000000001", null);
        Assert.Equal(AllegatoConversionState.Converted, Db.Allegati.Single(a => a.Id == guid).ConversionState);
        Assert.Equal(AllegatoConversionState.Failed, Db.Allegati.Single(a => a.FileName == "Capitolato.pdf").ConversionState);
        // An upload without a token is refused with 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Api.CreateClient().PostAsync("api/allegati/upload", new MultipartFormDataContent())).StatusCode);
    }

    [Fact]
    public async Task Rules_attachments_form_a_tree_through_ParentId_and_a_deleted_work_takes_its_files()
    {
        Open();
        // The attachments grid is flat rows in tree order: a child row follows its parent and is
        // indented by 20px in its first cell.
        var rows = _page.FindAll("#attachmentsAttachments tr.e-row").ToList();
        var child = Assert.Single(rows, r => r.TextContent.Contains("allegato A"));
        Assert.Contains("Relazione tecnica.pdf", rows[rows.IndexOf(child) - 1].TextContent);
        Assert.Contains("padding-left:20px", child.QuerySelector("td")!.GetAttribute("style"));

        // Deleting the work through the API also removes its projects and attachments from the
        // Store.
        await Client().DeleteAsync("opere/" + Opera);
        Assert.DoesNotContain(Db.Progetti, p => p.OperaId == Opera);
        Assert.DoesNotContain(Db.Allegati, a => a.OperaId == Guid.Parse(Opera));
    }

    [Fact]
    public async Task Errors_a_failed_delete_shows_the_banner_and_a_refused_upload_an_alert()
    {
        // SfDialogProvider gives the alert dialogs a host, so their text appears in alerts.Markup.
        var alerts = Render<SfDialogProvider>();
        Open();
        Select("Progetti opera", "Strutturale");
        // The project is deleted behind the page, so the page's own delete fails and shows the
        // error banner.
        await Client().DeleteAsync("progetti/" + Strutturale);
        Press("Progetti opera", "icon-elimina");
        _page.WaitForAssertion(() => Assert.Contains("Errore eliminazione progetti", _page.Find(".alert-danger").TextContent));

        // The API refuses this upload, and the page reports it in an alert that names the file.
        Upload("uploaderProgetti", "Progetti opera", [1, 2, 3], "Architettonico.dwg");
        alerts.WaitForAssertion(() => Assert.Contains("Il progetto Architettonico.dwg non è stato caricato", alerts.Markup), TimeSpan.FromSeconds(10));
    }
}
