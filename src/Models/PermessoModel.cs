/*
 * One permission record linking a subject to an object and its kind, with the role ids granted.
 * RuoliIds starts as an empty list, not null.
 */
using ModelData.Utilities;

namespace JoinWebUI.Models
{
    /// <summary>Roles granted to a subject on an object.</summary>
    public class PermessoModel
    {
        public Guid Id { get; set; }
        public string IdString => Id.ToString();
        public Guid SoggettoId { get; set; }
        public Guid OggettoId { get; set; }
        public TipiOggettoPermessi OggettoTipo { get; set; }
        public List<Guid> RuoliIds { get; set; } = new();
    }
}
