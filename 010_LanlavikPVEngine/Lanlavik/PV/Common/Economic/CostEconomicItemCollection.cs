using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic
{
    /// <summary>The costs of an action, one per kind.</summary>
    public class CostEconomicItemCollection : List<CostEconomicItem>
    {
    }
}
