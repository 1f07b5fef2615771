using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A plot's id with the id of its map object.</summary>
    public class PlotIdMapObjectId
    {
        public Guid PlotId { get; set; }

        public Guid MapObjectId { get; set; }
    }
}
