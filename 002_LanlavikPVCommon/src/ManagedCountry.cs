using Lanlavik.Data;

namespace Lanlavik.PV.Common
{
    /// <summary>The countries the solution manages; the data value is the country code a licence gives
    /// (003 AuthenticationRuleService reads it, an unknown code is Undefined).</summary>
    public enum ManagedCountry
    {
        [EnumValueDescription("Undefined", "")]
        Undefined = 0,
        [EnumValueDescription("Austria", "AT")]
        Austria,
        [EnumValueDescription("Belgium", "BE")]
        Belgium,
        [EnumValueDescription("Denmark", "DK")]
        Denmark,
        [EnumValueDescription("Spain", "ES")]
        Spain,
        [EnumValueDescription("Finland", "FI")]
        Finland,
        [EnumValueDescription("France", "FR")]
        France,
        [EnumValueDescription("Germany", "DE")]
        Germany,
        [EnumValueDescription("Ireland", "IE")]
        Ireland,
        [EnumValueDescription("Italy", "IT")]
        Italy,
        [EnumValueDescription("Netherlands", "NL")]
        Netherlands,
        [EnumValueDescription("Poland", "PL")]
        Poland,
        [EnumValueDescription("UnitedKingdom", "GB")]
        UnitedKingdom,
        /// <summary>No country (no filter on the country).</summary>
        None = Undefined,
        [EnumValueDescription("Portugal", "PT")]
        Portugal = 13,
        [EnumValueDescription("Hungary", "HU")]
        Hungary = 14,
        /// <summary>The names the smartphone plot map load gives France, Italy and mainland Spain.</summary>
        FR = France,
        Italia = Italy,
        MainlandSpain = Spain
    }
}
