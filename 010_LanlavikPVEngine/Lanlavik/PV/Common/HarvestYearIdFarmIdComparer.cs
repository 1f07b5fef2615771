using System.Collections.Generic;

namespace Lanlavik.PV.Common
{
    /// <summary>Compares (harvest year, farm) keys on their two ids.</summary>
    public sealed class HarvestYearIdFarmIdComparer : IEqualityComparer<HarvestYearIdFarmId>
    {
        public bool Equals(HarvestYearIdFarmId x, HarvestYearIdFarmId y) => x.Equals(y);

        public int GetHashCode(HarvestYearIdFarmId obj) => obj.GetHashCode();
    }
}
