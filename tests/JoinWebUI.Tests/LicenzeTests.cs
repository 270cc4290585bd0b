/*
 * Checks the client licence page as each signed-in user sees it, against the in-process API and
 * its Store. Apri signs in and reads the user's info. It renders a dialog provider beside the
 * page, which sits inside the cascading value it reads, then waits for a text that shows loading
 * has ended. Card, Bottone, Righe, Dialogo and Pulsante find elements by card title, icon or
 * button text, and Licenzia gives a team a seat through the search dialog. The tests compare what
 * the two users may do and check the Store after each change.
 */
extern alias api;
using AngleSharp.Dom;
using Bunit;
using JoinWebUI.Models;
using JoinWebUI.Pages;
using JoinWebUI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Syncfusion.Blazor.Popups;
using Xunit;
using Store = api::JoinWebApi.Store;

namespace JoinWebUI.Tests;

/// <summary>Jobs 47-54: a client's licence, its archive and the teams' licence seats.</summary>
public class LicenzeTests : JoinTestContext
{
    /// <summary>
    /// The two signed-in users and the titles of the teams and archive cards.
    /// </summary>
    private const string Sara = "sara.conti@example.com", Mario = "mario.rossi@example.com", Teams = "Teams associati alla licenza", Archivio = "Licenze archiviate";
    private static readonly Guid Alfa = Guid.Parse("10000000-0000-0000-0000-000000000001"), Beta = Guid.Parse("10000000-0000-0000-0000-000000000002");
    private Store S => Api.Services.GetRequiredService<Store>();
    /// <summary>
    /// Typed as IComponent because the root is a render fragment holding the provider and the page.
    /// </summary>
    private IRenderedComponent<IComponent> _cut = null!;

    // The page as MainLayout gives it: the signed-in user cascaded under the name "JoinUser".
    private void Apri(string email, Guid cliente, string pronto = "Amministrazione Clienti")
    {
        SignIn(email);
        // The user info is read synchronously before rendering, so the cascade already has it on
        // the first render.
        var utente = Services.GetRequiredService<IAuthSyncService>().GetJoinUserInfoAsync().Result;
        _cut = Render(b =>
        {
            b.OpenComponent<SfDialogProvider>(0);
            b.CloseComponent();
            b.OpenComponent<CascadingValue<UtenteModel>>(1);
            b.AddComponentParameter(2, "Name", "JoinUser");
            b.AddComponentParameter(3, "Value", utente);
            b.AddComponentParameter(4, "ChildContent", (RenderFragment)(c =>
            {
                c.OpenComponent<ClienteLicenze>(0);
                c.AddComponentParameter(1, "ClienteId", (Guid?)cliente);
                c.CloseComponent();
            }));
            b.CloseComponent();
        });
        // pronto is any text in the markup; the failed-load test passes the error alert's class
        // name.
        Attendi(() => Assert.Contains(pronto, _cut.Markup));
    }

    private void Attendi(Action verifica) => Attendi(_cut, verifica);

    private void Click(Func<IElement> find) => Agisci(_cut, () => find().Click(new MouseEventArgs()));
    private IElement Card(string titolo) => _cut.FindAll(".e-card").Single(c => c.QuerySelector(".e-card-header-title")!.TextContent == titolo);
    private IElement Bottone(string card, string icona) => Card(card).QuerySelectorAll(".e-card-header button").First(b => b.InnerHtml.Contains(icona));
    private IElement Pulsante(string testo) => _cut.FindAll("button").Single(b => b.TextContent.Trim() == testo);
    /// <summary>
    /// The first cell of each data row; an empty card gives an empty array.
    /// </summary>
    private string[] Righe(string card) => Card(card).QuerySelectorAll("tr.e-row").Select(r => r.QuerySelector("td")!.TextContent.Trim()).ToArray();
    /// <summary>
    /// Confirm boxes (.e-dlg-service) are left out; null when no content dialog is open.
    /// </summary>
    private IElement? Dialogo() => _cut.FindAll(".e-dialog:not(.e-dlg-service)").SingleOrDefault(d => d.QuerySelector(".e-dlg-content") != null);
    private string Errore() => _cut.Find(".alert-danger").TextContent;
    private void Ok() => Click(() => Dialogo()!.QuerySelectorAll("button").First(b => b.TextContent == "OK"));

