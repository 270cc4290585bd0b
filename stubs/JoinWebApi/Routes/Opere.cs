// Stand-in for the Join Web API: works (opere).
using System.Security.Claims;
using ModelData.Dto;

namespace JoinWebApi;

public static class OpereRoutes
{
    public static void MapOpere(this RouteGroupBuilder api)
    {
        api.MapGet("opere", (Store s, ClaimsPrincipal u) => s.OpereVisibili(s.Caller(u)).OrderBy(o => o.Nome).ToList());
        api.MapGet("opere/get-by-settore", (Store s, Guid settoreId) => s.Opere.Where(o => o.SettoreId == settoreId).OrderBy(o => o.Nome).ToList());
        api.MapGet("opere/{id:guid}", (Store s, Guid id) => s.Opere.FirstOrDefault(o => o.Id == id) is { } o ? Results.Ok(o) : Results.NotFound());
        api.MapPost("opere", (Store s, OperaCreateDto dto) =>
        {
            if (s.Settori.FirstOrDefault(x => x.Id == dto.SettoreId) is not { } settore) return Results.NotFound();
            if (s.Opere.Any(o => o.Id == dto.Id || o.ClienteId == settore.ClienteId && Store.Same(o.Nome, dto.Nome))) return Store.Duplicate();
            var o = new OperaDto
            {
                Id = dto.Id == Guid.Empty ? Guid.NewGuid() : dto.Id, SettoreId = settore.Id, ClienteId = settore.ClienteId,
                Nome = dto.Nome.Trim(), Descrizione = dto.Descrizione ?? "", TagIds = dto.TagIds ?? []
            };
            s.Opere.Add(o);
            return Results.Ok(o);
        });
        api.MapPut("opere/{id:guid}", (Store s, Guid id, OperaUpdateDto dto) =>
        {
            if (s.Opere.FirstOrDefault(o => o.Id == id) is not { } o) return Results.NotFound();
            var settore = s.Settori.FirstOrDefault(x => x.Id == dto.SettoreId) ?? s.Settori.First(x => x.Id == o.SettoreId);
            if (s.Opere.Any(x => x.Id != id && x.ClienteId == settore.ClienteId && Store.Same(x.Nome, dto.Nome))) return Store.Duplicate();
            (o.SettoreId, o.ClienteId, o.Nome, o.Descrizione, o.TagIds) = (settore.Id, settore.ClienteId, dto.Nome.Trim(), dto.Descrizione ?? "", dto.TagIds ?? []);
            return Results.NoContent();
        });
        api.MapDelete("opere/{id:guid}", (Store s, Guid id) =>
        {
            if (s.Opere.FirstOrDefault(o => o.Id == id) is not { } o) return Results.NotFound();
            s.RemoveOpera(o);
            return Results.NoContent();
        });
    }
}
