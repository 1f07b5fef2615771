namespace Lanlavik.PV.Common.Guidance
{
    /// <summary>The kind of guidances a <see cref="GuidanceFilter"/> loads.</summary>
    public enum GuidanceKind
    {
        /// <summary>Guidances drawn on a reference line (PV.Guidance).</summary>
        Reference = 0,

        /// <summary>The name the map sync gives the guidances on a reference line.</summary>
        Normale = Reference,

        /// <summary>Free guidances, drawn with no reference line.</summary>
        Free = 1
    }
}
