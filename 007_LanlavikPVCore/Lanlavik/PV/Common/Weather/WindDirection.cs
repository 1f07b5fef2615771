namespace Lanlavik.PV.Common.Weather
{
    /// <summary>
    /// Wind directions of the referential named by the code (a <see cref="LookupWindDirection"/> id): the variable wind,
    /// which no range of degrees holds (a direction in degrees that falls in no range is a variable wind, shown as 0).
    /// The number is chosen here (no file gives it).
    /// </summary>
    public enum WindDirection
    {
        Variable = 9
    }
}
