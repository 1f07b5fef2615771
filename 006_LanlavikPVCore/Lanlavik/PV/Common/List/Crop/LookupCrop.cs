using System;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>A crop as listed in lookups.</summary>
    public class LookupCrop
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>1 for a perennial crop (orchard, vineyard, meadow...).</summary>
        public short IsPerennial { get; set; }
    }
}
