namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Codes of the spreading-plan (SPE) kinds of an operation (PV.SPEKind.Code): the first commit gives no
    /// codes, so each member's data value is its number.</summary>
    public enum SPEKindCode
    {
        MAP = 1,
        Other = 2
    }
}
