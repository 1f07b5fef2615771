using System;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// The commercial modules a client acquired (flags).
    /// </summary>
    [Flags]
    public enum CommercialModuleKinds
    {
        None = 0,
        Core = 1,
        MAP = 2,
        SPREADPLAN = 4,
        MUSER = 8,
        MFARM = 16,
        MCOMP = 32,
        MAINTEQUIP = 64,
        EXTINPUT = 128
    }
}
