/*
 * Sync message parameters for seeds; it adds no members to its base.
 */
using Lanlavik.PV.Core.Supply;

namespace Lanlavik.PV.Common.Supply.Seed
{
    public class SyncSeedMessageParameters : SyncSupplyMessageParameters
    {
        public SyncSeedMessageParameters() : base() { }
    }
}
