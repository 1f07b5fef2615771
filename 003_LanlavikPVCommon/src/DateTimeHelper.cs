using Lanlavik.PV.Common.Helpers;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Provides the current system date and time (local or UTC).
    /// </summary>
    public class DateTimeHelper : IDateTimeHelper
    {
        /// <summary>
        /// Gets the current local date and time from the system clock.
        /// </summary>
        /// <returns>The current local <see cref="System.DateTime"/>.</returns>
        public System.DateTime GetDateTimeNow()
        {
            // Local time follows the machine's time zone and daylight saving; use the UTC variant
            // when values are compared or stored across machines.
            return System.DateTime.Now;
        }

        /// <summary>
        /// Gets the current UTC date and time from the system clock.
        /// </summary>
        /// <returns>The current UTC <see cref="System.DateTime"/>.</returns>
        public System.DateTime GetDateTimeUTCNow()
        {
            // UTC has no daylight-saving jumps, so successive calls never go backwards when the
            // clocks change.
            return System.DateTime.UtcNow;
        }
    }
}
