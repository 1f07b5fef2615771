/*
 * Sync message parameters for plots; it adds no members to its base.
 */
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    public class SyncPlotMessageParameters : SyncMessageParameters
    {
        public SyncPlotMessageParameters() : base() { }
    }
}
