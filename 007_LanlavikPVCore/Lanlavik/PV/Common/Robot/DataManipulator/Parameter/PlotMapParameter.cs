using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Robot.DataManipulator.Parameter
{
    /// <summary>
    /// Scope of the manipulation of the plots' map objects.
    /// </summary>
    public class PlotMapParameter
    {
        /// <summary>Farms whose entities are manipulated.</summary>
        public List<Guid> FarmIds { get; } = new List<Guid>();

        /// <summary>Farm groups whose entities are manipulated.</summary>
        public List<Guid> FarmGroupIds { get; } = new List<Guid>();
    }
}
