using System;

namespace Lanlavik.PV.Common.List.Burrying
{
    /// <summary>A burying mode as listed in lookups.</summary>
    public class LookupBurryingMode
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>Identifier in the national referential; empty for a farm's own mode.</summary>
        public Guid? NationalId { get; set; }

        public string NationalCode { get; set; }

        public short IsVisible { get; set; }

        public short IsReferential { get; set; }
    }
}
