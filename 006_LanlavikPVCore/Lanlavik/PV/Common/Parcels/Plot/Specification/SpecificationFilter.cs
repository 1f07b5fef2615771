using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Parcels.Plot.Specification
{
    /// <summary>Filter of the specifications: the ones asked for (Ids), how much to load and the user's default filter (its
    /// farms and harvest year), all held by <see cref="FilterBase"/>, which the specification sync filters by.</summary>
    public class SpecificationFilter : FilterBase
    {
    }
}
