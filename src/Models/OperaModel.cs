using AutoMapper;
using ModelData.Dto;

namespace JoinWebUI.Models
{
    public class OperaModel : EntitaPermessiModel, IMappingAction<OperaDto, OperaModel>
    {
        public Guid SettoreId { get; set; }
        public string Descrizione { get; set; }
        public List<Guid> TagIds { get; set; } = new();
        public override Guid? ParentId => SettoreId;

        /// <summary>An opera read from the server only groups user groups in the subjects tree.</summary>
        public void Process(OperaDto source, OperaModel destination, ResolutionContext context) => destination.IsContainerOnly = true;
    }
}
