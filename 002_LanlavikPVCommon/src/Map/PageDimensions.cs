namespace Lanlavik.PV.Common.Map
{
    /// <summary>Paper size of a map print (ISO 216 A sizes); stored by number in the map printing settings.</summary>
    public enum PageDimensions
    {
        A4 = 0,
        A3 = 1,
        A2 = 2,
        A1 = 3,
        A0 = 4,
        A3_L = 5,
        A3_P = 6,
        A4_L = 7,
        A4_P = 8,
        Custom = 9
    }
}
