using System;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A group of plots as the plot-group lookup lists it: the group's label within a farm group (the two make
    /// its key: one label under two farm groups is two groups).</summary>
    public class LookupPlotsGroup
    {
        [Key]
        public string Group { get; set; }

        [Key]
        public Guid FarmGroupId { get; set; }
    }
}
