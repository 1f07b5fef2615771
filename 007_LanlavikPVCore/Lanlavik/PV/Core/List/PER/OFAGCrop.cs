using System;

namespace Lanlavik.PV.Core.List.PER
{
    /// <summary>An official crop (PV.OFAGCrop), known by its code.</summary>
    public class OFAGCrop
    {
        public Guid Id { get; set; }

        public string Code { get; set; }
    }
}
