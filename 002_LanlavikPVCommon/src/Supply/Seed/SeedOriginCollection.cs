/*
 * A List of SeedOrigin that has only the parameterless constructor.
 */
namespace Lanlavik.PV.Common.Supply.Seed
{
    public class SeedOriginCollection : System.Collections.Generic.List<SeedOrigin>
    {
    }
}
