using System;

namespace Lanlavik.PV.Common.Third
{
    /// <summary>A third party (company, farm labor, external party...).</summary>
    public class Third
    {
        /// <summary>Table of the entity.</summary>
        public const string MainTableName = "PV.Third";

        public Guid Id { get; set; }

        public ThirdDescription ThirdDescription { get; set; } = new ThirdDescription();

        /// <summary>The user of the application attached to the third; null when none.</summary>
        public PVUser AttachedUser { get; set; }

        public ThirdFarmGroupRightCollection FarmGroupRights { get; set; }
    }
}
