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
    }
}
