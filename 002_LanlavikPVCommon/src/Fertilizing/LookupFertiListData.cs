using System;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>A value of a fertilization list (PV.FertiListData) as a lookup list shows it.</summary>
    public class LookupFertiListData
    {
        public Guid Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public decimal? Value { get; set; }

        public int Order { get; set; }

        public FertiListDataKind FertiListDataKind { get; set; }
    }
}
