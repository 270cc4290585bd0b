/*
 * Shared model types: the element key passed between the bill of quantities and the 3D viewer, the
 * filter condition and group-operator enums, and name constants for built-in attribute kinds,
 * entity types and attributes.
 */
namespace ModelData.Model;

/// <summary>An IFC element (GlobalId) in the model file it belongs to; passed between the bill of quantities and the 3D viewer.</summary>
public class GlobalIdPair
{
    public string IfcModelKey { get; set; } = "";
    public string GlobalId { get; set; } = "";
}

public enum ValoreConditionEnum
{
    /// <summary>
    /// Equality is the only condition a filter leaf can use.
    /// </summary>
    EQUAL
}

public enum ValoreConditionsGroupOperator
{
    /// <summary>
    /// NONE sits next to AND and OR as the operator value for a node that does not combine
    /// children.
    /// </summary>
    NONE,
    AND,
    OR
}

public class ValoreConditionObj
{
    public ValoreConditionEnum ValoreCondition { get; set; }
    public string Nome { get; set; } = "";

    /// <summary>
    /// A shallow copy is enough here because the members are an enum and a string.
    /// </summary>
    public ValoreConditionObj Clone() => (ValoreConditionObj)MemberwiseClone();
}

public static class BuiltInCodes
{
    public static class DefinizioneAttributo
    {
        public const string Testo = "Testo";
        public const string TestoRTF = "TestoRTF";
        public const string TestoCollection = "TestoCollection";
        public const string GuidCollection = "GuidCollection";
        public const string Booleano = "Booleano";
        public const string Reale = "Reale";
        public const string Contabilita = "Contabilita";
        public const string Riferimento = "Riferimento";
        public const string Elenco = "Elenco";
    }

    public static class EntityType
    {
        public const string Allegati = "Allegati";
    }

    public static class Attributo
    {
        public const string Importo = "Importo";
        public const string OggettoLavori = "OggettoLavori";
    }
}
