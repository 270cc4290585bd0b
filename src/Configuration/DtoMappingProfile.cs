/*
 * Declares the AutoMapper type maps between the UI models and the API transfer objects. A map runs
 * in one direction only unless its reverse is also listed. Mapping a pair that has no entry here
 * fails at run time. Several inbound maps into models first run the model type itself as a
 * before-map action.
 */
using AutoMapper;
using ModelData.Dto;
using JoinWebUI.Models;

namespace Configuration;

public class DtoMappingProfile : Profile
{
    public DtoMappingProfile()
    {
        MapperConfiguration config = new MapperConfiguration(cfg =>
        {
            cfg.ShouldUseConstructor = constructor => constructor.IsPublic;
        });
        
        //Oggetti di progetto computo
        
        CreateMap<OperaModel, OperaCreateDto>();
        CreateMap<OperaCreateDto, OperaModel>();

        CreateMap<OperaModel, OperaDto>();
        // BeforeMap with a type argument builds that type and runs it as an action before members
        // are copied. OperaModel must therefore implement AutoMapper's mapping-action interface
        // for this source and destination pair.
        CreateMap<OperaDto, OperaModel>()
            .BeforeMap<OperaModel>();

        CreateMap<OperaModel, OperaUpdateDto>();
        CreateMap<OperaUpdateDto, OperaModel>();
        
        // Only the model-to-DTO direction exists here for the content DTO.
        CreateMap<ProgettoModel, ProgettoContentDto>();
        CreateMap<ProgettoModel, ProgettoDto>();
        CreateMap<ProgettoDto, ProgettoModel>()
            .BeforeMap<ProgettoModel>();
        
        CreateMap<TagDto, TagModel>();
        CreateMap<TagModel, TagDto>();
        
        CreateMap<AllegatoDto, AllegatoModel>();

        CreateMap<GruppoUtentiDto, GruppoUtentiModel>()
            .BeforeMap<GruppoUtentiModel>();
        // Outbound group data uses separate update and create shapes, and no map back from either
        // is declared here.
        CreateMap<GruppoUtentiModel, GruppoUtentiUpdateDto>();
        CreateMap<GruppoUtentiModel, GruppoUtentiCreateDto>();

        CreateMap<ClienteDto, ClienteModel>()
            .BeforeMap<ClienteModel>();
        CreateMap<ClienteModel, ClienteDto>();
        
        CreateMap<UtenteDto, UtenteModel>()
            .BeforeMap<UtenteModel>();
        CreateMap<UtenteModel, UtenteDto>();

        // Roles are mapped only inbound.
        CreateMap<RuoloDto, RuoloModel>();

        CreateMap<TeamCreateDto, TeamModel>();
        CreateMap<TeamUpdateDto, TeamModel>();
        CreateMap<TeamDto, TeamModel>()
            .BeforeMap<TeamModel>();
        CreateMap<TeamModel, TeamCreateDto>();
        CreateMap<TeamModel, TeamUpdateDto>();
        CreateMap<TeamModel, TeamDto>();
        
        
        //otteniamo model utente con campo cliente completo
        CreateMap<UtenteInfoWithClienteDto, UtenteModel>()
            .BeforeMap<UtenteModel>();
        
        //Settore
        CreateMap<SettoreModel, SettoreDto>();
        CreateMap<SettoreModel, SettoreCreateDto>();
        CreateMap<SettoreModel, SettoreUpdateDto>();
        CreateMap<SettoreDto, SettoreModel>()
            .BeforeMap<SettoreModel>();
        
        //Permesso
        CreateMap<PermessoModel, PermessoDto>();
        CreateMap<PermessoDto, PermessoModel>();
    }
}
