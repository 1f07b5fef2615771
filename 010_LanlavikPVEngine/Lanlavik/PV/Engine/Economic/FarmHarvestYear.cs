using System;

namespace Lanlavik.PV.Engine.Economic
{
    /// <summary>A farm in a harvest year; two keys with the same ids are equal.</summary>
    public struct FarmHarvestYear : IEquatable<FarmHarvestYear>
    {
        public Guid FarmId { get; set; }

        public Guid HarvestYearId { get; set; }

        public bool Equals(FarmHarvestYear other) => FarmId == other.FarmId && HarvestYearId == other.HarvestYearId;

        public override bool Equals(object obj) => obj is FarmHarvestYear other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(FarmId, HarvestYearId);
    }
}
