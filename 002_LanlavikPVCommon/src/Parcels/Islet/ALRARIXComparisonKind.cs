namespace Lanlavik.PV.Common.Parcels.Islet
{
    /// <summary>Result of the comparison of an islet with the islet of the registry (PV.Islet.ALRARIXComparisonKindId).</summary>
    public enum ALRARIXComparisonKind
    {
        None = 0,
        Undefined = 1,
        Equal = 2,
        DifferentCode = 3,
        DifferentGeometry = 4,
        Missing = 5,
        New = 6,
        Stable = 7,
        Redesigned = 8,
        Split = 9
    }
}
