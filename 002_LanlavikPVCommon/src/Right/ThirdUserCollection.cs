using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>The thirds holding a role.</summary>
    public class ThirdUserCollection : List<ThirdUser>
    {
    }
}
