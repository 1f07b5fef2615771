namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>The kind of fertilizer intakes the action history of a ferti plot shows first (organic or mineral); numbers chosen.</summary>
    public enum IntakeKind
    {
        None = 0,
        Organic = 1,
        Mineral = 2
    }
}
