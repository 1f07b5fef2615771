using System;

namespace Lanlavik.PV.Consent
{
    /// <summary>
    /// WebConsent Domain DTO
    /// </summary>
    public sealed record DomainWebDTO
    {
        /// <summary>
        /// Ownership domain id
        /// </summary>
        public int OwnershipDomainId { get; init; }

        /// <summary>
        /// Ownership partner id
        /// </summary>
        public Guid OwnershipPartnerId { get; init; }
    }
}
