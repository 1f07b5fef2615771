// Stand-in for the maker's framework enum Lanlavik.IC.Common.WindingRules: how the points a geometry covers are told from
// the winding number of its rings around them (see SweepLineCpg.WindingRule).
namespace Lanlavik.IC.Common
{
    public enum WindingRules
    {
        /// <summary>Covered when the winding number is not zero: the surface as it stands.</summary>
        NonZero,
        /// <summary>Covered when the point is inside an odd number of rings, so that parts of one polygon overlapping each
        /// other cancel out.</summary>
        EvenOdd,
        /// <summary>A point is covered when its winding number is odd: the even-odd rule.</summary>
        Even = EvenOdd,
        /// <summary>A point is covered when its winding number is positive or negative: the non-zero rule.</summary>
        PositiveNegative = NonZero,
        /// <summary>Covered when the winding number is above zero, shells counting +1 and holes -1: a hole straying out of its
        /// shell covers nothing.</summary>
        Positive = 2
    }
}
