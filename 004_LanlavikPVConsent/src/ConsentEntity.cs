/*
 * Storage shape of a consent, marked as an IEntity for the shared repositories, with the same six
 * fields as the business Consent.
 */
using System;
using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.Consent
{
    public class ConsentEntity : IEntity
    {
        public Guid ContractId { get; set; }
        public string ConceptId { get; set; }
        public int DomainId { get; set; }
        public string ConceptInstanceId { get; set; }
        public DateTime? StartingTime { get; set; }
        public DateTime? ExpiryTime { get; set; }
    }
}
