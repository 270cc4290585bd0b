/*
 * Page at /clienti that shows the clients returned by the clienti endpoint as navigation buttons,
 * one per client, each linking to that client's page. On initialization it fetches the list, maps
 * it to models and sorts it. A failed call or an empty list sets the header's error flag and
 * message instead. Only users in the UtenteRegistrato role reach it.
 */
using AutoMapper;
using JoinWebUI.Components;
using JoinWebUI.Models;
using JoinWebUI.Services;
using JoinWebUI.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ModelData.Dto;

namespace JoinWebUI.Pages;
[Authorize(Roles = "UtenteRegistrato")]
[Route("/clienti")]
public class Administration : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)((__builder2) => {
            __builder2.AddContent(2, "JoinWeb - Amministrazione clienti");
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\r\n\r\n");
        __builder.OpenComponent<PageHeader>(4);
        __builder.AddComponentParameter(5, "Title", "Amministrazione Clienti");
        __builder.AddComponentParameter(6, "Breadcrumbs", _breadcrumbs);
        __builder.AddComponentParameter(7, "RequestError", _requestError);
        __builder.AddComponentParameter(8, "RequestMessage", _requestErrorMessage);
        __builder.CloseComponent();
        __builder.AddMarkupContent(9, "\r\n\r\n\r\n    ");
        __builder.OpenComponent<NavigationButtonGroup>(10);
        __builder.AddComponentParameter(11, "NavigationButtons", _navButtons);
        __builder.AddComponentParameter(12, "ButtonHeight", "180px");
        __builder.CloseComponent();
    }
    #pragma warning disable 0649
    [Inject]
    private IMapper _mapper { get; set; } = default!;
    #pragma warning restore 0649
    #pragma warning disable 0649
    [Inject]
    private JoinWebApiClient _apiClient { get; set; } = default!;
    #pragma warning restore 0649
    
    #nullable enable
    private List<ClienteModel> _clienti = new List<ClienteModel>();
    private bool _requestError = false;
    private string _requestErrorMessage = "";

    private IEnumerable<(string, string)> _breadcrumbs = new List<(string, string)>();
    /// <summary>
    /// Rebuilt from _clienti on every read, so each render reflects the current list, and no
    /// buttons appear while the list is empty.
    /// </summary>
    private List<NavigationComponentInfo> _navButtons
    {
        get
        {
            List<NavigationComponentInfo> buttonList = new List<NavigationComponentInfo>();
            foreach (var c in _clienti)
            {
                // Title is the client name, subtitle the code, the third argument null, and the
                // target the client page. For example, code 7 with IdString abc gives subtitle
                // Codice cliente 7 and link /clienti/abc.
                buttonList.Add(new (c.Nome, "Codice cliente " + c.CodiceCliente, null, "/clienti/" + c.IdString));
            }

            return buttonList;
        }
    }
    protected override async Task OnInitializedAsync()
    {
        _requestError = false;
        _requestErrorMessage = "";
        
        JoinWebApiClient.RequestResult<List<ClienteDto>?> clientiDb = await _apiClient.JsonGetAsync<List<ClienteDto>?>("clienti/get-by-utente-admin");

        // An empty list counts as an error: a successful call returning zero clients still shows
        // Errore #0 and leaves _clienti empty.
        if (clientiDb.Success && (clientiDb.ResponseContentData?.Count ?? 0) > 0)
        {
            _clienti = _mapper.Map<List<ClienteModel>>(clientiDb.ResponseContentData);
            // Orders clients by CodiceCliente ascending, as its CompareTo defines.
            _clienti.Sort((a, b) => a.CodiceCliente.CompareTo(b.CodiceCliente));
        }
        else
        {
            _requestError = true;
            _requestErrorMessage = "Errore #0 - Lista clienti";
        }

        // Set whatever the request outcome, so the breadcrumb shows even on error.
        _breadcrumbs = new List<(string, string)>()
        {
            ("Amministrazione clienti", "/clienti")
        };
        StateHasChanged();
    }

    public delegate void NavigateToDelegate(string url);
}
