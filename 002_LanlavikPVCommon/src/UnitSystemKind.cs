namespace Lanlavik.PV.Common
{
    /// <summary>The unit system of the country of the solution.</summary>
    public enum UnitSystemKind
    {
        Undefined = 0,
        Metric = 1,
        Imperial = 2
    }
}
