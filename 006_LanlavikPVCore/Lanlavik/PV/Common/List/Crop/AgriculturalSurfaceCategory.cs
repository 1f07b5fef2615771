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
        PT = 5,
        // The plot input's names, as the PAC rules tell the categories apart: the grass system (its PP conversion
        // editable, as for DT), the annual crops and market gardening (their PP plowing editable, as for AS and SPR).
        GrassSystem = DT,
        Annual = AS,
        MarketGardening = SPR
    }
}
