/*
 * Exercises one client's tag list through its UI: viewing, creating, renaming and deleting, and
 * refusing a name already in use. Apri signs in and renders TagList next to an SfDialogProvider
 * that hosts the confirm dialog, then waits for the list to fill. Each test checks the page
 * through Nomi and what the API actually kept through Salvati, which reads the Store straight from
 * the in-process API host.
 */
extern alias api;
using Bunit;
using JoinWebUI.Components;
using JoinWebUI.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Syncfusion.Blazor.Popups;
using Xunit;
using Store = api::JoinWebApi.Store;

namespace JoinWebUI.Tests;

/// <summary>Jobs 77-80: a client's tags, create, rename, delete.</summary>
public class TagTests : JoinTestContext
{
    /// <summary>
    /// The client whose tags every test opens and checks in the store.
    /// </summary>
    private static readonly Guid Alfa = Guid.Parse("10000000-0000-0000-0000-000000000001");
    private Store S => Api.Services.GetRequiredService<Store>();
    private IRenderedComponent<IComponent> _cut = null!;

    private void Apri()
    {
        SignIn("giulia.bianchi@example.com");
        _cut = Render(b =>
        {
            b.OpenComponent<SfDialogProvider>(0);
            b.CloseComponent();
            b.OpenComponent<TagList>(1);
            b.AddComponentParameter(2, "ClienteId", (Guid?)Alfa);
            b.CloseComponent();
        });
        Attendi(() => Assert.NotEmpty(Nomi()));
    }

    // Waits for what the page shows, then until the renderer has finished the work in hand.
    private void Attendi(Action verifica) => Attendi(_cut, verifica);

    /// <summary>
    /// Page order as rendered; Salvati sorts the stored names, so the expected arrays are
    /// alphabetical.
    /// </summary>
    private string[] Nomi() => _cut.FindAll("#tags li").Select(li => li.TextContent.Trim()).ToArray();
    private string[] Salvati() => S.Tags.Where(t => t.ClienteId == Alfa).Select(t => t.Nome).Order().ToArray();
    /// <summary>
    /// Clicks the icon's parent element, the button that holds the icon, rather than the icon
    /// itself.
    /// </summary>
    private void Bottone(string icona) => Agisci(_cut, () => _cut.Find($"#tags .{icona}").ParentElement!.Click());
    private void Aggiorna() => Agisci(_cut, () => _cut.Find("#tags .icon-aggiorna").ParentElement!.ClickAsync(new()));

    private void Seleziona(string nome)
    {
        Agisci(_cut, () => _cut.FindAll("#tags li").Single(li => li.TextContent.Trim() == nome).Click());
        // Selection counts as done only once the item reports aria-selected "true".
        Attendi(() => Assert.Equal("true", _cut.FindAll("#tags li").Single(li => li.TextContent.Trim() == nome).GetAttribute("aria-selected")));
    }

    private void Popup(string titolo, string nome)
    {
        // Waits for the expected dialog title before typing, so the name goes into the right
        // dialog.
        Attendi(() => Assert.Equal(titolo, _cut.Find(".e-dlg-header").TextContent.Trim()));
        Agisci(_cut, () => _cut.Find(".e-dialog input").Input(nome));
        Agisci(_cut, () => _cut.FindAll(".e-dialog button").Single(b => b.TextContent == "OK").Click());
    }

    private string Errore() => _cut.Find(".alert-danger").TextContent;

    [Fact]
    public void Job77_view_a_clients_tags()
    {
        Apri();
        Assert.Equal(["Gara", "Ristrutturazione", "Urgente"], Nomi());
        Assert.Equal($"/clienti/{Alfa}/tag", _cut.FindComponent<PageHeader>().Instance.Breadcrumbs.Last().Url);
    }

    [Fact]
    public void Job78_create_a_tag()
    {
        Apri();
        Bottone("icon-aggiungi-plus");
        Popup("Crea nuovo tag", "Preventivo");
        Attendi(() => Assert.Contains("Preventivo", Nomi()));
        // Sorted, "Preventivo" lands between "Gara" and "Ristrutturazione".
        Assert.Equal(["Gara", "Preventivo", "Ristrutturazione", "Urgente"], Salvati());
    }

    [Fact]
    public void Job79_rename_a_tag()
    {
        Apri();
        Seleziona("Gara");
        Aggiorna();
        Bottone("icon-edita");
        // The rename dialog opens prefilled with the selected tag's current name.
        Assert.Equal("Gara", _cut.Find(".e-dialog input").GetAttribute("value"));
        Popup("Rinomina tag", "Appalto");
        Attendi(() => Assert.Equal(["Appalto", "Ristrutturazione", "Urgente"], Salvati()));
        Assert.Contains("Appalto", Nomi());
    }

    [Fact]
    public void Job80_delete_a_tag_after_the_confirm()
    {
        Apri();
        Seleziona("Urgente");
        Aggiorna();
        Bottone("icon-elimina");
        Attendi(() => Assert.Contains("Eliminare il tag 'Urgente'?", _cut.Find(".e-dlg-service").TextContent));
        // Deletion happens only after the confirm dialog's "Sì" button is clicked.
        Agisci(_cut, () => _cut.FindAll(".e-dlg-service button").Single(b => b.TextContent == "Sì").Click());
        Attendi(() => Assert.DoesNotContain("Urgente", Nomi()));
        Assert.Equal(["Gara", "Ristrutturazione"], Salvati());
        // Deleting the tag also leaves no opera in the store whose TagIds still hold this id.
        Assert.DoesNotContain(S.Opere, o => o.TagIds.Contains(Guid.Parse("50000000-0000-0000-0000-000000000001")));
    }

    // Rules the jobs rest on.

    [Fact]
    public void Create_with_a_used_name_is_refused_and_the_next_create_works()
    {
        Apri();
        Bottone("icon-aggiungi-plus");
        // Lower-case "urgente" is refused though the stored tag is "Urgente", so the clash ignores
        // case.
        Popup("Crea nuovo tag", "urgente");
        Attendi(() => Assert.Equal("Errore creazione nuovo tag", Errore()));
        Assert.Equal(["Gara", "Ristrutturazione", "Urgente"], Salvati());
        // A create right after a refused one must still open the dialog and save.
        Bottone("icon-aggiungi-plus");
        Popup("Crea nuovo tag", "Collaudo");
        Attendi(() => Assert.Contains("Collaudo", Salvati()));
    }

    [Fact]
    public void Rename_to_a_used_name_is_refused()
    {
        Apri();
        Seleziona("Gara");
        // Unlike Job79, no refresh runs between selecting and opening the rename dialog.
        Bottone("icon-edita");
        Popup("Rinomina tag", "Urgente");
        Attendi(() => Assert.Equal("Errore rinomina tag", Errore()));
        Assert.Equal(["Gara", "Ristrutturazione", "Urgente"], Salvati());
    }
}
