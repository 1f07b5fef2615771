using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Robot.DataManipulator.Parameter
{
    /// <summary>
    /// Scope of the manipulation of plots.
    /// </summary>
    public class PlotParameter
    {
        /// <summary>Farms whose entities are manipulated.</summary>
        public List<Guid> FarmIds { get; } = new List<Guid>();

        /// <summary>Farm groups whose entities are manipulated.</summary>
        public List<Guid> FarmGroupIds { get; } = new List<Guid>();
    }
}
