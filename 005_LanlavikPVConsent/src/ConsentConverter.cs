/*
 * Maps consent records between the Consent business object and its web DTOs in both directions.
 * The list overloads build a new list and fill it by calling or mirroring the single-item
 * mappings, so a field added to one mapping also has to be added to its list counterpart.
 * Business-to-DTO mapping copies ExpiryTime and StartingTime into ExpiryDate and StartingDate.
 * DTO-to-business mapping reverses that and stamps a domain id onto each result.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Consent
{
    public static class ConsentConverter
    {
        /// <summary>
        /// Returns an empty list, not null, when businessObjects is null, so callers can enumerate
        /// the result directly. Each element is copied field by field inline, not through the
        /// single-item overload.
        /// </summary>
        public static IEnumerable<PartnerContractWebDto> ConvertBusinessObjectToDTO(IEnumerable<Consent> businessObjects)
        {
            List<PartnerContractWebDto> _webDtos = new List<PartnerContractWebDto>();

            if (businessObjects is not null)
            {
                foreach (Consent businessObject in businessObjects)
                {
                    _webDtos.Add(new PartnerContractWebDto()
                    {
                        ConceptId = businessObject.ConceptId,
                        ConceptInstanceId = businessObject.ConceptInstanceId,
                        ContractId = businessObject.ContractId,
                        ExpiryDate = businessObject.ExpiryTime,
                        StartingDate = businessObject.StartingTime,
                    });
                }
            }

            return _webDtos;
        }

        public static PartnerContractWebDto ConvertBusinessObjectToDTO(Consent businessObject)
        {
            PartnerContractWebDto? convertedObject = new PartnerContractWebDto()
            {
                ConceptId = businessObject.ConceptId,
                ConceptInstanceId = businessObject.ConceptInstanceId,
                ContractId = businessObject.ContractId,
                ExpiryDate = businessObject.ExpiryTime,
                StartingDate = businessObject.StartingTime,
            };

            return convertedObject;
        }

        /// <summary>
        /// Copies only the three identifying fields, so the delete response carries no start or
        /// expiry times.
        /// </summary>
        public static OutputConsentDeleteWebDto ConvertBusinessObjectToDeleteDTO(Consent businessObject)
        {
            OutputConsentDeleteWebDto? convertedObject = new OutputConsentDeleteWebDto()
            {
                ConceptId = businessObject.ConceptId,
                ConceptInstanceId = businessObject.ConceptInstanceId,
                ContractId = businessObject.ContractId,
            };
            return convertedObject;
        }

        /// <summary>
        /// Extension form that converts each DTO with the fixed domain id 12 instead of one taken
        /// from the caller. A null or empty list yields an empty list.
        /// </summary>
        public static List<Consent> ToBusinessObject(this List<PartnerContractWebDto> consentWebDtos)
        {
            List<Consent> businessObjects = new List<Consent>();
            if (consentWebDtos is not null && consentWebDtos.Count > 0)
            {
                foreach (PartnerContractWebDto consentWebDto in consentWebDtos)
                {
                    businessObjects.Add(ConvertDTOToBusinessObject(consentWebDto, 12));
                }
            }

            return businessObjects;
        }

        /// <summary>
        /// Runs the same loop as ToBusinessObject but uses the caller's domainId. A null DTO in the
        /// list adds a null entry, because the single-item overload returns null for it.
        /// </summary>
        public static List<Consent> ConvertDTOToBusinessObject(List<PartnerContractWebDto> consentWebDtos, int domainId)
        {
            List<Consent> businessObjects = new List<Consent>();
            if (consentWebDtos is not null && consentWebDtos.Count > 0)
            {
                foreach (PartnerContractWebDto consentWebDto in consentWebDtos)
                {
                    businessObjects.Add(ConvertDTOToBusinessObject(consentWebDto, domainId));
                }
            }
            return businessObjects;
        }

        /// <summary>
        /// Returns null for a null DTO. Otherwise it copies the ids and dates and sets DomainId
        /// from the argument.
        /// </summary>
        public static Consent ConvertDTOToBusinessObject(PartnerContractWebDto consentWebDto, int domainId)
        {
            if (consentWebDto == null)
            {
                return null;
            }

            Consent businessObject = new Consent()
            {
                ContractId = consentWebDto.ContractId,
                ConceptId = consentWebDto.ConceptId,
                ConceptInstanceId = consentWebDto.ConceptInstanceId,
                DomainId = domainId,
                ExpiryTime = consentWebDto.ExpiryDate,
                StartingTime = consentWebDto.StartingDate
            };

            return businessObject;
        }

        /// <summary>
        /// Builds a Consent from query parameters only, so StartingTime and ExpiryTime keep their
        /// default values. A null input returns null.
        /// </summary>
        public static Consent ConvertDTOToBusinessObject(InputQueryConsentWebDTO consentValidationWebDto,
            int domainId)
        {
            if (consentValidationWebDto == null)
            {
                return null;
            }

            Consent businessObject = new Consent()
            {
                ContractId = consentValidationWebDto.ContractId,
                ConceptId = consentValidationWebDto.ConceptId,
                ConceptInstanceId = consentValidationWebDto.ConceptInstanceId,
                DomainId = domainId,
            };

            return businessObject;
        }
    }
}
