/*
 * A lookup entry for an EDI sowing period, keyed by a string Code rather than a numeric id,
 * together with its Name.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupEDISowingPeriod
    {
        public string Code { get; set; }

        public string Name { get; set; }
    }
}
