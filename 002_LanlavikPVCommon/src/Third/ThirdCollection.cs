using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third
{
    /// <summary>A list of Third.</summary>
    public class ThirdCollection : List<Third>
    {
    }
}
