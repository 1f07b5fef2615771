using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>Category of an agricultural surface of the PAC declaration.</summary>
    public enum AgriculturalSurfaceCategory
    {
        Undefined = 0,
        AS = 1,
        DT = 2,
        SPR = 3,
        PP = 4,
        PT = 5
    }
}
