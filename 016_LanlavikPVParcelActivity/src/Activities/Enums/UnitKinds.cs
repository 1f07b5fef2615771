using System;

namespace Lanlavik.PV.ParcelActivity.Activities.Enums;

/// <summary>
/// Each kind is its own bit; None (1) is a separate flag from Undefined (0).
/// </summary>
[Flags]
    public enum UnitKinds
    {
        Undefined = 0,

        None = 1,

        Weight = 2,

        Volume = 4,

        Surface = 8,

        Unit = 16,

        Length = 32,

        Ratio = 64,

        WRatio = 128,

        Meq = 256,

        Kg = 512
    }
