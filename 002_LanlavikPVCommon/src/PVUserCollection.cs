using Lanlavik.PV.Common.Third;
using System.Collections.Generic;

namespace Lanlavik.PV.Common
{
    /// <summary>A list of PV users.</summary>
    public class PVUserCollection : List<PVUser>
    {
    }
}
