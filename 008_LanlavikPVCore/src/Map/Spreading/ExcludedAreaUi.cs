/*
 * Holds an excluded area for the UI: ids linking it to a plot, a map object, an object business
 * kind and a SPE kind, plus its list of SpeCalculatedCause entries.
 */
namespace Lanlavik.PV.Core.Map.Spreading
{
    using System;
    using System.Collections.Generic;
    using Lanlavik.PV.Common.Map.SNA;
    using Lanlavik.PV.Common.Map.Spreading;
    using Lanlavik.PV.Core.Map.Spreading.SpeCalculated;

    public class ExcludedAreaUi
    {
        public Guid Id { get; set; }

        public Guid PlotId { get; set; }

        public Guid MapObjectId { get; set; }

        public Guid ObjectBusinessKindId { get; set; }

        public Guid SPEKindId { get; set; }

        public List<SpeCalculatedCause> Causes { get; set; }

        public bool MapEditer { get; set; }
    }
}
