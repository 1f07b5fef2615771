/*
 * Carries one other supply's fields back to the caller; FarmGroupId, ReferentialId and
 * ReferentialName are nullable.
 */
namespace Lanlavik.PV.ExternalServices.OtherSupplies
{
    public class GetOtherSupplyResponse
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid? FarmGroupId { get; set; }

        public Guid? ReferentialId { get; set; }

        public string? ReferentialName { get; set; }

        public Guid UnitId { get; set; }

        public bool IsVisible { get; set; }
    }
}
