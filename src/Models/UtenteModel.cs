/*
 * User view model built on EntitaPermessiModel that adds surname, e-mail, consent, a disabled flag
 * and sign-in roles. It shows the full name and the e-mail as its two card lines, and maps from
 * both user DTO shapes.
 */
using System.ComponentModel.DataAnnotations;
using AutoMapper;
using ModelData.Dto;

namespace JoinWebUI.Models
{
    public class UtenteModel : EntitaPermessiModel, ICloneable,
        IMappingAction<UtenteDto, UtenteModel>, IMappingAction<UtenteInfoWithClienteDto, UtenteModel>
    {
        [Required(ErrorMessage = "Il cognome è obbligatorio")]
        public string Cognome { get; set; }

        public string Email { get; set; }
        public bool PrivacyConsent { get; set; }
        public bool Disabled { get; set; }
        public List<string> Auth0Roles { get; set; } = new();

        /// <summary>Name of the customer managing this account; blank when self-managed.</summary>
        public string? DomainManagerInfo { get; set; }

        /// <summary>
        /// Trim removes the gap when one part is blank: an empty Nome gives just the surname.
        /// </summary>
        public string NomeCompleto => $"{Nome} {Cognome}".Trim();

        public override string Info => NomeCompleto;
        public override string TextLine2 => Email;
        public override bool MultiLine => true;

        /// <summary>Shallow copy, used as edit buffer.</summary>
        public object Clone() => MemberwiseClone();

        public void Process(UtenteDto source, UtenteModel destination, ResolutionContext context) { }
        public void Process(UtenteInfoWithClienteDto source, UtenteModel destination, ResolutionContext context) { }
    }
}
