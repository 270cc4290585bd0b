/*
 * Project under an opera, with a description. ParentId always returns OperaId, and the ProgettoDto
 * mapping action changes nothing.
 */
using AutoMapper;
using ModelData.Dto;

namespace JoinWebUI.Models
{
    public class ProgettoModel : EntitaPermessiModel, IMappingAction<ProgettoDto, ProgettoModel>
    {
        public Guid OperaId { get; set; }
        public string Descrizione { get; set; }
        public override Guid? ParentId => OperaId;

        public void Process(ProgettoDto source, ProgettoModel destination, ResolutionContext context) { }
    }
}
