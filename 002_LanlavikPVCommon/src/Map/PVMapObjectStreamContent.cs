using System;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>Which parts of a map object follow in its serialized form (written as a short).</summary>
    [Flags]
    public enum PVMapObjectStreamContent : short
    {
        None = 0,
        Geom = 1,
        GeometryType = 2,
        Bouding = 4,
        Area = 8,
        Label = 16,
        LabelPosition = 32,
        IdApsect = 64,
        SrsId = 128,
        SheetId = 256,
        ObjectBusinessKindId = 512,
        OwnerId = 1024
    }
}
