/*
 * Data shapes describing consent changes for a contract. A request may carry a domain change and a
 * list of farm changes, and each farm may carry field changes. Every level has its own change type
 * and optional start and expiry dates. ConsentService has no members.
 */
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.GeofoliaConsent.Consents
{
    public class ConsentRequest
    {
        public required Guid ContractId { get; init; }
        public DomainChange? Domain { get; set; }
        public List<FarmChange>? Farms { get; set; }
        /// <summary>
        /// Not nullable, so it is Guid.Empty when the caller leaves it unset.
        /// </summary>
        public Guid HarvestYearId { get; set; }
        public DateTime? StartingDate { get; init; }
        public DateTime? ExpiryDate { get; init; }
        public required bool WholeFarms { get; init; }

    }

    public class FarmChange
    {
        public required Guid Id { get; init; }
        public required bool WholeFields { get; init; }
        /// <summary>
        /// Null and empty are both possible and are not told apart here.
        /// </summary>
        public List<FieldChange>? Fields { get; set; }
        public ChangeType Change { get; set; }
        public DateTime? StartingDate { get; init; }
        public DateTime? ExpiryDate { get; init; }
    }

    public class FieldChange
    {
        public Guid Id { get; set; }
        public ChangeType Change { get; set; }

        public DateTime? StartingDate { get; init; }
        public DateTime? ExpiryDate { get; init; }
    }

    public class DomainChange
    {
        /// <summary>
        /// The domain id is a nullable string, while farm and field ids are Guids.
        /// </summary>
        public string? Id { get; set; }
        public ChangeType Change { get; set; }
        public DateTime? StartingDate { get; init; }
        public DateTime? ExpiryDate { get; init; }
    }

    internal class ConsentService
    {
    }
}
