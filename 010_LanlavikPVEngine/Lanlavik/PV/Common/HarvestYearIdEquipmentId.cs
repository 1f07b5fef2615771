using System;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Key made of a harvest year id and an equipment id; two keys with the same ids are equal.
    /// </summary>
    public readonly struct HarvestYearIdEquipmentId : IEquatable<HarvestYearIdEquipmentId>
    {
        public HarvestYearIdEquipmentId(Guid harvestYearId, Guid equipmentId)
        {
            HarvestYearId = harvestYearId;
            EquipmentId = equipmentId;
        }

        public Guid HarvestYearId { get; }

        public Guid EquipmentId { get; }

        public bool Equals(HarvestYearIdEquipmentId other) => HarvestYearId == other.HarvestYearId && EquipmentId == other.EquipmentId;

        public override bool Equals(object obj) => obj is HarvestYearIdEquipmentId other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(HarvestYearId, EquipmentId);
    }
}
