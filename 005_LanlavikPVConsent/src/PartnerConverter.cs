/*
 * Extension methods convert between the Partner business object and PartnerWebDto, pairing the
 * DTO's SecretEmailAddresses with the business EmailAddresses.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Consent
{
    public static class PartnerConverter
    {
        /// <summary>
        /// The lists are assigned by reference, so the DTO and the business object share the same
        /// list instances.
        /// </summary>
        public static PartnerWebDto ConvertBusinessObjectToDTO(this Partner businessObject)
        {
            return new PartnerWebDto
            {
                Id = businessObject.Id,
                Name = businessObject.Name,
                SecretEmailAddresses = businessObject.EmailAddresses,
                DomainOwnerships = businessObject.DomainOwnerships,
                Code = businessObject.Code.ToString()

            };
        }
        /// <summary>
        /// Code is always reset to 0, and null lists become empty ones, so the business object
        /// never holds null collections.
        /// </summary>
        public static Partner ConvertDTOToBusinessObject(this PartnerWebDto partnerWebDto)
        {
            return new Partner
            {
                Id = partnerWebDto.Id,
                Name = partnerWebDto.Name,
                Code = 0,
                EmailAddresses = partnerWebDto.SecretEmailAddresses ?? new List<string>(),
                DomainOwnerships = partnerWebDto.DomainOwnerships ?? new List<int>()
            };
        }
    }
}
