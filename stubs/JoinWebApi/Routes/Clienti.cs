// Stand-in for the Join Web API: clients (customers) and their domains.
using System.Security.Claims;
using ModelData.Dto;

namespace JoinWebApi;

public static class ClientiRoutes
{
    public static void MapClienti(this RouteGroupBuilder api)
    {
        api.MapGet("clienti/get-by-utente-admin", (Store s, ClaimsPrincipal u) => ClientiOf(s, u, true));
        api.MapGet("clienti/get-by-teams", (Store s, ClaimsPrincipal u) => ClientiOf(s, u, false));
        api.MapGet("clienti/check-domain-free", (Store s, string domain) =>
            s.Clienti.Any(c => c.DominiAssociati.Any(d => Store.Same(d, domain))) ? Store.Duplicate() : Results.Ok(Array.Empty<object>()));
        api.MapGet("clienti/{id:guid}", (Store s, Guid id) => s.Clienti.FirstOrDefault(c => c.Id == id) is { } c ? Results.Ok(c) : Results.NotFound());
        api.MapPut("clienti/{id:guid}", (Store s, Guid id, ClienteDto dto) =>
        {
            if (s.Clienti.FirstOrDefault(c => c.Id == id) is not { } c) return Results.NotFound();
            if (s.Clienti.Any(o => o.Id != id && (Store.Same(o.Nome, dto.Nome) || o.DominiAssociati.Any(d => dto.DominiAssociati.Any(n => Store.Same(d, n))))))
                return Store.Duplicate();
            (c.Nome, c.CodiceCliente, c.DominiAssociati) = (dto.Nome, dto.CodiceCliente, dto.DominiAssociati);
            return Results.NoContent();
        });
    }

    private static List<ClienteDto> ClientiOf(Store s, ClaimsPrincipal u, bool admin)
    {
        var me = s.Caller(u);
        return me == null ? [] : s.Clienti.Where(c => s.TeamsOf(me.Id).Any(t => t.ClienteId == c.Id && (t.IsAdmin || !admin))).OrderBy(c => c.Nome).ToList();
    }
}
