// Stand-in for the Join Web API: a project's bill of quantities (computo): the attributes to filter by with their
// distinct values, the groupers, and the items filtered and grouped as the caller asks.
using System.Security.Claims;
using ModelData.Dto;
using ModelData.Model;

namespace JoinWebApi;

/// <summary>A project's bill as stored: attribute definitions, and items whose Attributi are keyed by attribute code.</summary>
public class Computo
{
    public Guid ProgettoId { get; set; }
    public Guid OperaId { get; set; }
    public List<AttributoFiltroDto> Attributi { get; set; } = new();
    public List<ComputoDto> Voci { get; set; } = new();

    public List<string> Valori(string codice) =>
        Voci.Select(v => v.Attributi.GetValueOrDefault(codice)).OfType<string>().Distinct().Order(StringComparer.Ordinal).ToList();

    /// <summary>A leaf compares the item's value of the attribute; OR wants one child, any other operator all.</summary>
    public static bool Soddisfa(ComputoDto v, AttributoFiltroCompositoDto? f) =>
        f == null
        || (f.AttributoFiltro is { } a
            ? f.Condizione == ValoreConditionEnum.EQUAL && v.Attributi.GetValueOrDefault(a.Codice) == f.Valore
            : f.OperatoreLogico == ValoreConditionsGroupOperator.OR ? f.Children.Any(c => Soddisfa(v, c)) : f.Children.All(c => Soddisfa(v, c)));
}

public static class ComputoRoutes
{
    private static Computo? Di(Store s, ClaimsPrincipal u, Guid progettoId) =>
        s.Computi.FirstOrDefault(c => c.ProgettoId == progettoId) is { } c && s.OpereVisibili(s.Caller(u)).Any(o => o.Id == c.OperaId) ? c : null;

    public static void MapComputo(this RouteGroupBuilder api)
    {
        api.MapGet("computo/get-computo-attributi-per-filtro/{progettoId:guid}", (Store s, ClaimsPrincipal u, Guid progettoId) =>
            Di(s, u, progettoId) is not { } c ? Results.NotFound() : Results.Ok(c.Attributi.Select(a =>
            {
                var x = a.Clone();
                (x.ProgettoId, x.ValoriUnivoci) = (progettoId, c.Valori(a.Codice));
                return x;
            }).ToList()));
        api.MapGet("computo/get-computo-raggruppatori/{progettoId:guid}", (Store s, ClaimsPrincipal u, Guid progettoId) =>
            Di(s, u, progettoId) is not { } c ? Results.NotFound() : Results.Ok(c.Attributi.GroupBy(a => a.CodiceGruppo).Select(g => new AttributoRaggruppatoreDto
            {
                Codice = g.Key, CodiceGruppo = g.Key, ValoreEtichetta = g.Key,
                SottoGruppo = g.Select((a, i) => new AttributoRaggruppatoreDto
                {
                    AttributoId = a.AttributoId ?? Guid.Empty, Codice = a.Codice, CodiceGruppo = g.Key + "_gruppo", DefinizionAttributoCodice = a.DefinizionAttributoCodice,
                    ValoreEtichetta = a.Descrizione, ValoriUnivociOrdered = c.Valori(a.Codice), SequenceNumber = i, IsAllowMasterGrouping = true
                }).ToList()
            }).ToList()));
        api.MapPost("computo/get-computo-aggregato/{progettoId:guid}", (Store s, ClaimsPrincipal u, Guid progettoId, ComputoRichiestaDto r) =>
        {
            if (Di(s, u, progettoId) is not { } c) return Results.NotFound();
            var etichette = c.Attributi.ToDictionary(a => a.Codice, a => a.Descrizione);
            return Results.Ok(c.Voci
                .Where(v => Computo.Soddisfa(v, r.Filtro) && (r.GlobalIds is not { Count: > 0 } g || v.GlobalIds.Any(e => g.Any(x => x.GlobalId == e.GlobalId))))
                .Select(v => new ComputoDto
                {
                    NomeGruppo = r.Raggruppatori.Count == 0 ? "Tutte le voci" : string.Join(" / ", r.Raggruppatori.Select(k => v.Attributi.GetValueOrDefault(k) ?? "(nessun valore)")),
                    Id = v.Id, Codice = v.Codice, Descrizione = v.Descrizione, UnitaMisura = v.UnitaMisura, Quantita = v.Quantita, Prezzo = v.Prezzo,
                    Importo = Math.Round(v.Quantita * v.Prezzo, 2), GlobalIds = v.GlobalIds,
                    Attributi = v.Attributi.ToDictionary(a => etichette.GetValueOrDefault(a.Key, a.Key), a => a.Value)
                })
                .OrderBy(v => v.NomeGruppo, StringComparer.Ordinal).ThenBy(v => v.Codice, StringComparer.Ordinal).ToList());
        });
    }
}
