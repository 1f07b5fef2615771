using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>
    /// A kind of plot surface: a ZNT kind made visible in the domain (a MAP kind counts as ZNT) or an SPE kind (area where
    /// spreading is prohibited), in its display order.
    /// </summary>
    public class SurfaceKind
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string ShortName { get; set; }

        public string Code { get; set; }

        public SurfaceKinds SurfaceKinds { get; set; }
    }
}
