using System;

namespace Lanlavik.PV.Common
{
    /// <summary>Random numbers for the product (003 draws the start minute of a scheduled task with it).</summary>
    public static class RandomHelper
    {
        /// <summary>A random number from minValue (included) to maxValue (excluded).</summary>
        public static int Next(int minValue, int maxValue)
        {
            return Random.Shared.Next(minValue, maxValue);
        }
    }
}
