using System;
using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>Filter of the object business kind lookup: the kinds of a sheet kind or of a map object, of one geometry or all, the visible ones, those associated with the sheet kind only, or those of some geometries.</summary>
    public class LookupObjectBusinessKindFilter : LookupFilterBase<Guid>
    {
        public Guid SheetBusinessKindId { get; set; }

        public Guid? MapObjectId { get; set; }

        public GeometryType GeometryType { get; set; }

        public bool AllType { get; set; }

        public bool VisibleOnly { get; set; }

        public bool OnlyAssociated { get; set; }

        /// <summary>The geometries of the kinds to keep (of the sheet kind); null or empty keeps them all.</summary>
        public List<GeometryType> ObjectKinds { get; set; }
    }
}
