/*
 * Role with a name, an Inheritable flag and the list of Azioni it allows.
 */
using ModelData.Utilities;

namespace JoinWebUI.Models
{
    public class RuoloModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool Inheritable { get; set; }
        public List<Azioni> Azioni { get; set; } = new();
    }
}
