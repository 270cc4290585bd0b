/*
 * Customer entity that carries CodiceCliente and the DominiAssociati list. As an AutoMapper
 * mapping action for ClienteDto, it changes nothing after mapping.
 */
using AutoMapper;
using ModelData.Dto;

namespace JoinWebUI.Models
{
    /// <summary>Root of the objects tree.</summary>
    public class ClienteModel : EntitaPermessiModel, IMappingAction<ClienteDto, ClienteModel>
    {
        public string CodiceCliente { get; set; }
        public List<string> DominiAssociati { get; set; } = new();

        public void Process(ClienteDto source, ClienteModel destination, ResolutionContext context) { }
    }
}
