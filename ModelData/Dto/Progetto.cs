/*
 * Shapes for a project's attribute data and its bill of quantities: the request that
 * ModuloProgettoComputo posts (filter tree, grouper codes, model elements), the items it gets
 * back, and the attribute lists the filter and grouper panels work with. The two filter classes
 * have Clone methods. Each Clone copies the whole filter tree, so a clone can be changed without
 * touching the original.
 */
using ModelData.Model;

namespace ModelData.Dto;

public class InfoProgettoDto
{
    public string Codice { get; set; } = "";
    public string GroupName { get; set; } = "";
    public bool IsVisible { get; set; }
    public string DefinizioneAttributoCodice { get; set; } = "";
    public string Etichetta { get; set; } = "";
    public string Valore { get; set; } = "";
    public string Descrizione { get; set; } = "";
    public string ValoreDescrizione { get; set; } = "";
    public string ValoreFormula { get; set; } = "";
    public string GuidReferenceEntityTypeKey { get; set; } = "";
}

// A bill of quantities item; NomeGruppo holds its values of the chosen groupers, Attributi label -> value.
public class ComputoDto
{
    public string NomeGruppo { get; set; } = "";
    public Guid Id { get; set; }
    public string Codice { get; set; } = "";
    public string Descrizione { get; set; } = "";
    public string UnitaMisura { get; set; } = "";
    public double Quantita { get; set; }
    public double Prezzo { get; set; }
    public double Importo { get; set; }
    public Dictionary<string, string> Attributi { get; set; } = new();
    public List<GlobalIdPair> GlobalIds { get; set; } = new();
}

// What the bill of quantities is asked for: filter tree, grouper codes in order, the model elements to narrow to.
public class ComputoRichiestaDto
{
    public AttributoFiltroCompositoDto? Filtro { get; set; }
    /// <summary>
    /// Order matters: it is the order in which the groupers were confirmed.
    /// </summary>
    public List<string> Raggruppatori { get; set; } = new();
    /// <summary>
    /// Null means no narrowing to model elements; ModuloProgettoComputo sets it to null when the
    /// page is refreshed.
    /// </summary>
    public List<GlobalIdPair>? GlobalIds { get; set; }
}

public class FoglioDiCalcoloDto
{
    // The xlsx file (base64 in JSON).
    public byte[] FoglioDiCalcoloBase { get; set; } = [];
}

public class AttributoFiltroDto
{
    public Guid? AttributoId { get; set; }
    public Guid? ProgettoId { get; set; }
    public string Codice { get; set; } = "";
    public string CodiceGruppo { get; set; } = "";
    public string Descrizione { get; set; } = "";
    // Spelled Definizion (not Definizione) as the callers read it.
    public string? DefinizionAttributoCodice { get; set; }
    public List<string>? ValoriUnivoci { get; set; }

    public AttributoFiltroDto Clone()
    {
        // MemberwiseClone copies the Guids, strings and nullable Ids directly; the list is copied
        // next so the two objects do not share it.
        var copia = (AttributoFiltroDto)MemberwiseClone();
        // Null stays null; otherwise the clone gets its own list, so adding or removing values on
        // one leaves the other unchanged.
        copia.ValoriUnivoci = ValoriUnivoci?.ToList();
        return copia;
    }
}

public class AttributoFiltriValoriUnivoci
{
    public Guid? AttributoId { get; set; }
    public Guid? ProgettoId { get; set; }
    public string Codice { get; set; } = "";
    public string CodiceGruppo { get; set; } = "";
    /// <summary>
    /// Kept as one string; the code reads no structure from it.
    /// </summary>
    public string Antenati { get; set; } = "";
    public string ValoreAttributo { get; set; } = "";
    public string ValoreEtichetta { get; set; } = "";
}

// A group (OperatoreLogico + Children) or a leaf (AttributoFiltro + Condizione + Valore).
public class AttributoFiltroCompositoDto
{
    public Guid ProgettoId { get; set; }
    public ValoreConditionsGroupOperator OperatoreLogico { get; set; }
    public AttributoFiltroDto? AttributoFiltro { get; set; }
    public ValoreConditionEnum Condizione { get; set; }
    public string? Valore { get; set; }
    public List<AttributoFiltroCompositoDto> Children { get; set; } = new();

    /// <summary>
    /// Clones recursively: the leaf attribute through AttributoFiltroDto.Clone and every child
    /// through this method, so the copy shares no mutable object with the source.
    /// </summary>
    public AttributoFiltroCompositoDto Clone()
    {
        var copia = (AttributoFiltroCompositoDto)MemberwiseClone();
        copia.AttributoFiltro = AttributoFiltro?.Clone();
        // A null Children list on the source becomes an empty list in the clone.
        copia.Children = Children?.Select(c => c.Clone()).ToList() ?? new();
        return copia;
    }
}

public class AttributoRaggruppatoreDto
{
    public Guid AttributoId { get; set; }
    public string Codice { get; set; } = "";
    public string? CodiceGruppo { get; set; }
    public string? DefinizionAttributoCodice { get; set; }
    public string ValoreEtichetta { get; set; } = "";
    public List<string>? ValoriUnivociOrdered { get; set; }
    /// <summary>
    /// Nested groupers of the same shape; ModuloProgettoComputo only sends back Codice of the
    /// chosen top-level entries.
    /// </summary>
    public List<AttributoRaggruppatoreDto>? SottoGruppo { get; set; }
    public int? SequenceNumber { get; set; }
    public bool IsAllowMasterGrouping { get; set; }
}
