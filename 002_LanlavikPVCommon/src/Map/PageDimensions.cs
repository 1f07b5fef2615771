namespace Lanlavik.PV.Common.Map
{
    /// <summary>Paper size of a map print (ISO 216 A sizes); stored by number in the map printing settings.</summary>
    public enum PageDimensions
    {
        A4 = 0,
        A3 = 1,
        A2 = 2,
        A1 = 3,
        A0 = 4
    }
}
