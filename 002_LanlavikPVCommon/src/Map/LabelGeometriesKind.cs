using System;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>The geometries whose labels are shown (PV.MapUserSettings.LabelGeometriesVisibility, a small int of flags).</summary>
    [Flags]
    public enum LabelGeometriesKind : short
    {
        Nothing = 0,

        Points = 1,

        Lines = 2,

        Polygons = 4,

        /// <summary>Every kind of geometry.</summary>
        Geometry = Points | Lines | Polygons
    }
}
