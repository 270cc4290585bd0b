// Stand-in for the Join Web API: a project's information sheet (infoprogetto): its seeded attributes and those derived
// from the rest of the store (the bill's amount, the project's attachments), kept until get-info-clear reloads them.
using System.Globalization;
using System.Security.Claims;
using System.Text.Json;
using ModelData.Dto;
using ModelData.Model;
using Codici = ModelData.Model.BuiltInCodes.DefinizioneAttributo;

namespace JoinWebApi;

public class InfoProgetto
{
    public Guid ProgettoId { get; set; }
    public List<InfoProgettoDto> Attributi { get; set; } = new();
}

public static class InfoProgettoRoutes
{
    private static List<InfoProgettoDto> Deriva(Store s, ProgettoDto p, HttpRequest req)
    {
        var d = new List<InfoProgettoDto>();
        if (s.Computi.FirstOrDefault(c => c.ProgettoId == p.Id) is { } c)
            d.Add(new()
            {
                Codice = BuiltInCodes.Attributo.Importo, GroupName = "Dati tecnici", IsVisible = true, DefinizioneAttributoCodice = Codici.Contabilita,
                Etichetta = "Importo lavori", ValoreFormula = "Somma di quantità × prezzo", ValoreDescrizione = $"{c.Voci.Count} voci del computo",
                Descrizione = c.Voci.Sum(v => Math.Round(v.Quantita * v.Prezzo, 2)).ToString("N2", CultureInfo.GetCultureInfo("it-IT")) + " €"
            });
        var allegati = s.Allegati.Where(a => a.Progetti.Contains(p.Id)).OrderBy(a => a.FileName).ToList();
        if (allegati.Count > 0)
            d.Add(new()
            {
                Codice = "Allegati", GroupName = "Documenti", IsVisible = true, DefinizioneAttributoCodice = Codici.GuidCollection,
                GuidReferenceEntityTypeKey = BuiltInCodes.EntityType.Allegati, Etichetta = "Allegati",
                Descrizione = string.Join("~!@#$%^&*()_+", allegati.Select(a =>
                    $"{a.FileName}\n{req.Scheme}://{req.Host}{req.PathBase}/api/allegati/download?operaId={a.OperaId}&uploadGuid={a.Id}"))
            });
        return d;
    }

    private static List<InfoProgettoDto> Derivate(Store s, ProgettoDto p, HttpRequest req) =>
        s.InfoDerivate.TryGetValue(p.Id, out var d) ? d : s.InfoDerivate[p.Id] = Deriva(s, p, req);

    public static void MapInfoProgetto(this RouteGroupBuilder api)
    {
        api.MapGet("infoprogetto/get-info-progetto-totale/{progettoId:guid}", (Store s, ClaimsPrincipal u, HttpRequest req, Guid progettoId) =>
            ProgettiRoutes.Visibile(s, u, progettoId) is { } p && s.InfoProgetti.FirstOrDefault(i => i.ProgettoId == progettoId) is { } info
                ? Results.Ok(info.Attributi.Concat(Derivate(s, p, req)).ToList()) : Results.NotFound());
        api.MapGet("infoprogetto/get-info-clear/{progettoId:guid}", (Store s, ClaimsPrincipal u, HttpRequest req, Guid progettoId) =>
        {
            if (ProgettiRoutes.Visibile(s, u, progettoId) is not { } p) return Results.NotFound();
            var prima = s.InfoDerivate.Remove(progettoId, out var d) ? JsonSerializer.Serialize(d) : null;
            return Results.Ok(prima != JsonSerializer.Serialize(Derivate(s, p, req)));
        });
    }
}
