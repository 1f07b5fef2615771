using System;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>The farm whose data the user asks to delete.</summary>
    public class DeleteFarmData
    {
        public Guid? FarmId { get; set; }
    }
}
