/*
 * Builds a new SpreadingUnit from an existing one, property by property. Most values are assigned
 * as they are, so any reference-typed property stays shared with the source. The two lists,
 * SPESpreadingSurfaces and DataCharacteristics, are rebuilt from per-item clones.
 */
using Lanlavik.PV.Common.Map.Spreading;
using System.Linq;
using Bs = Lanlavik.PV.Common.Map.Spreading.SpreadingUnit;

namespace Lanlavik.PV.Core.Map.Spreading
{
    public static class SpreadingUnitHelper
    {
        public static Bs Clone(Bs src)
        {
            Bs su = new Bs
                    {
                        CadastralReferences = src.CadastralReferences,
                        CityId = src.CityId,
                        Comment = src.Comment,
                        CulturalPracticeId = src.CulturalPracticeId,
                        FarmId = src.FarmId,
                        Id = src.Id,
                        IsletReference = src.IsletReference,
                        LandLenderId = src.LandLenderId,
                        Name = src.Name,
                        PlanSurface = src.PlanSurface,
                        Surface = src.Surface,
                    };
            // Each surface is cloned into a new list, so later edits to the copy's list leave the
            // source's list unchanged.
            su.SPESpreadingSurfaces = src.SPESpreadingSurfaces.Select(item => item.Clone()).ToList();
            su.MapEditer = src.MapEditer;
            su.MapObjectId = src.MapObjectId;
            su.ObjectBusinessKindId = src.ObjectBusinessKindId;
            su.GrassingGap = src.GrassingGap;
            su.Ability = src.Ability;
            // The ?. operator keeps a null DataCharacteristics null in the copy instead of
            // producing an empty list.
            su.DataCharacteristics = src.DataCharacteristics?.Select(item => item.Clone()).ToList();

            return su;
        }
    }
}
