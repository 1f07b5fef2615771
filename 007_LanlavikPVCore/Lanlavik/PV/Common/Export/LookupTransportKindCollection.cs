/*
 * A plain list of transport kind lookup entries that adds no members of its own.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Export
{
    public class LookupTransportKindCollection : List<LookupTransportKind>
    {
    }
}
