using System;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Key made of a harvest year id and a farm group id; two keys with the same ids are equal.
    /// </summary>
    public readonly struct HarvestYearIdFarmGroupId : IEquatable<HarvestYearIdFarmGroupId>
    {
        public HarvestYearIdFarmGroupId(Guid harvestYearId, Guid farmGroupId)
        {
            HarvestYearId = harvestYearId;
            FarmGroupId = farmGroupId;
        }

        public Guid HarvestYearId { get; }

        public Guid FarmGroupId { get; }

        public bool Equals(HarvestYearIdFarmGroupId other) => HarvestYearId == other.HarvestYearId && FarmGroupId == other.FarmGroupId;

        public override bool Equals(object obj) => obj is HarvestYearIdFarmGroupId other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(HarvestYearId, FarmGroupId);
    }
}
