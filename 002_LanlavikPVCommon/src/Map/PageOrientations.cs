namespace Lanlavik.PV.Common.Map
{
    /// <summary>Orientation of a map print page; stored by number in the map printing settings.</summary>
    public enum PageOrientations
    {
        Portrait = 0,
        Landscape = 1
    }
}
