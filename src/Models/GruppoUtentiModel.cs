/*
 * User group inside an opera. ParentId always returns OperaId, which hangs the group under that
 * opera in the tree, and its mapping action changes nothing.
 */
using AutoMapper;
using ModelData.Dto;

namespace JoinWebUI.Models
{
    public class GruppoUtentiModel : EntitaPermessiModel, IMappingAction<GruppoUtentiDto, GruppoUtentiModel>
    {
        public Guid OperaId { get; set; }
        public override Guid? ParentId => OperaId;
        public override string TypeDescription => "Gruppo utenti";

        public void Process(GruppoUtentiDto source, GruppoUtentiModel destination, ResolutionContext context) { }
    }
}
