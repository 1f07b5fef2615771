using System;

namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>What a PC format property is, as flags: the id of the concept's geometry, the kind (WKB) of that geometry.</summary>
    [Flags]
    public enum PCFormatPropertyKind
    {
        None = 0,
        GeometryId = 1,
        GeometryKind = 2
    }
}
