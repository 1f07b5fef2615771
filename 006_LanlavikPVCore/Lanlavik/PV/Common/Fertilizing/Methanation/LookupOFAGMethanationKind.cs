using System;

namespace Lanlavik.PV.Common.Fertilizing.Methanation
{
    /// <summary>Lookup of a methanation kind: its N and P contents and whether it can be managed.</summary>
    public class LookupOFAGMethanationKind
    {
        public int Id { get; set; }

        public decimal? N { get; set; }

        public decimal? P { get; set; }

        public bool IsManageable { get; set; }

        public string Name { get; set; }

        public System.Guid UnitId { get; set; }
    }
}
