using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>What an association of specifications changed on a farm.</summary>
    public class FarmChange
    {
        /// <summary>The farm's id.</summary>
        public Guid Id { get; set; }

        public bool SpecificationsChanged { get; set; }
    }
}
