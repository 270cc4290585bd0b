// Stand-in for the Join Web API: projects of a work, one project, and the upload that adds one from a file.
using System.Security.Claims;
using ModelData.Dto;

namespace JoinWebApi;

public static class ProgettiRoutes
{
    /// <summary>The project, if its work is one the caller sees.</summary>
    public static ProgettoDto? Visibile(Store s, ClaimsPrincipal u, Guid id) =>
        s.Progetti.FirstOrDefault(p => p.Id == id) is { } p && s.OpereVisibili(s.Caller(u)).Any(o => Store.Same(o.Id.ToString(), p.OperaId)) ? p : null;

    public static void MapProgetti(this RouteGroupBuilder api)
    {
        api.MapGet("progetti", (Store s, Guid operaId) => s.Progetti.Where(p => Store.Same(p.OperaId, operaId.ToString())).OrderBy(p => p.Nome).ToList());
        api.MapGet("progetti/{id:guid}", (Store s, ClaimsPrincipal u, Guid id) => Visibile(s, u, id) is { } p ? Results.Ok(p) : Results.NotFound());
        api.MapDelete("progetti/{id:guid}", (Store s, Guid id) =>
        {
            if (s.Progetti.FirstOrDefault(p => p.Id == id) is not { } p) return Results.NotFound();
            s.Progetti.Remove(p);
            s.Allegati.ForEach(a => a.Progetti.Remove(id));
            return Results.NoContent();
        });
        api.MapPost("progetti/upload", (Store s, HttpRequest req) => AllegatiRoutes.Upload(s, req, (operaId, uploadGuid, fileName, dati) =>
        {
            var nome = Path.GetFileNameWithoutExtension(fileName);
            if (s.Progetti.Any(p => Store.Same(p.OperaId, operaId.ToString()) && Store.Same(p.Nome, nome))) return Store.Duplicate();
            s.Progetti.Add(new ProgettoDto { Id = uploadGuid, OperaId = operaId.ToString(), Nome = nome });
            return Results.Ok();
        }));
    }
}
