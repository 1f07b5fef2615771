using System;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Engine.Economic
{
    /// <summary>
    /// Settings of one economic computation: the supply cost and harvest price the margin takes, whether stored
    /// results may be read back, credits left out and the last action date counted.
    /// </summary>
    public class EconomicParams
    {
        public EconomicParams()
        {
        }

        /// <summary>Takes the kinds of supply cost and harvest price of the user's (or domain's) economic settings.</summary>
        public EconomicParams(EconomicUserSettings settings)
        {
            if (settings == null)
            {
                return;
            }

            SupplyCostKind = (SupplyCostKind)settings.SupplyCostKindId;
            HarvestPriceKind = settings.HarvestPriceKindId.HasValue ? (HarvestPriceKind)settings.HarvestPriceKindId.Value : HarvestPriceKind.Undefined;
        }

        public SupplyCostKind SupplyCostKind { get; set; }

        public HarvestPriceKind HarvestPriceKind { get; set; }

        /// <summary>Stored margins are read back for the farms and years whose validation is up to date; the others are computed and stored.</summary>
        public bool UseStoredValues { get; set; }

        /// <summary>Harvests and the credits of the actions are left out of the margin (costs only).</summary>
        public bool ExcludedCredit { get; set; }

        /// <summary>Only actions ending on or before this date are counted; null counts them all.</summary>
        public DateTime? EndDate { get; set; }
    }
}
