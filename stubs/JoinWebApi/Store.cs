// Stand-in for the Join Web API's database: everything in memory, filled at start from seed.json (same shape as
// this class). Store types extend the wire DTOs with what only the server knows (members of teams and groups).
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Serialization;
using ModelData.Dto;

namespace JoinWebApi;

public class Team : TeamDto
{
    public List<Guid> Utenti { get; set; } = new();
}

public class Gruppo : GruppoUtentiDto
{
    public List<Guid> Utenti { get; set; } = new();
    public List<Guid> Teams { get; set; } = new();
}

// An attachment as kept: its work and its bytes.
public class Allegato : AllegatoDto
{
    public Guid OperaId { get; set; }
    public byte[] Dati { get; set; } = [];
}

// A licence as the licence server decoded it, kept for its client until deleted.
public class Licenza : LicenzaDto
{
    public Guid ClienteId { get; set; }
    public bool Archiviata { get; set; }
}

public class Store
{
    public List<ClienteDto> Clienti { get; set; } = new();
    public List<SettoreDto> Settori { get; set; } = new();
    public List<Team> Teams { get; set; } = new();
    public List<UtenteDto> Utenti { get; set; } = new();
    public List<OperaDto> Opere { get; set; } = new();
    public List<TagDto> Tags { get; set; } = new();
    public List<Gruppo> Gruppi { get; set; } = new();
    public List<ProgettoDto> Progetti { get; set; } = new();
    public List<Allegato> Allegati { get; set; } = new();
    // Chunks of uploads still coming, by uploadGuid and chunk index.
    [JsonIgnore] public Dictionary<Guid, SortedDictionary<int, byte[]>> Chunks { get; } = new();
    public List<Computo> Computi { get; set; } = new();
    public List<InfoProgetto> InfoProgetti { get; set; } = new();
    // What the information sheets show that is derived from the rest of the store, by project, until get-info-clear.
    [JsonIgnore] public Dictionary<Guid, List<InfoProgettoDto>> InfoDerivate { get; } = new();
    public List<FoglioDiCalcolo> FogliDiCalcolo { get; set; } = new();
    public List<RuoloDto> Ruoli { get; set; } = new();
    public List<PermessoDto> Permessi { get; set; } = new();
    // Only keys the licence server accepted come in here: its stand-in refuses every key, and none is read from the seed.
    [JsonIgnore] public List<Licenza> Licenze { get; } = new();
    [JsonIgnore] public string? LoadError { get; private set; }

    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { ReadCommentHandling = JsonCommentHandling.Skip };

    public static Store Load(string path)
    {
        try { return JsonSerializer.Deserialize<Store>(File.ReadAllText(path), Json)!; }
        catch (Exception e) { return new Store { LoadError = e.Message }; }
    }

    public static IResult Duplicate() => Results.Conflict(new Dictionary<string, string> { ["Reason"] = "DuplicateKey" });

    public static bool Same(string? a, string? b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>The caller's record, found by the e-mail of the bearer token.</summary>
    public UtenteDto? Caller(ClaimsPrincipal u) => Utenti.FirstOrDefault(x => Same(x.Email, u.FindFirstValue("email")));

    /// <summary>A user as sent out: DomainManagerInfo names the client whose domain holds the e-mail.</summary>
    public UtenteDto Utente(UtenteDto u)
    {
        u.DomainManagerInfo = Clienti.FirstOrDefault(c => c.DominiAssociati.Any(d => Same(d, u.Email.Split('@')[^1])))?.Nome;
        return u;
    }

    public IEnumerable<Gruppo> GruppiOf(Guid operaId) => Gruppi.Where(g => g.OperaId == operaId);

    public IEnumerable<Team> TeamsOf(Guid utenteId) => Teams.Where(t => t.Utenti.Contains(utenteId));

    /// <summary>Works of the clients in whose teams the user is, and of the groups holding the user or a team of the user.</summary>
    public List<OperaDto> OpereVisibili(UtenteDto? u)
    {
        if (u == null) return [];
        var teams = TeamsOf(u.Id).ToList();
        var gruppi = Gruppi.Where(g => g.Utenti.Contains(u.Id) || teams.Any(t => g.Teams.Contains(t.Id))).Select(g => g.OperaId);
        return Opere.Where(o => teams.Any(t => t.ClienteId == o.ClienteId) || gruppi.Contains(o.Id)).ToList();
    }

    public IEnumerable<Guid> ClientiVisibili(UtenteDto? u) =>
        u == null ? [] : TeamsOf(u.Id).Select(t => t.ClienteId).Concat(OpereVisibili(u).Select(o => o.ClienteId)).Distinct();

    public void RemoveOpera(OperaDto o)
    {
        Opere.Remove(o);
        Gruppi.RemoveAll(g => g.OperaId == o.Id);
        Progetti.RemoveAll(p => Same(p.OperaId, o.Id.ToString()));
        Allegati.RemoveAll(a => a.OperaId == o.Id);
    }

    public void RemoveAllegato(Allegato a)
    {
        Allegati.Remove(a);
        foreach (var c in Allegati.Where(c => c.ParentId == a.Id).ToList()) RemoveAllegato(c);
    }

    /// <summary>Keeps a chunk; once all have come, the file joined in chunk order, else null.</summary>
    public byte[]? AddChunk(Guid uploadGuid, int index, int total, byte[] bytes)
    {
        if (!Chunks.TryGetValue(uploadGuid, out var parts)) Chunks[uploadGuid] = parts = new();
        parts[index] = bytes;
        if (parts.Count < total) return null;
        Chunks.Remove(uploadGuid);
        return parts.Values.SelectMany(b => b).ToArray();
    }
}
