namespace Lanlavik.PV.Core.Guidance
{
    /// <summary>
    /// The getter of the ids a filter names (the domain ids of a reference point load); the load creates one and
    /// reads the ids from its filter itself, so it holds nothing.
    /// </summary>
    public class GetIdsFromFilter
    {
    }
}
