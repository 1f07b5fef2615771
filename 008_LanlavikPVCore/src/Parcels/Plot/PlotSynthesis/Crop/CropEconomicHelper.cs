/*
 * Compares two nullable decimals and returns 1, 0 or -1. A change of sign decides the result
 * directly; otherwise the change counts only when it exceeds margin percent of previous.
 */
using System;

namespace Lanlavik.PV.Core.Parcels.Plot.PlotSynthesis.Crop
{
    public static class CropEconomicHelper
    {
        public static Int32 ComputeMarginComparison(Decimal? previous, Decimal? current, Int32 margin)
        {
            // A missing value on either side counts as no change.
            if (!previous.HasValue || !current.HasValue)
            {
                return 0;
            }

            Int32 result = 0;

            if (previous.Value == current.Value)
            {
                result = 0;
            }
            else if (previous < 0 && current >= 0)
            {
                result = 1;
            }
            else if (previous >= 0 && current <= 0)
            {
                result = -1;
            }
            else if (previous == 0)
            {
                // Reached only when previous is 0 and current is positive; it also keeps zero out
                // of the division below.
                result = 1;
            }
            else
            {
                // Example: previous 100, current 112 and margin 10 give delta 12 and return 1;
                // current 95 gives delta 5 and returns 0.
                result = ComputeInternaleMarginComparison(previous.Value, current.Value, margin);
            }

            return result;
        }

        private static Int32 ComputeInternaleMarginComparison(Decimal previous, Decimal current, Int32 margin)
        {
            // Works for two negatives too: previous -100 and current -80 give delta 20 with
            // previous below current, so the result is 1 when margin is under 20.
            Decimal delta = Math.Abs((current - previous) * 100 / previous);
            Int32 result;
            if (previous > current)
            {
                result = delta > margin ? -1 : 0;
            }
            else
            {
                result = delta > margin ? 1 : 0;
            }

            return result;
        }
    }
}
