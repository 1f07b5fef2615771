/*
 * Turns an area filter into SQL condition strings, one per active bound, wrapping the field in
 * ISNULL so that null areas compare as 0; an empty filter yields nothing.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Lanlavik.PV.Common.Parcels
{
    public static class AreaFilterQueryHelper
    {
        public static IEnumerable<string> Conditions(AreaFilter filter, string field)
        {
            if (filter.IsEmpty == true)
            {
                yield break;
            }

            field = "ISNULL(" + field + ", 0)";

            // A negative bound counts as unset, so Min 10 with Max -1 yields only "ISNULL(field,
            // 0) >= 10".
            if (filter.Min >= 0)
            {
                yield return string.Format(CultureInfo.InvariantCulture, "{0} >= {1}", field, filter.Min);
            }

            if (filter.Max >= 0)
            {
                yield return string.Format(CultureInfo.InvariantCulture, "{0} <= {1}", field, filter.Max);
            }
        }
    }
}
