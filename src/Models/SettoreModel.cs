using AutoMapper;
using ModelData.Dto;

namespace JoinWebUI.Models
{
    public class SettoreModel : EntitaPermessiModel, IMappingAction<SettoreDto, SettoreModel>
    {
        public Guid ClienteId { get; set; }
        public override Guid? ParentId => ClienteId;

        /// <summary>A settore read from the server only groups opere in the subjects tree.</summary>
        public void Process(SettoreDto source, SettoreModel destination, ResolutionContext context) => destination.IsContainerOnly = true;
    }
}
