// Stand-in for the Join Web API: sectors of a client.
using ModelData.Dto;

namespace JoinWebApi;

public static class SettoriRoutes
{
    public static void MapSettori(this RouteGroupBuilder api)
    {
        api.MapGet("settori/get-by-cliente", (Store s, Guid clienteId) => s.Settori.Where(x => x.ClienteId == clienteId).OrderBy(x => x.Nome).ToList());
        api.MapGet("settori/{id:guid}", (Store s, Guid id) => s.Settori.FirstOrDefault(x => x.Id == id) is { } x ? Results.Ok(x) : Results.NotFound());
        api.MapPost("settori", (Store s, SettoreCreateDto dto) =>
        {
            if (!s.Clienti.Any(c => c.Id == dto.ClienteId)) return Results.NotFound();
            if (s.Settori.Any(x => x.ClienteId == dto.ClienteId && Store.Same(x.Nome, dto.Nome))) return Store.Duplicate();
            var x = new SettoreDto { Id = Guid.NewGuid(), ClienteId = dto.ClienteId, Nome = dto.Nome.Trim() };
            s.Settori.Add(x);
            return Results.Ok(x);
        });
        api.MapPut("settori/{id:guid}", (Store s, Guid id, SettoreUpdateDto dto) =>
        {
            if (s.Settori.FirstOrDefault(x => x.Id == id) is not { } x) return Results.NotFound();
            if (s.Settori.Any(o => o.Id != id && o.ClienteId == x.ClienteId && Store.Same(o.Nome, dto.Nome))) return Store.Duplicate();
            x.Nome = dto.Nome.Trim();
            return Results.NoContent();
        });
        api.MapDelete("settori/{id:guid}", (Store s, Guid id) =>
        {
            if (s.Settori.FirstOrDefault(x => x.Id == id) is not { } x) return Results.NotFound();
            s.Opere.Where(o => o.SettoreId == id).ToList().ForEach(s.RemoveOpera);
            s.Settori.Remove(x);
            return Results.NoContent();
        });
    }
}
