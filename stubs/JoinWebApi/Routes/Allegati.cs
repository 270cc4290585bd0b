// Stand-in for the Join Web API: attachments of a work (a tree through ParentId), their chunked upload,
// download and 3D conversion. The conversion service is a stand-in too: an IFC file (text beginning with
// "ISO-10303-21") becomes Converted, any other file Failed.
using ModelData.Dto;

namespace JoinWebApi;

public static class AllegatiRoutes
{
    public static void MapAllegati(this RouteGroupBuilder api)
    {
        api.MapGet("allegati", (Store s, Guid operaId) =>
        {
            var list = s.Allegati.Where(a => a.OperaId == operaId).ToList();
            AllegatoDto Dto(Allegato a) => new()
            {
                Id = a.Id, ParentId = a.ParentId, FileName = a.FileName, Progetti = a.Progetti, Compressed = a.Compressed,
                ConversionState = a.ConversionState, UploadDateTime = a.UploadDateTime, Dimensione = a.Dati.Length,
                Children = list.Where(c => c.ParentId == a.Id).Select(Dto).ToList()
            };
            return list.Select(Dto).ToList();
        });
        api.MapDelete("allegati/{id:guid}", (Store s, Guid id) =>
        {
            if (s.Allegati.FirstOrDefault(a => a.Id == id) is not { } a) return Results.NotFound();
            s.RemoveAllegato(a);
            return Results.NoContent();
        });
        api.MapPatch("allegati/convert3D", (Store s, Guid sourceUploadGuid) =>
            SetState(s, sourceUploadGuid, a => IsIfc(a.Dati) ? AllegatoConversionState.Converted : AllegatoConversionState.Failed));
        api.MapPatch("allegati/unconvert3D", (Store s, Guid sourceUploadGuid) => SetState(s, sourceUploadGuid, _ => AllegatoConversionState.ToConvert));
        api.MapPost("allegati/upload", (Store s, HttpRequest req) => Upload(s, req, (operaId, uploadGuid, fileName, dati) =>
        {
            if (s.Allegati.Any(a => a.OperaId == operaId && Store.Same(a.FileName, fileName))) return Store.Duplicate();
            s.Allegati.Add(new Allegato { Id = uploadGuid, OperaId = operaId, FileName = fileName, Dati = dati, UploadDateTime = DateTime.Now });
            return Results.Ok();
        }));
        // The browser fetches this itself, with no token.
        api.MapGet("allegati/download", (Store s, Guid operaId, Guid uploadGuid) =>
            s.Allegati.FirstOrDefault(a => a.Id == uploadGuid && a.OperaId == operaId) is { } a
                ? Results.File(a.Dati, "application/octet-stream", a.FileName) : Results.NotFound()).AllowAnonymous();
    }

    public static bool IsIfc(byte[] dati) => dati.AsSpan().StartsWith("ISO-10303-21"u8);

    private static IResult SetState(Store s, Guid id, Func<Allegato, AllegatoConversionState> state)
    {
        if (s.Allegati.FirstOrDefault(a => a.Id == id) is not { } a) return Results.NotFound();
        a.ConversionState = state(a);
        return Results.NoContent();
    }

    /// <summary>Takes one chunk of the uploader ("chunkFile", "chunk-index", "total-chunk" and the form fields
    /// operaId and uploadGuid); when the file is whole, hands it to done.</summary>
    public static async Task<IResult> Upload(Store s, HttpRequest req, Func<Guid, Guid, string, byte[], IResult> done)
    {
        var form = await req.ReadFormAsync();
        if (!Guid.TryParse(form["operaId"], out var operaId) || !Guid.TryParse(form["uploadGuid"], out var uploadGuid)
            || form.Files["chunkFile"] is not { } file) return Results.BadRequest();
        if (!s.Opere.Any(o => o.Id == operaId)) return Results.NotFound();
        using var bytes = new MemoryStream();
        await file.CopyToAsync(bytes);
        var index = int.TryParse(form["chunk-index"], out var i) ? i : 0;
        var total = int.TryParse(form["total-chunk"], out var t) ? t : 1;
        return s.AddChunk(uploadGuid, index, total, bytes.ToArray()) is { } dati ? done(operaId, uploadGuid, file.FileName, dati) : Results.Ok();
    }
}
