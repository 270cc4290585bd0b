// Stand-in for the Join Web API: users.
using System.Security.Claims;
using System.Text.Json;
using ModelData.Dto;

namespace JoinWebApi;

/// <summary>The caller's record with the roles of the caller's token.</summary>
public class UtenteAttualeDto : UtenteDto
{
    public List<string> Auth0Roles { get; set; } = new();
}

public static class UtentiRoutes
{
    public static void MapUtenti(this RouteGroupBuilder api)
    {
        api.MapGet("utenti/get-utente-attuale", (Store s, ClaimsPrincipal u) =>
        {
            if (s.Caller(u) is not { } me) return Results.NotFound();
            var dto = JsonSerializer.Deserialize<UtenteAttualeDto>(JsonSerializer.Serialize(s.Utente(me)))!;
            dto.Auth0Roles = u.FindAll(TokenIssuer.RoleClaim).Select(c => c.Value).ToList();
            return Results.Ok(dto);
        });
        api.MapPost("utenti", (Store s, UtenteDto dto) =>
        {
            if (s.Utenti.Any(x => Store.Same(x.Email, dto.Email) || x.Id == dto.Id)) return Store.Duplicate();
            if (dto.Id == Guid.Empty) dto.Id = Guid.NewGuid();
            s.Utenti.Add(dto);
            return Results.Ok(s.Utente(dto));
        });
        api.MapPut("utenti/{id:guid}", (Store s, Guid id, UtenteDto dto) =>
        {
            if (s.Utenti.FirstOrDefault(x => x.Id == id) is not { } x) return Results.NotFound();
            if (s.Utenti.Any(o => o.Id != id && Store.Same(o.Email, dto.Email))) return Store.Duplicate();
            (x.Nome, x.Cognome, x.Email, x.Disabled, x.PrivacyConsent) = (dto.Nome, dto.Cognome, dto.Email.Trim(), dto.Disabled, dto.PrivacyConsent);
            return Results.NoContent();
        });
        api.MapGet("utenti/get-by-opera", (Store s, Guid operaId) => Out(s, s.GruppiOf(operaId).SelectMany(g => g.Utenti)));
        api.MapGet("utenti/get-by-team", (Store s, Guid teamId) => Out(s, s.Teams.Where(t => t.Id == teamId).SelectMany(t => t.Utenti)));
        api.MapGet("utenti/get-by-gruppo", (Store s, Guid gruppoId) => Out(s, s.Gruppi.Where(g => g.Id == gruppoId).SelectMany(g => g.Utenti)));
        // The users of the client's teams and those whose e-mail is in one of its domains.
        api.MapGet("utenti/get-by-cliente", (Store s, Guid clienteId) => Out(s, s.Teams.Where(t => t.ClienteId == clienteId).SelectMany(t => t.Utenti)
            .Concat(s.Utenti.Where(x => s.Clienti.Any(c => c.Id == clienteId && c.DominiAssociati.Any(d => Store.Same(d, x.Email.Split('@')[^1])))).Select(x => x.Id))));
        api.MapGet("utenti/get-gruppo-opera-utenti-ids", (Store s, Guid gruppoId, Guid operaId) =>
            s.GruppiOf(operaId).Where(g => g.Id == gruppoId).SelectMany(g => g.Utenti).ToList());
        api.MapGet("utenti/get-utente-by-email/{email}", (Store s, string email) =>
            s.Utenti.FirstOrDefault(x => Store.Same(x.Email, email)) is { } x ? Results.Ok(s.Utente(x)) : Results.NotFound());
        // The users in the teams of the clients in whose teams the caller is, once for each such client.
        api.MapGet("utenti/get-utenti-noti", (Store s, ClaimsPrincipal u) => s.Caller(u) is not { } me ? [] :
            s.Clienti.Where(c => s.TeamsOf(me.Id).Any(t => t.ClienteId == c.Id))
                .SelectMany(c => Out(s, s.Teams.Where(t => t.ClienteId == c.Id).SelectMany(t => t.Utenti)).Select(x => Noto(x, c.Nome))).ToList());
        api.MapPost("utenti/assign-utente-gruppo", (Store s, AssignUtenteGruppoDto dto) =>
        {
            if (s.Gruppi.FirstOrDefault(g => g.Id == dto.GruppoId) is not { } g || !s.Utenti.Any(x => x.Id == dto.UtenteId)) return Results.NotFound();
            if (!g.Utenti.Contains(dto.UtenteId)) g.Utenti.Add(dto.UtenteId);
            return Results.NoContent();
        });
        api.MapPost("utenti/remove-utente-gruppo", (Store s, AssignUtenteGruppoDto dto) =>
            s.Gruppi.FirstOrDefault(g => g.Id == dto.GruppoId)?.Utenti.Remove(dto.UtenteId) == true ? Results.NoContent() : Results.NotFound());
        // One's own account only: the id and the e-mail given must both be the caller's.
        api.MapDelete("utenti", (Store s, ClaimsPrincipal u, Guid? id, string? email) =>
        {
            if (s.Caller(u) is not { } me || id == null && email == null || id != null && id != me.Id || email != null && !Store.Same(email, me.Email)) return Results.Forbid();
            s.Utenti.Remove(me);
            s.Teams.ForEach(t => t.Utenti.Remove(me.Id));
            s.Gruppi.ForEach(g => g.Utenti.Remove(me.Id));
            return Results.NoContent();
        });
        api.MapPost("utenti/assign-utente-team", (Store s, AssignUtenteTeamDto dto) =>
        {
            if (s.Teams.FirstOrDefault(t => t.Id == dto.TeamId) is not { } t || !s.Utenti.Any(x => x.Id == dto.UtenteId)) return Results.NotFound();
            if (!t.Utenti.Contains(dto.UtenteId)) t.Utenti.Add(dto.UtenteId);
            return Results.NoContent();
        });
        api.MapPost("utenti/remove-utente-team", (Store s, AssignUtenteTeamDto dto) =>
            s.Teams.FirstOrDefault(t => t.Id == dto.TeamId)?.Utenti.Remove(dto.UtenteId) == true ? Results.NoContent() : Results.NotFound());
        api.MapPost("utenti/remove-utente-opera", (Store s, RemoveUtenteOperaDto dto) =>
        {
            if (!s.Opere.Any(o => o.Id == dto.OperaId)) return Results.NotFound();
            s.GruppiOf(dto.OperaId).ToList().ForEach(g => g.Utenti.Remove(dto.UtenteId));
            return Results.NoContent();
        });
    }

    private static List<UtenteDto> Out(Store s, IEnumerable<Guid> ids) =>
        s.Utenti.Where(x => ids.Contains(x.Id)).OrderBy(x => x.Cognome).ThenBy(x => x.Nome).Select(s.Utente).ToList();

    private static UtenteInfoWithClienteDto Noto(UtenteDto x, string cliente)
    {
        var n = JsonSerializer.Deserialize<UtenteInfoWithClienteDto>(JsonSerializer.Serialize(x))!;
        n.Cliente = cliente;
        return n;
    }
}
