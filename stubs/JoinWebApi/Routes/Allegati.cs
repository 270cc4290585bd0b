// Stand-in for the Join Web API: attachments of a work, listed and downloaded (what the 3D model tab reads).
using ModelData.Dto;

namespace JoinWebApi;

public static class AllegatiRoutes
{
    public static void MapAllegati(this RouteGroupBuilder api)
    {
        api.MapGet("allegati", (Store s, Guid operaId) => s.Allegati.Where(a => a.OperaId == operaId).Select(a => new AllegatoDto
        {
            Id = a.Id, ParentId = a.ParentId, FileName = a.FileName, Progetti = a.Progetti, Compressed = a.Compressed,
            ConversionState = a.ConversionState, UploadDateTime = a.UploadDateTime, Dimensione = a.Dati.Length
        }).ToList());
        // The browser fetches this itself, with no token.
        api.MapGet("allegati/download", (Store s, Guid operaId, Guid uploadGuid) =>
            s.Allegati.FirstOrDefault(a => a.Id == uploadGuid && a.OperaId == operaId) is { } a
                ? Results.File(a.Dati, "application/octet-stream", a.FileName) : Results.NotFound()).AllowAnonymous();
    }
}
