using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Parcels.Islet
{
    /// <summary>Filter of the domain ALRARIX comparison kind aspects (their synchronisation).</summary>
    public class ALRARIXComparisonKindAspectFilter : FilterBase
    {
    }
}
