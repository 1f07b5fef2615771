using Lanlavik.Data;

namespace Lanlavik.PV.Common.Platform
{
    /// <summary>Durée en jours.</summary>
    [EnumDescription("Common.Platform")]
    public enum TokenDuration
    {
        /// <summary>None</summary>
        [EnumValueDescription("None", 0)]
        None = 0,
        /// <summary>OneDay</summary>
        [EnumValueDescription("OneDay", 1)]
        OneDay = 1,
        /// <summary>OneMonth</summary>
        [EnumValueDescription("OneMonth", 2)]
        OneMonth = 2
    }
}
