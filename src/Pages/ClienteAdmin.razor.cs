/*
 * Shows an admin landing page for the one client named by the ClienteId route GUID, available only
 * to users in the UtenteRegistrato role. OnInitializedAsync fetches the client DTO from
 * "clienti/{id}" and maps it to ClienteModel. From that it builds the breadcrumbs and six
 * navigation buttons, and BuildRenderTree draws the header and button group from that state. When
 * the request fails, only the error flag and message are set, so the header shows the error and no
 * buttons appear.
 */
using AutoMapper;
using JoinWebUI.Components;
using JoinWebUI.Models;
using JoinWebUI.Services;
using JoinWebUI.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ModelData.Dto;

namespace JoinWebUI.Pages;

[Authorize(Roles = "UtenteRegistrato")]
[Route("/clienti/{ClienteId:guid}")]
public class ClienteAdmin : ComponentBase
{
    private ClienteModel _cliente;

    private List<NavigationComponentInfo> _navButtons = new List<NavigationComponentInfo>();
    
    private bool _requestError = false;
    private string _requestErrorMessage = "";
    private IEnumerable<(string Name, string Url)> _breadcrumbs = new List<(string Name, string Url)>();

    [Parameter] public Guid ClienteId { get; set; }

    [Inject] private IMapper _mapper { get; set; } = null!;
    [Inject] private JoinWebApiClient _apiClient { get; set; } = null!;

    /// <summary>
    /// Until the client loads, and after a failed request, _cliente is null, so this falls back to
    /// an empty string and the header can still render.
    /// </summary>
    private string ClienteInfo => _cliente?.Info ?? string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.AddContent(2, "JoinWeb - Pannello amministrazione");
        }));
        builder.CloseComponent();

        builder.OpenComponent<PageHeader>(3);
        builder.AddComponentParameter(4, "Title", "Pannello di amministrazione");
        builder.AddComponentParameter(5, "ObjectType", "Cliente");
        builder.AddComponentParameter(6, "ObjectName", ClienteInfo);
        builder.AddComponentParameter(7, "Breadcrumbs", _breadcrumbs);
        builder.AddComponentParameter(8, "RequestError", _requestError);
        builder.AddComponentParameter(9, "RequestMessage", _requestErrorMessage);
        builder.CloseComponent();

        builder.OpenComponent<NavigationButtonGroup>(10);
        builder.AddComponentParameter(11, "NavigationButtons", _navButtons);
        builder.AddComponentParameter(12, "ButtonHeight", "160px");
        builder.CloseComponent();
    }

    /// <summary>
    /// The first render happens while this method awaits the request, with _cliente still null and
    /// no buttons.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _requestError = false;
        _requestErrorMessage = "";
        var result = await _apiClient
            .JsonGetAsync<ClienteDto>("clienti/" + ClienteId.ToString());

        if (!result.Success)
        {
            _requestError = true;
            _requestErrorMessage = "Errore scaricamento dati - Cliente";
            return;
        }
        _cliente = _mapper.Map<ClienteModel>(result.ResponseContentData);
        
        // For ClienteId {id} this yields "clienti/{id}", which is the second breadcrumb's URL and
        // the prefix of every button link, e.g. "clienti/{id}/domini". It has no leading slash,
        // unlike "/clienti".
        var baseUrl = "clienti/" + ClienteId.ToString();
        
        _breadcrumbs = new List<(string Name, string Url)>()
        {
            new("Amministrazione clienti", "/clienti"),
            new(_cliente.Info, baseUrl)
        };
        
        
        // Buttons render in the order they are added here; the second argument is null for all
        // six.
        _navButtons.Add(new NavigationComponentInfo("Domini associati", null, "icons/57645-domini.svg", baseUrl+"/domini"));
        _navButtons.Add(new NavigationComponentInfo("Licenze", null, "icons/57646-licenze.svg", baseUrl+"/licenze"));
        _navButtons.Add(new NavigationComponentInfo("Settori", null, "icons/57643-settore.svg", baseUrl+"/settori"));
        _navButtons.Add(new NavigationComponentInfo("Utenti", null, "icons/57635-utente.svg", baseUrl+"/utenti"));
        _navButtons.Add(new NavigationComponentInfo("Teams", null, "icons/57427-contatti.svg", baseUrl+"/teams"));
        _navButtons.Add(new NavigationComponentInfo("Permessi", null, "icons/57647-permessi.svg", baseUrl+"/permessi"));
        
        
        StateHasChanged();
    }
}
