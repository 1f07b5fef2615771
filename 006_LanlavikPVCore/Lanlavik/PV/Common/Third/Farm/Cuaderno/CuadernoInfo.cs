using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Farm.Cuaderno
{
    /// <summary>Spanish field-notebook (cuaderno) data of a farm.</summary>
    public class CuadernoInfo
    {
        public int? AutonomousCommunityId { get; set; }

        public List<PreventiveMeasureInfo> PreventiveMeasureInfo { get; set; }

        /// <summary>Code of the farm in the field notebook.</summary>
        public string Code { get; set; }

        /// <summary>Management unit the farm belongs to.</summary>
        public string ManagementUnit { get; set; }
    }
}
