using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>A block of a map legend: its titles, its lines and the sheets it stands for.</summary>
    public class MapLegendBloc
    {
        public List<string> Titles { get; set; }

        public List<MapLegendLine> Items { get; set; }

        public List<Guid> SheetIds { get; set; }
    }
}
