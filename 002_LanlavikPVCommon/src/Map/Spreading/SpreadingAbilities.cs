namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>
    /// How well a spreading unit can receive spreading: bad, medium or good, each one step above the other
    /// (the ability lookup finds its item by the step from Good).
    /// </summary>
    public enum SpreadingAbilities
    {
        Bad = 0,
        Medium = 1,
        Good = 2,
        /// <summary>The ability a new spreading unit gets: it can receive spreading.</summary>
        Enabled = Good,
        /// <summary>The spreading tools' name of a target that can receive spreading (Good).</summary>
        Spreadable = Good,
        /// <summary>The spreading tools' name of a target that can receive some spreading (Medium).</summary>
        Limited = Medium,
        /// <summary>A plot taken as the reference of the SPE computation, its whole surface counted (Good).</summary>
        UsedAsReference = Good
    }
}
