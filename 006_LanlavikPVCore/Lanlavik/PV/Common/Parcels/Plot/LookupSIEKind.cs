using System;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A kind of element of ecological interest (PV_System.SIEKind), as the lookups list it: its names, object kind and sheet, its coefficient and unit, and the IAE kind it gets by default.</summary>
    public class LookupSIEKind
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string ShortName { get; set; }

        public ObjectKind ObjectKind { get; set; }

        public Guid ObjectBusinessKindId { get; set; }

        public SIEKindSheet SIEKindSheet { get; set; }

        public decimal Coefficient { get; set; }

        public Guid UnitId { get; set; }

        public int? DefaultIAEKindId { get; set; }
    }
}
