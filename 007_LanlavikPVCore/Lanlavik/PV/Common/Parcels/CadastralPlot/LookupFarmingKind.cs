/*
 * Lookup record joining a display name with its FarmingKind value and an Aspect from the map
 * representation namespace.
 */
using Lanlavik.PV.Common.Map.Representation;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.CadastralPlot
{
    public class LookupFarmingKind
    {
        public string Name { get; set; }

        public FarmingKind FarmingKind { get; set; }

        public Aspect Aspect { get; set; }
    }
}
