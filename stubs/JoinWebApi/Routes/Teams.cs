// Stand-in for the Join Web API: teams of a client, and teams in the groups of a work.
using ModelData.Dto;

namespace JoinWebApi;

public static class TeamsRoutes
{
    public static void MapTeams(this RouteGroupBuilder api)
    {
        api.MapGet("teams/get-by-cliente", (Store s, Guid clienteId) => Dto(s.Teams.Where(t => t.ClienteId == clienteId)));
        api.MapGet("teams/get-by-cliente-utente", (Store s, Guid clienteId, Guid utenteId) => Dto(s.Teams.Where(t => t.ClienteId == clienteId && t.Utenti.Contains(utenteId))));
        api.MapPost("teams", (Store s, TeamCreateDto dto) =>
        {
            if (!s.Clienti.Any(c => c.Id == dto.ClienteId)) return Results.NotFound();
            if (s.Teams.Any(t => t.ClienteId == dto.ClienteId && Store.Same(t.Nome, dto.Nome))) return Store.Duplicate();
            var t = new Team { Id = Guid.NewGuid(), ClienteId = dto.ClienteId, Nome = dto.Nome.Trim(), IsAdmin = dto.IsAdmin, IsLicensed = dto.IsLicensed };
            s.Teams.Add(t);
            return Results.Ok(Dto([t])[0]);
        });
        api.MapPut("teams/{id:guid}", (Store s, Guid id, TeamUpdateDto dto) =>
        {
            if (s.Teams.FirstOrDefault(t => t.Id == id) is not { } t) return Results.NotFound();
            if (s.Teams.Any(o => o.Id != id && o.ClienteId == t.ClienteId && Store.Same(o.Nome, dto.Nome))) return Store.Duplicate();
            (t.Nome, t.IsAdmin, t.IsLicensed) = (dto.Nome.Trim(), dto.IsAdmin, dto.IsLicensed);
            return Results.NoContent();
        });
        api.MapDelete("teams/{id:guid}", (Store s, Guid id) =>
        {
            if (s.Teams.FirstOrDefault(t => t.Id == id) is not { } t) return Results.NotFound();
            s.Teams.Remove(t);
            s.Gruppi.ForEach(g => g.Teams.Remove(id));
            return Results.NoContent();
        });
        api.MapGet("teams/get-by-gruppo", (Store s, Guid gruppoId) => Dto(s.Teams.Where(t => s.Gruppi.Any(g => g.Id == gruppoId && g.Teams.Contains(t.Id)))));
        api.MapGet("teams/get-by-opera", (Store s, Guid operaId) => Dto(s.Teams.Where(t => s.GruppiOf(operaId).Any(g => g.Teams.Contains(t.Id)))));
        api.MapGet("teams/get-gruppo-opera-teams-ids", (Store s, Guid gruppoId, Guid operaId) =>
            s.GruppiOf(operaId).Where(g => g.Id == gruppoId).SelectMany(g => g.Teams).ToList());
        api.MapPost("teams/assign-team-gruppo", (Store s, AssignTeamGruppoDto dto) =>
        {
            if (s.Gruppi.FirstOrDefault(g => g.Id == dto.GruppoId) is not { } g || !s.Teams.Any(t => t.Id == dto.TeamId)) return Results.NotFound();
            if (!g.Teams.Contains(dto.TeamId)) g.Teams.Add(dto.TeamId);
            return Results.NoContent();
        });
        api.MapPost("teams/remove-team-gruppo", (Store s, AssignTeamGruppoDto dto) =>
            s.Gruppi.FirstOrDefault(g => g.Id == dto.GruppoId)?.Teams.Remove(dto.TeamId) == true ? Results.NoContent() : Results.NotFound());
        api.MapPost("teams/remove-team-opera", (Store s, RemoveTeamOperaDto dto) =>
        {
            if (!s.Opere.Any(o => o.Id == dto.OperaId)) return Results.NotFound();
            s.GruppiOf(dto.OperaId).ToList().ForEach(g => g.Teams.Remove(dto.TeamId));
            return Results.NoContent();
        });
    }

    private static List<TeamDto> Dto(IEnumerable<Team> teams) =>
        teams.OrderBy(t => t.Nome).Select(t => new TeamDto { Id = t.Id, ClienteId = t.ClienteId, Nome = t.Nome, IsAdmin = t.IsAdmin, IsLicensed = t.IsLicensed }).ToList();
}
