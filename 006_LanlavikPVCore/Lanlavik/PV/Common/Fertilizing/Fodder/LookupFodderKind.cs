using System;

namespace Lanlavik.PV.Common.Fertilizing.Fodder
{
    /// <summary>A kind of fodder as a lookup list shows it, with its standard yield and contents.</summary>
    public class LookupFodderKind
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public int? StandardYield { get; set; }

        public decimal? N { get; set; }

        public decimal? P { get; set; }

        public FodderCode FodderCode { get; set; }
    }
}
