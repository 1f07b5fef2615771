using System;

namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>
    /// The parts of an aspect (point, line, surface), as a flag set: the aspect form shows the parts whose flag is set,
    /// the legend sets the flags of the geometries its sheet holds.
    /// </summary>
    [Flags]
    public enum AspectType
    {
        None = 0,

        Point = 1,

        Line = 2,

        Surface = 4,

        /// <summary>An object business kind's aspect: whichever part its geometry gives.</summary>
        ObjectBusinessKind = Point | Line | Surface,
    }
}
