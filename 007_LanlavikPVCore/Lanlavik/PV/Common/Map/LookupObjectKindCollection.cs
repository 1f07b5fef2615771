/*
 * A List of LookupObjectKind entries with no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map
{
    public class LookupObjectKindCollection : List<LookupObjectKind>
    {
    }
}
