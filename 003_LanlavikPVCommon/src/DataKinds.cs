using System;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Where data comes from: the user's PV domain, the shared (Lanlavik) domain, the database or a dictionary.
    /// </summary>
    [Flags]
    public enum DataKinds
    {
        None = 0,
        PVDatas = 1,
        LanlavikDatas = 2,
        Database = 4,
        Dictionary = 8,
        Synchronized = 16
    }
}
