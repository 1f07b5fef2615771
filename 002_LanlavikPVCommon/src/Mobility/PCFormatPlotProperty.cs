namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>Attributes of the plot nodes of the PC format, each written under its name (the members the code names).</summary>
    public enum PCFormatPlotProperty
    {
        GeolocationLatitude,
        GeolocationLongitude,
        GeometryWkb,
        GroupId,
        Id,
        LastTracabilityClosingUserId,
        LastUserId,
        PlotId,
        RegionLevel2Code
    }
}
