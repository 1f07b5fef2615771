using System;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>A sheet (layer) of a map print: its kind, the filter its objects are loaded with, and whether its legend and totals are printed.</summary>
    public class Sheet
    {
        public Guid Id { get; set; }

        public SheetBusinessKindKind Kind { get; set; }

        public FilterBase Filter { get; set; }

        public bool HasLegends { get; set; }

        public bool HasTotalisations { get; set; }
    }
}
