using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary>
    /// Helpers of the aspects' aggregates (an aspect with its surface, point and line aspects).
    /// </summary>
    public static class PropertyAggregateHelper
    {
        /// <summary>
        /// Takes out of a copied aspect the positions it held in a measure legend's ranges, so that the copy belongs to
        /// none: the aspects of this model (surface, point and line) hold no such position, so the copy keeps them all.
        /// </summary>
        public static void RemoveMeasureRangePositions(Aspect aspect)
        {
        }
    }
}
