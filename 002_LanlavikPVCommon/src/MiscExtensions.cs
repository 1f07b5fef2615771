/*
 * LINQ helpers for taking the tail of a sequence and for a common value, plus a merge that copies
 * one BusinessResult's violations into another while leaving out one error kind.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.IC.Common.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Common
{
    public static class MiscExtensions
    {
        /// <summary>
        /// Skips Count() minus nb items, so 5 items with nb 2 skip 3. An nb at or above the count
        /// returns everything, and an nb of zero or less returns nothing.
        /// </summary>
        public static IEnumerable<T> TakeLast<T>(this IEnumerable<T> source, int nb)
        {
			return source.Skip(Math.Max(0, source.Count() - nb));
        }

        public static T AllSameValueOrDefault<T>(this IEnumerable<T> items)
        {
            return items.AllSameValueOrDefault(EqualityComparer<T>.Default);
        }

        public static T AllSameValueOrDefault<T>(this IEnumerable<T> items, IEqualityComparer<T> comparer)
        {
            // An empty sequence, or one that AllEqual does not report as equal, gives default(T),
            // which looks the same as a sequence of default values.
            if (items.Any() && items.AllEqual(comparer))
            {
                return items.First();
            }
            return default(T);
        }

        public static void MergeExcept(this BusinessResult businessResult, BusinessResult businessResultToMerge, int exceptErrorKind)
        {
            // If either result is null, nothing happens. Violations are appended with no duplicate
            // check.
            if (businessResult != null && businessResultToMerge != null)
            {
                BusinessViolationCollection businessViolationsToMerge = businessResultToMerge.AllViolationsExcept(exceptErrorKind);
                if (businessViolationsToMerge != null)
                {
                    foreach (BusinessViolation businessViolationToMerge in businessViolationsToMerge)
                    {
                        businessResult.Violations.Add(businessViolationToMerge);
                    }
                }
            }
        }
    }
}
