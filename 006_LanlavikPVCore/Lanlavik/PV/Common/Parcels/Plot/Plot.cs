using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A plot (parcel) of a farm for a harvest year.</summary>
    public class Plot
    {
        public Guid Id { get; set; }
    }
}
