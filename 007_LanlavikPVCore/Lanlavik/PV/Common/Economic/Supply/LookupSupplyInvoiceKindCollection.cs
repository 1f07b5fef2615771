/*
 * A plain list of supply invoice kind lookup entries that adds no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.Supply
{
    public class LookupSupplyInvoiceKindCollection : List<LookupSupplyInvoiceKind>
    {
    }
}
