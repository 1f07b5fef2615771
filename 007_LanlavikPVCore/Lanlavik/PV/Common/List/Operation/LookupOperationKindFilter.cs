/*
 * An int-keyed operation kind filter that adds two criteria: activity codes, held together in one
 * string, and a SupportKinds value.
 */
using Lanlavik.PV.Common.Action.Support;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Operation
{
    public class LookupOperationKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
        public string ActivityCodes { get; set; }

        public Lanlavik.PV.Common.Action.Support.SupportKinds SupportKinds { get; set; }
    }
}
