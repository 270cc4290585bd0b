using System.ComponentModel.DataAnnotations;

namespace JoinWebUI.Models
{
    /// <summary>
    /// Node of the two permission trees: objects (Cliente, Settore, Opera, Progetto) and subjects
    /// (Team, GruppoUtenti with their members).
    /// </summary>
    public abstract class EntitaPermessiModel : IListBoxCardBaseModel
    {
        public Guid Id { get; set; }
        public string IdString => Id.ToString();

        [Required(ErrorMessage = "Il nome è obbligatorio")]
        public string Nome { get; set; }

        /// <summary>Parent in the objects hierarchy, null at the top.</summary>
        public virtual Guid? ParentId => null;

        /// <summary>Class name, compared with literals such as "TeamModel".</summary>
        public string Type => GetType().Name;

        public virtual string Info => Nome;
        public virtual string TypeDescription => Type[..^5];

        public bool IsContainerOnly { get; set; }
        public bool IsMemberOnly { get; set; }

        public List<EntitaPermessiModel> SoggettiChildren { get; set; }
        public List<EntitaPermessiModel> OggettiChildren { get; set; }
        public List<EntitaPermessiModel> SoggettiMembers { get; set; } = new();

        public virtual string TextLine1 => Info;
        public virtual string TextLine2 => string.Empty;
        public virtual bool MultiLine => false;
    }
}
