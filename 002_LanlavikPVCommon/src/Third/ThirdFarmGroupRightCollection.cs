using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third
{
    /// <summary>The rights of a third on farm groups.</summary>
    public class ThirdFarmGroupRightCollection : List<ThirdFarmGroupRight>
    {
    }
}
