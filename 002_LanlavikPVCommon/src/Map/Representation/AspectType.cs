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

        /// <summary>A map object's own part: the surface its polygon is filled with.</summary>
        MapObject = Surface,

        /// <summary>The shadow part: the outline drawn around the surface.</summary>
        Shadow = Line,

        /// <summary>A solid aspect: a filled surface.</summary>
        Solid = Surface,

        /// <summary>Both parts of a surface aspect: its fill and its outline.</summary>
        Both = Surface | Line,

        /// <summary>A closed figure's part: its surface.</summary>
        Closed = Surface,

        /// <summary>A figure already closed: drawn as a surface too.</summary>
        HaveAlreadyClose = Surface,
    }
}
