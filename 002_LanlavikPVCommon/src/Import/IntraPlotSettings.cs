using System;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>The intra-plot option of an import's settings: which data it brings and the fertilizer it is for.</summary>
    public class IntraPlotSettings
    {
        public IntraPlotDataKinds IntraPlotOptionKind { get; set; }

        public Guid FertilizerSupplyId { get; set; }
    }
}
