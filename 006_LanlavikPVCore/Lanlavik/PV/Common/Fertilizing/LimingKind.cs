namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Kind of liming advised for a plot.</summary>
    public enum LimingKind
    {
        Impasse,
        Drainage,
        NotEnoughData,
        Correction,
        Maintenance,
        // The kinds the liming results are stored under.
        NONE = Impasse,
        NONE_BY_VERY_SLOW_DRAINING = Drainage,
        DATA_MISSING = NotEnoughData,
        RESTORATION = Correction,
        MAINTENANCE = Maintenance
    }
}
