namespace JoinWebUI.Models
{
    /// <summary>
    /// Row of the permission tree-grids: the roles a subject has on an object.
    /// </summary>
    public class PermessiTreeNode
    {
        /// <summary>Id of the PermessoModel shown, null until found.</summary>
        public Guid? Id { get; set; }
        public string IdString => Id?.ToString() ?? string.Empty;
        public EntitaPermessiModel? Soggetto { get; set; }
        public EntitaPermessiModel? Oggetto { get; set; }
        public Dictionary<Guid, RuoloValues> Ruoli { get; set; }
        public List<PermessiTreeNode> Children { get; set; } = new();

        public PermessiTreeNode(EntitaPermessiModel? soggetto, EntitaPermessiModel? oggetto, Dictionary<Guid, RuoloValues>? ruoli)
        {
            Soggetto = soggetto;
            Oggetto = oggetto;
            Ruoli = ruoli;
        }

        /// <summary>Node of a new permission with only one side preset: the object when isOggetto, else the subject.</summary>
        public PermessiTreeNode(bool isOggetto, EntitaPermessiModel? entita)
        {
            if (isOggetto)
                Oggetto = entita;
            else
                Soggetto = entita;
        }
    }
}
