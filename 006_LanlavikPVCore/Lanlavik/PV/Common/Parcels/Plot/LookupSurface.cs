using System;
using Lanlavik.PV.Common.List.ZNT;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>
    /// A surface an operation can be done on: an agro-ecological infrastructure or spreading surface (SPE), or a
    /// non-treated zone (ZNT, with its kind).
    /// </summary>
    public class LookupSurface
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string ShortName { get; set; }

        public string SurfaceKindCode { get; set; }

        public SurfaceKinds SurfaceKind { get; set; }

        public ZntKindKind ZntKindKind { get; set; }
    }
}
