using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.ExternalThird
{
    /// <summary>A list of external third lookups.</summary>
    public class LookupExternalThirdCollection : List<LookupExternalThird>
    {
    }
}
