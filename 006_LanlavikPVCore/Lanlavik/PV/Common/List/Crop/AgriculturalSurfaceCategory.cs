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
        MarketGardening = SPR,
        // The PAC view's names: no category; the grass system managed by years (DT, whose measure target area is kept);
        // the temporary and permanent cultivated surfaces (AS and SPR, whose PP plowing is kept); a border of a producing
        // agricultural field (a category of its own, number chosen).
        None = Undefined,
        GrasslandYearsManaged = DT,
        CultivatedTemporary = AS,
        CultivatedPermanent = SPR,
        BorderOfAProducingAgriculturalField = 6,
        // The grouped plot input's names (008 src/Parcels): numbers past the last.
        MixedForageArea = 7
    }
}
