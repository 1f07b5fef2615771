/*
 * Pairs the Guid of a soil kind with the map Aspect recorded for it.
 */
using Lanlavik.PV.Common.Map.Representation;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.SoilKind
{
    public class SoilKindAspect
    {
        public Guid SoilKindId { get; set; }

        public Aspect Aspect { get; set; }
    }
}
