using System;

namespace Lanlavik.PV.Common.Fertilizing.FertiCeiling
{
    /// <summary>A fertilization ceiling as a lookup list shows it.</summary>
    public class LookupFertiCeiling
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
