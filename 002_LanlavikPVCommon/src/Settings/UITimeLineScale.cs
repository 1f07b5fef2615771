namespace Lanlavik.PV.Common.Settings
{
    /// <summary>The scale of a time line: one week of days, two weeks, a month or a year.</summary>
    public enum UITimeLineScale
    {
        Day = 0,
        Week = 1,
        Month = 2,
        Year = 3
    }
}
