/*
 * An empty filter for supply batch numbers, whose criteria all come from FilterBase.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.List.SupplyBatchNumber
{
    public class SupplyBatchNumberFilter : FilterBase
    {
    }
}
