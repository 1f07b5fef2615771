/*
 * Pairs a short identifier with a name for water origin lookup entries.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.List.Operation
{
    public class LookupWaterOrigin
    {
        public short Id { get; set; }

        public string Name { get; set; }
    }
}
