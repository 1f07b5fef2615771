namespace Lanlavik.PV.Common.Map
{
    /// <summary>Resolution of the map image of a print; stored by number in the map printing settings.</summary>
    public enum Resolutions
    {
        _100DPI = 0,
        _200DPI = 1,
        _300DPI = 2
    }
}
