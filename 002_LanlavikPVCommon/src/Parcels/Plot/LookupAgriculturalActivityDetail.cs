using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A detail of the agricultural activity of a plot, as the lookup lists show it.</summary>
    public class LookupAgriculturalActivityDetail
    {
        public short Id { get; set; }

        public string Name { get; set; }
    }
}
