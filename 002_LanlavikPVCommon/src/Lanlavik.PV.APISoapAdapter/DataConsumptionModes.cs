using Lanlavik.Data;

namespace Lanlavik.PV.APISoapAdapter
{
    /// <summary>How a partner consumes the data of a user; the data value is the code the ACL service gives.</summary>
    public enum DataConsumptionModes
    {
        [EnumValueDescription("Undefined", "")]
        Undefined = 0,
        [EnumValueDescription("Third", "THIRD-PARTY")]
        Third = 1
    }
}
