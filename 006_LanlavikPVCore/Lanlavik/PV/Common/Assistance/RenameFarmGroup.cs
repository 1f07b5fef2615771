using System;

namespace Lanlavik.PV.Common.Assistance
{
    /// <summary>An assistance action renaming a farm group.</summary>
    public class RenameFarmGroup
    {
        public Guid? CurrentFarmGroupId { get; set; }

        public string NewFarmGroupName { get; set; }
    }
}
