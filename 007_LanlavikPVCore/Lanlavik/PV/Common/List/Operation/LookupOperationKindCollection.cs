/*
 * A plain list of operation kind lookup entries that adds no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Operation
{
    public class LookupOperationKindCollection : List<LookupOperationKind>
    {
    }
}
