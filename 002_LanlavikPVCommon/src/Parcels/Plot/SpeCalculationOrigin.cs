namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Where the surface of a plot or spreading unit in an area where spreading is prohibited comes from
    /// (PV.Plot / PV.SpreadingUnit Is*SurfaceCalcul, a small int).</summary>
    public enum SpeCalculationOrigin : short
    {
        /// <summary>Not computed yet.</summary>
        Undefined = 0,
        None = Undefined,

        /// <summary>Computed from the map.</summary>
        Calculated = 1,
        Calculation = Calculated,

        /// <summary>Entered by the user.</summary>
        Manual = 2,
        UserDefined = Manual,
        UserInput = Manual,
        ORIGIN_USER = Manual,
        // The spreading surface view's origins: a surface taken from the excluded areas, and one from the spreading plan (numbers past the last).
        Exclusion = 3,
        PlanSat = 4,
        // The computed SPE tooltip's names of the same origins: the surface the crop uses as entered, the plot's
        // restriction by its excluded areas, the spreading plan's.
        CropUsage = Manual,
        ParcelRestriction = Exclusion,
        SpreadingPlan = PlanSat
    }
}
