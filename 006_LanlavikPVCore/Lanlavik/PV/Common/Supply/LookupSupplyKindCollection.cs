/*
 * An empty subclass of List<LookupSupplyKind> that adds no members.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Supply
{
    public class LookupSupplyKindCollection : List<LookupSupplyKind>
    {
    }
}
