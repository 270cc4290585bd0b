using ModelData.Model;
using Codici = ModelData.Model.BuiltInCodes.DefinizioneAttributo;

namespace ModelData.Utilities;

public enum Azioni
{
    LettoreRestrictedVisibility
}

public enum TipiOggettoPermessi
{
    Cliente,
    Settore,
    Aggregazione,
    OggettoPrincipale,
    OggettoSecondario
}

// One licensed module of a project each (the project page's tabs).
public enum LicenseFeature
{
    Informazioni,
    Computo,
    Modello,
    FoglioElettronico
}

public static class AttributiConfig
{
    // Item1 = attribute type code, Item2 = a click opens the detail dialog.
    public static IEnumerable<Tuple<string, bool>> ShowSettings { get; } = new List<Tuple<string, bool>>
    {
        Tuple.Create(Codici.Testo, true),
        Tuple.Create(Codici.TestoRTF, true),
        Tuple.Create(Codici.TestoCollection, true),
        Tuple.Create(Codici.GuidCollection, true),
        Tuple.Create(Codici.Riferimento, true),
        Tuple.Create(Codici.Elenco, true),
        Tuple.Create(Codici.Reale, true),
        Tuple.Create(Codici.Contabilita, true),
        Tuple.Create(Codici.Booleano, false),
    };

    // Values are picked from the attribute's distinct values, so every known type filters by equality.
    private static readonly Dictionary<string, ValoreConditionEnum[]> _condizioni = new()
    {
        [Codici.Testo] = [ValoreConditionEnum.EQUAL],
        [Codici.TestoRTF] = [ValoreConditionEnum.EQUAL],
        [Codici.TestoCollection] = [ValoreConditionEnum.EQUAL],
        [Codici.GuidCollection] = [ValoreConditionEnum.EQUAL],
        [Codici.Riferimento] = [ValoreConditionEnum.EQUAL],
        [Codici.Elenco] = [ValoreConditionEnum.EQUAL],
        [Codici.Reale] = [ValoreConditionEnum.EQUAL],
        [Codici.Contabilita] = [ValoreConditionEnum.EQUAL],
        [Codici.Booleano] = [ValoreConditionEnum.EQUAL],
    };

    private static readonly Dictionary<ValoreConditionEnum, string> _nomi = new()
    {
        [ValoreConditionEnum.EQUAL] = "Uguale"
    };

    /// <summary>The operators allowed for an attribute type; null for an unknown type.</summary>
    public static List<ValoreConditionObj>? GetConditionsForType(string definizioneAttributoCodice) =>
        _condizioni.TryGetValue(definizioneAttributoCodice, out var condizioni)
            ? condizioni.Select(c => new ValoreConditionObj { ValoreCondition = c, Nome = _nomi[c] }).ToList()
            : null;

    /// <summary>Position of the operator in GetConditionsForType's list; null when the type does not allow it.</summary>
    public static int? GetEnumPositionForType(string definizioneAttributoCodice, ValoreConditionEnum condition)
    {
        var i = _condizioni.TryGetValue(definizioneAttributoCodice, out var condizioni) ? Array.IndexOf(condizioni, condition) : -1;
        return i < 0 ? null : i;
    }
}
