using System;

namespace Lanlavik.PV.Common.Parcels.Plot.Specification
{
    /// <summary>The collaboration platform settings of a specification.</summary>
    public class CollabPlatform
    {
        public Guid Id { get; set; }
    }
}
