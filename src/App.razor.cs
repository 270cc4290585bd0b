/*
 * Sets up the root render tree. An authentication-state cascade wraps a router that looks up pages
 * in the assembly holding Program. A matched route goes through an authorization check and is
 * shown in MainLayout. While authentication state resolves, a waiting message appears, and a
 * refusal message appears when the check fails. An unmatched route shows a not-found message in
 * the same layout. After each matched navigation, focus moves to the page's first h1.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using JoinWebUI.Services;
using JoinWebUI.Shared;

namespace JoinWebUI;
public class App : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // This component is outermost so that every descendant, above all AuthorizeRouteView, can
        // read the authentication state it cascades.
        __builder.OpenComponent<CascadingAuthenticationState>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)((__builder2) => {
            __builder2.OpenComponent<Router>(2);
            // Only routable components found in this assembly can match a URL.
            __builder2.AddComponentParameter(3, "AppAssembly", typeof(Program).Assembly);
            __builder2.AddAttribute(4, "Found", (RenderFragment<RouteData>)((routeData) => (__builder3) => {
                // Checks the page's authorization attributes, such as the role demand on the
                // clients page, before rendering it inside the default layout.
                __builder3.OpenComponent<AuthorizeRouteView>(5);
                __builder3.AddComponentParameter(6, "RouteData", routeData);
                __builder3.AddComponentParameter(7, "DefaultLayout", typeof(MainLayout));
                __builder3.AddAttribute(8, "Authorizing", (RenderFragment)((__builder4) => {
                    // Shown while the authentication check is still pending.
                    __builder4.AddMarkupContent(9, "<div class=\"d-flex justify-content-center mb-4\"><h3 class=\"fw-bold color-primary\">\r\n                            Verifica autenticazione in corso...\r\n                        </h3></div>");
                }));
                __builder3.AddAttribute(10, "NotAuthorized", (RenderFragment<AuthenticationState>)((context) => (__builder4) => {
                    __builder4.AddMarkupContent(11, "<div class=\"d-flex justify-content-center mb-4\"><h3 class=\"fw-bold color-red\">\r\n                            Non sei autorizzato a visualizzare questa pagina.\r\n                        </h3></div>");
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(12, "\r\n            ");
                // Moves keyboard focus to the first element matching h1 once a new route has
                // rendered.
                __builder3.OpenComponent<FocusOnNavigate>(13);
                __builder3.AddComponentParameter(14, "RouteData", routeData);
                __builder3.AddComponentParameter(15, "Selector", "h1");
                __builder3.CloseComponent();
            }));
            __builder2.AddAttribute(16, "NotFound", (RenderFragment)((__builder3) => {
                // No route data exists in this branch, so the layout is applied explicitly through
                // LayoutView rather than by a route view.
                __builder3.OpenComponent<LayoutView>(17);
                __builder3.AddComponentParameter(18, "Layout", typeof(MainLayout));
                __builder3.AddAttribute(19, "ChildContent", (RenderFragment)((__builder4) => {
                    __builder4.AddMarkupContent(20, "<div class=\"d-flex justify-content-center mb-4\"><h3 class=\"fw-bold color-red\">\r\n                        Pagina inesistente.\r\n                    </h3></div>");
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
    #pragma warning disable 0649
    [Inject]
    private IAuthSyncService _authSync { get; set; } = default!;
    #pragma warning restore 0649
    #pragma warning disable 0649
    [Inject]
    private JoinWebApiClient _apiClient { get; set; } = default!;
    #pragma warning restore 0649
}
