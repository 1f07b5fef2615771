using Lanlavik.Data;

namespace Lanlavik.PV.APISoapAdapter
{
    /// <summary>How a partner consumes the data of a user; the data value is the code the ACL service gives.</summary>
    public enum DataConsumptionModes
    {
        [EnumValueDescription("Undefined", "")]
        Undefined = 0,
        [EnumValueDescription("Third", "THIRD-PARTY")]
        Third = 1,
        /// <summary>The user consumes the data of his own domain (the owner's mode, as 022 names it).</summary>
        [EnumValueDescription("UserConsumptionMode", "OWNER")]
        UserConsumptionMode = 2,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        /// <summary>The partner owning the domain: its user consumes the domain's data as its owner.</summary>
        [EnumValueDescription("PartnerOwner", "OWNER")]
        PartnerOwner = 3
    }
}
