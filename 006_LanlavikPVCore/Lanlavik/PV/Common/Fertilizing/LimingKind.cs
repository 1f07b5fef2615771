namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Kind of liming advised for a plot.</summary>
    public enum LimingKind
    {
        Impasse,
        Drainage,
        NotEnoughData,
        Correction,
        Maintenance
    }
}
