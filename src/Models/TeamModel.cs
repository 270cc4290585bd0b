/*
 * Team of a customer with admin and licensed flags. Its TeamDto mapping action changes nothing
 * after mapping.
 */
using AutoMapper;
using ModelData.Dto;

namespace JoinWebUI.Models
{
    public class TeamModel : EntitaPermessiModel, IMappingAction<TeamDto, TeamModel>
    {
        public Guid ClienteId { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsLicensed { get; set; }

        public void Process(TeamDto source, TeamModel destination, ResolutionContext context) { }
    }
}
