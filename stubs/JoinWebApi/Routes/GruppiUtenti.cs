// Stand-in for the Join Web API: groups of users (and teams) of a work.
using ModelData.Dto;

namespace JoinWebApi;

public static class GruppiUtentiRoutes
{
    public static void MapGruppiUtenti(this RouteGroupBuilder api)
    {
        api.MapGet("gruppiutenti/get-by-opera", (Store s, Guid operaId) =>
            s.GruppiOf(operaId).OrderBy(g => g.Nome).Select(g => new GruppoUtentiDto { Id = g.Id, OperaId = g.OperaId, Nome = g.Nome }).ToList());
        api.MapGet("gruppiutenti/get-utente-opera-gruppi-ids", (Store s, Guid utenteId, Guid operaId) =>
            s.GruppiOf(operaId).Where(g => g.Utenti.Contains(utenteId)).Select(g => g.Id).ToList());
        api.MapGet("gruppiutenti/get-team-opera-gruppi-ids", (Store s, Guid teamId, Guid operaId) =>
            s.GruppiOf(operaId).Where(g => g.Teams.Contains(teamId)).Select(g => g.Id).ToList());
        api.MapPost("gruppiutenti", (Store s, GruppoUtentiCreateDto dto) =>
        {
            if (!s.Opere.Any(o => o.Id == dto.OperaId)) return Results.NotFound();
            if (s.GruppiOf(dto.OperaId).Any(g => Store.Same(g.Nome, dto.Nome))) return Store.Duplicate();
            var g = new Gruppo { Id = Guid.NewGuid(), OperaId = dto.OperaId, Nome = dto.Nome.Trim() };
            s.Gruppi.Add(g);
            return Results.Ok(new GruppoUtentiDto { Id = g.Id, OperaId = g.OperaId, Nome = g.Nome });
        });
        api.MapPut("gruppiutenti/{id:guid}", (Store s, Guid id, GruppoUtentiUpdateDto dto) =>
        {
            if (s.Gruppi.FirstOrDefault(g => g.Id == id) is not { } g) return Results.NotFound();
            if (s.GruppiOf(g.OperaId).Any(o => o.Id != id && Store.Same(o.Nome, dto.Nome))) return Store.Duplicate();
            g.Nome = dto.Nome.Trim();
            return Results.NoContent();
        });
        api.MapDelete("gruppiutenti/{id:guid}", (Store s, Guid id) => s.Gruppi.RemoveAll(g => g.Id == id) > 0 ? Results.NoContent() : Results.NotFound());
    }
}
