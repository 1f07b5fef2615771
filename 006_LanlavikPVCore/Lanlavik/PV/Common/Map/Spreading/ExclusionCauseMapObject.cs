/*
 * Pairs a spreading exclusion cause with its map object, filled either through its properties or
 * through the two-argument constructor.
 */
namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>A cause of spreading exclusion with its map object.</summary>
    public class ExclusionCauseMapObject
    {
        /// <summary>
        /// Leaves both properties null until a caller sets them.
        /// </summary>
        public ExclusionCauseMapObject()
        {
        }

        public ExclusionCauseMapObject(ExclusionCause cause, PVMapObject mapObject)
        {
            Cause = cause;
            MapObject = mapObject;
        }

        public ExclusionCause Cause { get; set; }

        public PVMapObject MapObject { get; set; }
    }
}
