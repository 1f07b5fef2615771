using System;

namespace Lanlavik.PV.Common.Map.Znt
{
    /// <summary>An area of a plot excluded from treatments by an untreated zone (ZNT) of one kind (PV.ExcludedZntArea),
    /// drawn by a map object.</summary>
    public class ExcludedZntArea
    {
        public Guid Id { get; set; }

        public Guid PlotId { get; set; }

        public Guid ZntKindId { get; set; }

        public Guid MapObjectId { get; set; }

        public Guid ObjectBusinessKindId { get; set; }
    }
}
