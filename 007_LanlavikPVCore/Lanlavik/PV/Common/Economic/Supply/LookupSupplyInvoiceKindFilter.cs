/*
 * A lookup filter keyed by int ids that inherits every criterion from LookupFilterBase unchanged.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.Supply
{
    public class LookupSupplyInvoiceKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
