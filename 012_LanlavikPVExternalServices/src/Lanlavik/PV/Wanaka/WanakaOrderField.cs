/*
 * One field line of an order: field and order identifiers, optional organic fertilizing frequency
 * and fertilizer names and codes, and a change status.
 */
namespace Lanlavik.PV.Wanaka
{
    public class WanakaOrderField
    {
        public Guid FieldId { get; set; }

        public Guid OrderId { get; set; }

        public string? OrganicFertilizingFrequencyName { get; set; }

        public string? OrganicFertilizingFrequencyCode { get; set; }

        public string? OrganicFertilizerName { get; set; }

        public string? OrganicFertilizerCode { get; set; }

        public WanakaOrderFieldChangeStatus ChangeStatus { get; set; }
    }
}
