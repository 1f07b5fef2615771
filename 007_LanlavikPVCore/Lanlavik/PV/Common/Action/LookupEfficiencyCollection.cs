/*
 * An empty subclass of List<LookupEfficiency> that adds no members.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Action
{
    public class LookupEfficiencyCollection : List<LookupEfficiency>
    {
    }
}
