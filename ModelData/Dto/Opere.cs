/*
 * Shapes for works (opere), their projects, attachments and user groups, plus the small request
 * bodies that add or remove a user or team on a group or work. IfcViewerWrapper reads AllegatoDto:
 * it keeps only Converted attachments whose Progetti list holds its project, and downloads each
 * one, decompressing if Compressed is set.
 */
namespace ModelData.Dto;

public class OperaDto
{
    public Guid Id { get; set; }
    public Guid SettoreId { get; set; }
    public Guid ClienteId { get; set; }
    public string Nome { get; set; } = "";
    public string Descrizione { get; set; } = "";
    public List<Guid> TagIds { get; set; } = new();
}

/// <summary>
/// Unlike the other create DTOs this one carries an Id, and it has no ClienteId.
/// </summary>
public class OperaCreateDto
{
    public Guid Id { get; set; }
    public Guid SettoreId { get; set; }
    public string Nome { get; set; } = "";
    public string Descrizione { get; set; } = "";
    public List<Guid> TagIds { get; set; } = new();
}

public class OperaUpdateDto
{
    public Guid Id { get; set; }
    public Guid SettoreId { get; set; }
    public string Nome { get; set; } = "";
    public string Descrizione { get; set; } = "";
    public List<Guid> TagIds { get; set; } = new();
}

public class ProgettoDto
{
    public Guid Id { get; set; }
    // A string, not a Guid: the caller parses it.
    public string OperaId { get; set; } = "";
    public string Nome { get; set; } = "";
    public string Descrizione { get; set; } = "";
}

// Only mapped to from ProgettoModel; the code reads no member of it.
public class ProgettoContentDto
{
}

/// <summary>
/// IfcViewerWrapper loads only attachments in the Converted state; the other states are skipped.
/// </summary>
public enum AllegatoConversionState
{
    ToConvert,
    Converting,
    Converted,
    Failed
}

public class AllegatoDto
{
    public Guid Id { get; set; }
    public Guid? ParentId { get; set; }
    public string FileName { get; set; } = "";
    /// <summary>
    /// Ids of the projects that use this attachment; the 3D viewer tests it with
    /// Contains(ProgettoId).
    /// </summary>
    public List<Guid> Progetti { get; set; } = new();
    /// <summary>
    /// Sent to the download call as decompress=true or decompress=false.
    /// </summary>
    public bool Compressed { get; set; }
    public AllegatoConversionState ConversionState { get; set; }
    public DateTime UploadDateTime { get; set; }
    // Size in bytes (the "Dimensione" column).
    public long Dimensione { get; set; }
    // The attachments whose ParentId is this one (the tree grid's ChildMapping).
    public List<AllegatoDto> Children { get; set; } = new();
}

public class GruppoUtentiDto
{
    public Guid Id { get; set; }
    public Guid OperaId { get; set; }
    public string Nome { get; set; } = "";
}

public class GruppoUtentiCreateDto
{
    public Guid OperaId { get; set; }
    public string Nome { get; set; } = "";
}

public class GruppoUtentiUpdateDto
{
    public Guid Id { get; set; }
    public string Nome { get; set; } = "";
}

public class AssignUtenteGruppoDto
{
    public Guid UtenteId { get; set; }
    public Guid GruppoId { get; set; }
}

/// <summary>
/// Assigns a whole team to a group, next to AssignUtenteGruppoDto for a single user.
/// </summary>
public class AssignTeamGruppoDto
{
    public Guid TeamId { get; set; }
    public Guid GruppoId { get; set; }
}

public class RemoveUtenteOperaDto
{
    public Guid UtenteId { get; set; }
    public Guid OperaId { get; set; }
}

public class RemoveTeamOperaDto
{
    public Guid TeamId { get; set; }
    public Guid OperaId { get; set; }
}
