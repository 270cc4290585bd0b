// Stand-in for the Join Web API: tags of a client, put on works.
using System.Security.Claims;
using ModelData.Dto;

namespace JoinWebApi;

public static class TagsRoutes
{
    public static void MapTags(this RouteGroupBuilder api)
    {
        api.MapGet("tags", (Store s, ClaimsPrincipal u, Guid? clienteId) =>
        {
            var clienti = clienteId is Guid c ? [c] : s.ClientiVisibili(s.Caller(u)).ToList();
            return s.Tags.Where(t => clienti.Contains(t.ClienteId)).OrderBy(t => t.Nome).ToList();
        });
        api.MapPost("tags", (Store s, TagDto dto) =>
        {
            if (!s.Clienti.Any(c => c.Id == dto.ClienteId)) return Results.NotFound();
            if (s.Tags.Any(t => t.ClienteId == dto.ClienteId && Store.Same(t.Nome, dto.Nome))) return Store.Duplicate();
            var t = new TagDto { Id = Guid.NewGuid(), ClienteId = dto.ClienteId, Nome = dto.Nome.Trim() };
            s.Tags.Add(t);
            return Results.Ok(t);
        });
        api.MapPut("tags/{id:guid}", (Store s, Guid id, TagDto dto) =>
        {
            if (s.Tags.FirstOrDefault(t => t.Id == id) is not { } t) return Results.NotFound();
            if (s.Tags.Any(o => o.Id != id && o.ClienteId == t.ClienteId && Store.Same(o.Nome, dto.Nome))) return Store.Duplicate();
            t.Nome = dto.Nome.Trim();
            return Results.NoContent();
        });
        api.MapDelete("tags/{id:guid}", (Store s, Guid id) =>
        {
            if (s.Tags.FirstOrDefault(t => t.Id == id) is not { } t) return Results.NotFound();
            s.Tags.Remove(t);
            s.Opere.ForEach(o => o.TagIds.Remove(id));
            return Results.NoContent();
        });
    }
}
