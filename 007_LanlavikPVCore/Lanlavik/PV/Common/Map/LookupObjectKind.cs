/*
 * Plain lookup record pairing a display name with an object kind key and an aspect Guid.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map
{
    public class LookupObjectKind
    {
        public string Name { get; set; }

        public LookupObjectKindKey LookupObjectKindKey { get; set; }

        public Guid AspectId { get; set; }
    }
}
