using System;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>A plot and its support, the key by which the parcel generation matches a plot of the source harvest
    /// year with the plot made from it in the destination year.</summary>
    public class PlotKey : IEquatable<PlotKey>
    {
        public Guid PlotId { get; set; }

        public Guid SupportId { get; set; }

        public bool Equals(PlotKey other) => other != null && PlotId == other.PlotId && SupportId == other.SupportId;

        public override bool Equals(object obj) => Equals(obj as PlotKey);

        public override int GetHashCode() => HashCode.Combine(PlotId, SupportId);
    }
}
