/*
 * Request and response shapes for the client registry: clients, users, roles, teams, sectors,
 * tags, permissions and licences. Entities come in up to three forms: a full DTO with Id and
 * owning ClienteId, a create DTO without Id, and an update DTO with Id but without ClienteId.
 * Every string defaults to "" and every list to an empty list, so only the nullable members can
 * arrive as null.
 */
using ModelData.Utilities;

namespace ModelData.Dto;

public class ClienteDto
{
    public Guid Id { get; set; }
    public string Nome { get; set; } = "";
    public string CodiceCliente { get; set; } = "";
    public List<string> DominiAssociati { get; set; } = new();
}

public class UtenteDto
{
    public Guid Id { get; set; }
    public string Nome { get; set; } = "";
    public string Cognome { get; set; } = "";
    public string Email { get; set; } = "";
    public bool Disabled { get; set; }
    public bool PrivacyConsent { get; set; }
    public string? DomainManagerInfo { get; set; }
}

/// <summary>
/// Carries the client as a plain string next to the user fields, not as an Id.
/// </summary>
public class UtenteInfoWithClienteDto : UtenteDto
{
    public string Cliente { get; set; } = "";
}

public class RuoloDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public bool Inheritable { get; set; }
    public List<Azioni> Azioni { get; set; } = new();
}

public class TeamDto
{
    public Guid Id { get; set; }
    public Guid ClienteId { get; set; }
    public string Nome { get; set; } = "";
    public bool IsAdmin { get; set; }
    /// <summary>
    /// Nullable here, while TeamCreateDto and TeamUpdateDto always carry a value.
    /// </summary>
    public bool? IsLicensed { get; set; }
}

public class TeamCreateDto
{
    public Guid ClienteId { get; set; }
    public string Nome { get; set; } = "";
    public bool IsAdmin { get; set; }
    public bool IsLicensed { get; set; }
}

/// <summary>
/// Has no ClienteId, so an update cannot move a team to another client; SettoreUpdateDto has the
/// same shape.
/// </summary>
public class TeamUpdateDto
{
    public Guid Id { get; set; }
    public string Nome { get; set; } = "";
    public bool IsAdmin { get; set; }
    public bool IsLicensed { get; set; }
}

public class SettoreDto
{
    public Guid Id { get; set; }
    public Guid ClienteId { get; set; }
    public string Nome { get; set; } = "";
}

public class SettoreCreateDto
{
    public Guid ClienteId { get; set; }
    public string Nome { get; set; } = "";
}

public class SettoreUpdateDto
{
    public Guid Id { get; set; }
    public string Nome { get; set; } = "";
}

public class TagDto
{
    public Guid Id { get; set; }
    public Guid ClienteId { get; set; }
    public string Nome { get; set; } = "";
}

/// <summary>
/// Links a subject to an object of kind OggettoTipo through the roles listed in RuoliIds; an empty
/// list grants no role.
/// </summary>
public class PermessoDto
{
    public Guid Id { get; set; }
    public Guid SoggettoId { get; set; }
    public Guid OggettoId { get; set; }
    public TipiOggettoPermessi OggettoTipo { get; set; }
    public List<Guid> RuoliIds { get; set; } = new();
}

public class AssignUtenteTeamDto
{
    public Guid UtenteId { get; set; }
    public Guid TeamId { get; set; }
}

/// <summary>
/// The three flags are separate booleans, so a licence can be expired and disabled at the same
/// time; LicenseFeatures can be null as well as empty.
/// </summary>
public class LicenzaDto
{
    public string ChiaveLicenza { get; set; } = "";
    public string CodiceCliente { get; set; } = "";
    public bool IsValid { get; set; }
    public bool IsExpired { get; set; }
    public bool IsDisabled { get; set; }
    public DateTime ExpirationDate { get; set; }
    public int Activations { get; set; }
    public List<LicenseFeature>? LicenseFeatures { get; set; }
    public string? AdditionalInfo { get; set; }
}
