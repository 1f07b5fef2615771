/*
 * A plain List of LookupUnit with no members of its own.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Unit
{
    public class LookupUnitCollection : List<LookupUnit>
    {
    }
}
