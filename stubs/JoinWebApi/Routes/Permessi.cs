// Stand-in for the Join Web API: roles, and permissions (the roles of a team or group on a client, sector, work or project).
using ModelData.Dto;

namespace JoinWebApi;

public static class PermessiRoutes
{
    public static void MapPermessi(this RouteGroupBuilder api)
    {
        api.MapGet("ruoli", (Store s) => s.Ruoli);
        api.MapGet("permessi/get-by-cliente", (Store s, Guid clienteId) =>
        {
            var oggetti = Oggetti(s, clienteId);
            return s.Permessi.Where(p => oggetti.Contains(p.OggettoId)).ToList();
        });
        api.MapPost("permessi", (Store s, PermessoDto dto) =>
        {
            if (!s.Teams.Any(t => t.Id == dto.SoggettoId) && !s.Gruppi.Any(g => g.Id == dto.SoggettoId) || !s.Clienti.Any(c => Oggetti(s, c.Id).Contains(dto.OggettoId)))
                return Results.NotFound();
            if (s.Permessi.Any(p => p.SoggettoId == dto.SoggettoId && p.OggettoId == dto.OggettoId)) return Store.Duplicate();
            dto.Id = Guid.NewGuid();
            s.Permessi.Add(dto);
            return Results.Ok(dto);
        });
        api.MapPut("permessi/{id:guid}", (Store s, Guid id, PermessoDto dto) =>
        {
            if (s.Permessi.FirstOrDefault(p => p.Id == id) is not { } p) return Results.NotFound();
            p.RuoliIds = dto.RuoliIds;
            return Results.NoContent();
        });
        api.MapDelete("permessi/{id:guid}", (Store s, Guid id) => s.Permessi.RemoveAll(p => p.Id == id) > 0 ? Results.NoContent() : Results.NotFound());
    }

    // The client, its sectors, its works and their projects.
    private static List<Guid> Oggetti(Store s, Guid clienteId)
    {
        var opere = s.Opere.Where(o => o.ClienteId == clienteId).Select(o => o.Id).ToList();
        return [clienteId, .. s.Settori.Where(x => x.ClienteId == clienteId).Select(x => x.Id), .. opere,
            .. s.Progetti.Where(p => opere.Any(o => Store.Same(p.OperaId, o.ToString()))).Select(p => p.Id)];
    }
}
