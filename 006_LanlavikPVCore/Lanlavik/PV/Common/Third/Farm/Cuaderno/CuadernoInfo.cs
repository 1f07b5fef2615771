using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Farm.Cuaderno
{
    /// <summary>Spanish field-notebook (cuaderno) data of a farm.</summary>
    public class CuadernoInfo
    {
        public int? AutonomousCommunityId { get; set; }

        public List<PreventiveMeasureInfo> PreventiveMeasureInfo { get; set; }
    }
}
