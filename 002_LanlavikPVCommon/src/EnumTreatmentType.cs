using Lanlavik.Data;

namespace Lanlavik.PV.Common
{
    /// <summary>Types of the treatments of the PV that are reported; the data value is the treatment type's id.</summary>
    public enum EnumTreatmentType
    {
        [EnumValueDescription("TreatmentTools", "1")]
        TreatmentTools = 1,
        [EnumValueDescription("FarmGroupMerge", "2")]
        FarmGroupMerge = 2
    }
}
