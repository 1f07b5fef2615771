using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A planted grape with the map object that draws it.</summary>
    public class PlantedGrapeMapObject
    {
        public Lanlavik.PV.Common.Map.PVMapObject MapObject { get; set; }

        public PlantedGrape PlantedGrape { get; set; }
    }
}
