using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Robot.DataManipulator.Parameter
{
    /// <summary>
    /// Scope of the manipulation of actions.
    /// </summary>
    public class ActionParameter
    {
        /// <summary>Farm groups whose entities are manipulated.</summary>
        public List<Guid> FarmGroupIds { get; } = new List<Guid>();
    }
}
