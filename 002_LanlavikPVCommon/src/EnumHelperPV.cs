using System;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Helpers on the enums of the PV.
    /// </summary>
    public static class EnumHelperPV
    {
        /// <summary>
        /// The string value of an enum member: its name.
        /// </summary>
        public static string StringValueOf(Enum value)
        {
            return value?.ToString();
        }
    }
}
