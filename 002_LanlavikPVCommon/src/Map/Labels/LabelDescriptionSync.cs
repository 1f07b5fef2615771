using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Labels
{
    /// <summary>A label description as the devices synchronise it: the sheet, map, legend variable and third it belongs to.</summary>
    public class LabelDescriptionSync
    {
        public Guid SheetId { get; set; }

        public MapKind MapId { get; set; }

        public Guid LegendVariableId { get; set; }

        public Guid? ThirdId { get; set; }

        public ConcatMode ConcatMode { get; set; }

        public List<LabelVariable> Variables { get; set; }
    }
}
