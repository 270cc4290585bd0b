// Stand-in for the Join Web API's licence routes and for the licence server they ask: whether a key is valid is the
// licence server's decision, and its stand-in refuses every key, so no licence is ever made or stored.
namespace JoinWebApi;

public static class LicenzeRoutes
{
    public static void MapLicenze(this RouteGroupBuilder api)
    {
        api.MapGet("clienti/get-licenza", (Store s, Guid clienteId) => Attuale(s, clienteId) is { } l ? Results.Ok(l) : Results.NotFound());
        api.MapGet("clienti/get-licenze-archivio", (Store s, Guid clienteId) => s.Licenze.Where(l => l.ClienteId == clienteId && l.Archiviata).ToList());
        api.MapPatch("clienti/archivia-licenza", (Store s, Guid clienteId) =>
        {
            if (Attuale(s, clienteId) is not { } l) return Results.NotFound();
            l.Archiviata = true;
            return Results.NoContent();
        });
        api.MapPatch("clienti/elimina-licenza", (Store s, Guid clienteId, string chiaveLicenza) =>
            s.Licenze.RemoveAll(l => l.ClienteId == clienteId && l.Archiviata && l.ChiaveLicenza == chiaveLicenza) > 0 ? Results.NoContent() : Results.NotFound());
        // A new key or an archived one: the licence server refuses it.
        api.MapPatch("clienti/inserisci-licenza", (Store s, Guid clienteId, string? chiaveLicenza) =>
            s.Clienti.Any(c => c.Id == clienteId) ? Results.BadRequest() : Results.NotFound());
    }

    private static Licenza? Attuale(Store s, Guid clienteId) => s.Licenze.FirstOrDefault(l => l.ClienteId == clienteId && !l.Archiviata);
}