    // Gives the team a seat through the team search dialog.
    private void Licenzia(string team)
    {
        Click(() => Bottone(Teams, "icon-aggiungi-plus"));
        Attendi(() => Assert.Contains(team, Dialogo()!.TextContent));
        Click(() => Dialogo()!.QuerySelectorAll("li").First(li => li.TextContent.Contains(team)));
        Ok();
        // After OK the teams card must list exactly this team.
        Attendi(() => Assert.Equal([team], Righe(Teams)));
    }

    [Fact]
    public void Job47_view_a_client_with_no_licence()
    {
        Apri(Mario, Alfa);
        Assert.Contains("Nessuna licenza impostata", _cut.Markup);
        // Alfa's two teams have a seat, but with no licence the page lists none.
        Assert.Empty(Righe(Teams));
        Assert.Empty(Righe(Archivio));
        Assert.Empty(_cut.FindAll(".alert-danger"));
    }

    [Fact]
    public void Job48_a_key_is_refused_by_the_licence_server_and_a_plain_admin_cannot_enter_one()
    {
        Apri(Sara, Alfa);
        Click(() => Pulsante("Inserisci chiave"));
        Attendi(() => Assert.Contains("Inserisci chiave di licenza", Dialogo()!.TextContent));
        // The key is padded with spaces; the licence server refuses it, and the error banner
        // reports BadRequest.
        Agisci(_cut, () => Dialogo()!.QuerySelector("input")!.Input(" ABCD-1234-EFGH "));
        Ok();
        // The dialog closes before the answer comes, and nothing is stored.
        Assert.Null(Dialogo());
        Attendi(() => Assert.Equal("Errore inserimento/ripristino licenza - BadRequest", Errore()));
        Assert.Contains("Nessuna licenza impostata", _cut.Markup);
        Assert.Empty(S.Licenze);

        Apri(Mario, Alfa);
        Click(() => Pulsante("Inserisci chiave"));
        // For this user the same button opens no dialog.
        Assert.Null(Dialogo());
    }

    [Fact]
    public void Jobs49_to_51_archive_restore_and_delete_wait_for_a_stored_licence()
    {
        // The same checks run for both users: with no stored licence, every archive action stays
        // disabled.
        foreach (var utente in new[] { Sara, Mario })
        {
            Apri(utente, Alfa);
            Assert.True(Pulsante("Archivia").HasAttribute("disabled"));
            Assert.Empty(Righe(Archivio));
            Assert.True(Bottone(Archivio, "icon-annulla-azione").HasAttribute("disabled"));
            Assert.True(Bottone(Archivio, "icon-elimina").HasAttribute("disabled"));
        }
    }

    [Fact]
    public void Job52_only_the_vendor_administrator_has_the_key_column()
    {
        Apri(Sara, Alfa);
        Assert.Contains("Chiave", Card(Archivio).QuerySelectorAll("th").Select(th => th.TextContent));
        Apri(Mario, Alfa);
        Assert.DoesNotContain("Chiave", Card(Archivio).QuerySelectorAll("th").Select(th => th.TextContent));
    }

    [Fact]
    public void Job53_give_a_team_a_licence_seat()
    {
        Apri(Mario, Beta);
        Licenzia("Strutture");
        Assert.True(S.Teams.Single(t => t.Nome == "Strutture").IsLicensed);
    }

    [Fact]
    public void Job54_remove_the_licence_seat_after_the_confirm()
    {
        Apri(Mario, Alfa);
        Licenzia("Progettazione");
        // Clicking the row selects the team, which enables the remove button.
        Click(() => Card(Teams).QuerySelector("tr.e-row td")!);
        Assert.False(Bottone(Teams, "icon-chiudi").HasAttribute("disabled"));
        Click(() => Bottone(Teams, "icon-chiudi"));
        Attendi(() => Assert.Contains("Disassociare il team selezionato dalla licenza?", _cut.Find(".e-dlg-service").TextContent));
        Click(() => _cut.Find(".e-dlg-service .e-primary"));
        Attendi(() => Assert.Empty(Righe(Teams)));
        // The seat goes only after the confirm is accepted, and the Store shows the team
        // unlicensed.
        Assert.False(S.Teams.Single(t => t.Nome == "Progettazione").IsLicensed);
    }

    [Fact]
    public void A_client_the_server_does_not_know_stops_the_load()
    {
        // A random client id stops loading with an error banner.
        Apri(Mario, Guid.NewGuid(), "alert-danger");
        Assert.Equal("Errore #1 - Cliente", Errore());
    }
}
