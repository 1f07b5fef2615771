using System;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Key made of a harvest year id and a farm id; two keys with the same ids are equal.
    /// </summary>
    public readonly struct HarvestYearIdFarmId : IEquatable<HarvestYearIdFarmId>
    {
        public HarvestYearIdFarmId(Guid harvestYearId, Guid farmId)
        {
            HarvestYearId = harvestYearId;
            FarmId = farmId;
        }

        public Guid HarvestYearId { get; }

        public Guid FarmId { get; }

        public bool Equals(HarvestYearIdFarmId other) => HarvestYearId == other.HarvestYearId && FarmId == other.FarmId;

        public override bool Equals(object obj) => obj is HarvestYearIdFarmId other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(HarvestYearId, FarmId);
    }
}
