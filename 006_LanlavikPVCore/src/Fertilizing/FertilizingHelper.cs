/*
 * Static helpers for the fertilizing code: they map fertilizer elements to code strings and bit
 * flags, and they gather a plot's crop ids for a chosen set of crop levels. They also pick which
 * fertilizer list-data kinds a nitrogen method code needs, and they work out the harvest year from
 * the current UTC date. None of the methods keeps state, and none has to be called before another.
 * GetCropsIds uses two private helpers: GetPlotCropLevels gives the fixed order of crop levels,
 * and GetId reads the id for each level from the plot description.
 */
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Lanlavik.PV.Core.Fertilizing
{
    public static class FertilizingHelper
    {
        /// <summary>
        /// Turns a single element into its code string. Mg gives upper-case "MG", while Ca keeps
        /// its mixed case, so callers must compare against these exact strings. A value with no
        /// case, including a combination of several flags, throws NotImplementedException.
        /// </summary>
        public static string GetFertiElementCode(FertiElements fertiElement)
        {
            switch (fertiElement)
            {
                case FertiElements.N:
                    return "N";
                case FertiElements.P:
                    return "P";
                case FertiElements.K:
                    return "K";
                case FertiElements.Mg:
                    return "MG";
                case FertiElements.S:
                    return "S";
                case FertiElements.Ca:
                    return "Ca";
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Goes through the levels in GetPlotCropLevels order and keeps those whose flags are all
        /// set in infoLevels. It reads each kept level's id, turns a null id into Guid.Empty, and
        /// then drops any id that IsNullOrEmpty reports. Duplicate ids are kept, so a crop found at
        /// two levels is returned twice. The query is lazy: item is only read when the result is
        /// enumerated, and it is read again on each enumeration.
        /// </summary>
        public static IEnumerable<Guid> GetCropsIds(FertiPlotDescription item, PlotCropInfoLevels infoLevels)
        {
            return GetPlotCropLevels().Where(l => infoLevels.HasFlag(l)).Select(l => GetId(item, l) ?? Guid.Empty).Where(id => !id.IsNullOrEmpty());
        }

        /// <summary>
        /// Every level that GetPlotCropLevels yields has a case here, so the throwing default is
        /// never reached through GetCropsIds.
        /// </summary>
        private static Guid? GetId(FertiPlotDescription item, PlotCropInfoLevels level)
        {
            switch (level)
            {
                case PlotCropInfoLevels.Current:
                    return item.CropId;
                case PlotCropInfoLevels.Previous:
                    return item.PreviousCropId;
                case PlotCropInfoLevels.Penultimate:
                    return item.PenultimateCropId;
                case PlotCropInfoLevels.Undersown:
                    return item.UndersownCropId;
                case PlotCropInfoLevels.UndersownPrevious:
                    return item.PreviousUndersownCropId;
                case PlotCropInfoLevels.Next:
                    return item.NextCropId;
                case PlotCropInfoLevels.NextNext:
                    return item.PostNextCropId;
                case PlotCropInfoLevels.NextUndersown:
                    return item.NextUndersownCropId;
                // Plot reads PlotCropId, a separate property from the Current level's CropId.
                case PlotCropInfoLevels.Plot:
                    return item.PlotCropId;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// This order decides the order of the ids that GetCropsIds returns. A new level needs both
        /// an entry here and a case in GetId, or GetCropsIds will never return its id.
        /// </summary>
        private static IEnumerable<PlotCropInfoLevels> GetPlotCropLevels()
        {
            yield return PlotCropInfoLevels.Current;
            yield return PlotCropInfoLevels.Previous;
            yield return PlotCropInfoLevels.Penultimate;
            yield return PlotCropInfoLevels.Undersown;
            yield return PlotCropInfoLevels.UndersownPrevious;
            yield return PlotCropInfoLevels.Next;
            yield return PlotCropInfoLevels.NextNext;
            yield return PlotCropInfoLevels.NextUndersown;
            yield return PlotCropInfoLevels.Plot;
        }

        /// <summary>
        /// Runs the method predicates in order and returns the list for the first one that matches.
        /// A code that passes more than one check gets only the earlier list. Each call builds a
        /// new list, so a caller may change the result freely. A code that matches no check gets an
        /// empty list, not null.
        /// </summary>
        public static List<FertiListDataKind> GetFertiListDataKindsForNMethod(string methodCode)
        {
            // These three method families share one list of 14 kinds.
            if (FertiMethodRule.IsNFMethod(methodCode) || FertiMethodRule.IsBretMethod(methodCode) || FertiMethodRule.IsHNormandieMethod(methodCode))
            {
                return new List<FertiListDataKind>
                {
                    FertiListDataKind.Objective,
                    FertiListDataKind.Microbiology,
                    FertiListDataKind.Nitrogen,
                    FertiListDataKind.NitateStockLevel,
                    FertiListDataKind.NitratesNForWater,
                    FertiListDataKind.Mineralization,
                    FertiListDataKind.PrecedentCoefficient,
                    FertiListDataKind.Legumes,
                    FertiListDataKind.SoilMoistureType,
                    FertiListDataKind.SoilMoistType,
                    FertiListDataKind.Interculter,
                    FertiListDataKind.NitrateStockLevelAguile,
                    FertiListDataKind.NitrateStockLevelPromethee,
                    FertiListDataKind.AdditionalAbsorptionCoefficient,
                };
            }

            // Unlike the first list, this one has no Microbiology or Legumes, and it adds the
            // amendment, water-obtaining and pluviometry kinds.
            if (FertiMethodRule.IsCAPSWMethod(methodCode))
            {
                return new List<FertiListDataKind>
                {
                    FertiListDataKind.Objective,
                    FertiListDataKind.Nitrogen,
                    FertiListDataKind.Mineralization,
                    FertiListDataKind.PrecedentCoefficient,
                    FertiListDataKind.IsLowNitrogen,
                    FertiListDataKind.NitrogenAmendments,
                    FertiListDataKind.NitrogenAmendmentsType,
                    FertiListDataKind.NitratesNForWater,
                    FertiListDataKind.ObtainingWater,
                    FertiListDataKind.Pluviometry,
                    FertiListDataKind.Interculter,
                    FertiListDataKind.NitrateStockLevelPromethee,
                };
            }

            if (FertiMethodRule.IsMSWMethod(methodCode))
            {
                return new List<FertiListDataKind>
                {
                    FertiListDataKind.Nitrogen,
                    FertiListDataKind.PrecedentCoefficient,
                    FertiListDataKind.PrecedentCoefficientType,
                    FertiListDataKind.NitratesNForWater,
                    FertiListDataKind.Mineralization,
                    FertiListDataKind.NitrogenAmendmentsType,
                };
            }

            // Every prairie code gets these six base kinds. The four sub-method checks after it
            // are independent ifs, not else-ifs, so a code that passes several of them gets each
            // matching extra kind appended, in the order of the checks.
            if (FertiMethodRule.IsCAUPrairieMethod(methodCode))
            {
                var fertiDataKinds = new List<FertiListDataKind>
                {
                    FertiListDataKind.MineralizationPrairie,
                    FertiListDataKind.PrecedentCoefficientType,
                    FertiListDataKind.NitrogenPrairie,
                    FertiListDataKind.MineralizationTypePrairie,
                    FertiListDataKind.NitratesNForWater,
                    FertiListDataKind.Mineralization
                };

                if (FertiMethodRule.IsCAUPrairieCERMethod(methodCode))
                {
                    fertiDataKinds.Add(FertiListDataKind.CapSummerCropCER);
                }

                if (FertiMethodRule.IsCAUPrairieGEMethod(methodCode))
                {
                    fertiDataKinds.Add(FertiListDataKind.HighGE);
                }

                if (FertiMethodRule.IsCAUPrairieLorMethod(methodCode))
                {
                    fertiDataKinds.Add(FertiListDataKind.ProteinCorn);
                }

                if (FertiMethodRule.IsCAUPrairieMCMethod(methodCode))
                {
                    fertiDataKinds.Add(FertiListDataKind.MaizeCroppingFam);
                }

                return fertiDataKinds;
            }

            // The longest list here, with 17 kinds, including the documentary dose, ignored-crop
            // and export kinds.
            if (FertiMethodRule.IsGBRETGCMethod(methodCode))
            {
                return new List<FertiListDataKind>
                {
                    FertiListDataKind.Nitrogen,
                    FertiListDataKind.NitratesNForWater,
                    FertiListDataKind.Mineralization,
                    FertiListDataKind.PrecedentCoefficient,
                    FertiListDataKind.Legumes,
                    FertiListDataKind.Interculter,
                    FertiListDataKind.NitrateStockLevelAguile,
                    FertiListDataKind.NitrateStockLevelPromethee,
                    FertiListDataKind.MineralizationType,
                    FertiListDataKind.RiskPeriodNitrogenJuliApril,
                    FertiListDataKind.CultureIgnorer,
                    FertiListDataKind.NitrogenPourriture,
                    FertiListDataKind.DoseDocumentaire,
                    FertiListDataKind.NitateStockLevel,
                    FertiListDataKind.Objective,
                    FertiListDataKind.ReformaCode,
                    FertiListDataKind.ExportVegetableCrop,
                };
            }

            if (FertiMethodRule.IsGBRETPrairieMethod(methodCode))
            {
                return new List<FertiListDataKind>
                {
                    FertiListDataKind.Nitrogen,
                    FertiListDataKind.MineralizationType,
                    FertiListDataKind.HumiditySoil,
                    FertiListDataKind.PrairieVacheLaitiere,
                    FertiListDataKind.Legumes,
                    FertiListDataKind.PrairieViande,
                    FertiListDataKind.ReformaCode
                };
            }

            // This check comes before the general IsForfaitaireMethod check, so a code that passes
            // both gets this eight-kind list rather than the single SoilMoistureType.
            if (FertiMethodRule.IsGBRETForfaitaireMethod(methodCode))
            {
                return new List<FertiListDataKind>
                {
                    FertiListDataKind.DoseDocumentaire,
                    FertiListDataKind.SoilMoistureType,
                    FertiListDataKind.CultureIgnorer,
                    FertiListDataKind.Nitrogen,
                    FertiListDataKind.NitratesNForWater,
                    FertiListDataKind.Mineralization,
                    FertiListDataKind.ReformaCode,
                    FertiListDataKind.Development
                };
            }

            if (FertiMethodRule.IsGBRETLegIndustMethod(methodCode))
            {
                return new List<FertiListDataKind>
                {
                    FertiListDataKind.Importplantationgenest,
                    FertiListDataKind.Nitrogen,
                    FertiListDataKind.NitratesNForWater,
                    FertiListDataKind.Mineralization,
                    FertiListDataKind.MineralizationType,
                    FertiListDataKind.ReformaCode
                };
            }

            // The same as the first list, except that Legumes is left out and UnitProduction is
            // added, so it also has 14 kinds.
            if (FertiMethodRule.IsLORMethod(methodCode))
            {
                return new List<FertiListDataKind>
                {
                    FertiListDataKind.Objective,
                    FertiListDataKind.Microbiology,
                    FertiListDataKind.Nitrogen,
                    FertiListDataKind.NitateStockLevel,
                    FertiListDataKind.NitratesNForWater,
                    FertiListDataKind.Mineralization,
                    FertiListDataKind.PrecedentCoefficient,
                    FertiListDataKind.SoilMoistureType,
                    FertiListDataKind.SoilMoistType,
                    FertiListDataKind.Interculter,
                    FertiListDataKind.NitrateStockLevelAguile,
                    FertiListDataKind.UnitProduction,
                    FertiListDataKind.NitrateStockLevelPromethee,
                    FertiListDataKind.AdditionalAbsorptionCoefficient,
                };
            }

            // The same as the first list without AdditionalAbsorptionCoefficient, so it has 13
            // kinds.
            if (FertiMethodRule.IsMRAMethod(methodCode))
            {
                return new List<FertiListDataKind>
                {
                    FertiListDataKind.Objective,
                    FertiListDataKind.Microbiology,
                    FertiListDataKind.Nitrogen,
                    FertiListDataKind.NitateStockLevel,
                    FertiListDataKind.NitratesNForWater,
                    FertiListDataKind.Mineralization,
                    FertiListDataKind.PrecedentCoefficient,
                    FertiListDataKind.Legumes,
                    FertiListDataKind.SoilMoistureType,
                    FertiListDataKind.SoilMoistType,
                    FertiListDataKind.Interculter,
                    FertiListDataKind.NitrateStockLevelAguile,
                    FertiListDataKind.NitrateStockLevelPromethee,
                };
            }

            if (FertiMethodRule.IsPCNMethod(methodCode))
            {
                return new List<FertiListDataKind>
                {
                    FertiListDataKind.LowNinput,
                    FertiListDataKind.NitratesNForWater,
                    FertiListDataKind.Mineralization,
                    FertiListDataKind.Objective,
                    FertiListDataKind.NitateStockLevel,
                    FertiListDataKind.SoilMoistureType,
                    FertiListDataKind.Nitrogen,
                    FertiListDataKind.NitrateStockLevelPromethee,
                    FertiListDataKind.AdditionalAbsorptionCoefficient,
                };
            }

            if (FertiMethodRule.IsGBRETDerobeeMethod(methodCode))
            {
                return new List<FertiListDataKind>
                {
                    FertiListDataKind.HumiditySoil,
                    FertiListDataKind.PredecessorDerobee,
                    FertiListDataKind.ReformaCode,
                    FertiListDataKind.PrairieVacheLaitierNPerdu
                };
            }

            // Reached only when every check above has failed for this code.
            if (FertiMethodRule.IsForfaitaireMethod(methodCode))
            {
                return new List<FertiListDataKind>
                {
                    FertiListDataKind.SoilMoistureType
                };
            }

            return new List<FertiListDataKind>();
        }

        /// <summary>
        /// Yields the six single elements in the same order as the cases of GetFertiElementCode, so
        /// each yielded value can be passed to it without throwing.
        /// </summary>
        public static IEnumerable<FertiElements> GetAllFertiElements()
        {
            yield return FertiElements.N;
            yield return FertiElements.P;
            yield return FertiElements.K;
            yield return FertiElements.Mg;
            yield return FertiElements.S;
            yield return FertiElements.Ca;
        }

        /// <summary>
        /// Combines the same six elements as GetAllFertiElements with bitwise OR into one flags
        /// value. Both methods need to be changed together when an element is added.
        /// </summary>
        public static FertiElements GetAllFertiElementsInOne()
        {
            return
                FertiElements.N
                    | FertiElements.P
                    | FertiElements.K
                    | FertiElements.Mg
                    | FertiElements.S
                    | FertiElements.Ca;
        }

        /// <summary>
        /// Maps a one-based stored value to a single bit: dbvalue 1 gives 1, and dbvalue 3 gives 1
        /// &lt;&lt; 2 = 4. The value is not checked. Because C# masks an int shift count to its low
        /// five bits, dbvalue 0 gives 1 &lt;&lt; 31, which is int.MinValue, and dbvalue 33 wraps
        /// round to 1. The cast succeeds even when no named member has the result.
        /// </summary>
        public static FertiElements GetFertiElements(int dbvalue)
        {
            return (FertiElements)(1 << (dbvalue - 1));
        }

        /// <summary>
        /// Adding four months to today's UTC date means any day from September onward gives the
        /// next calendar year, and any day through August gives the current one. AddMonths clamps
        /// the day to the end of the month, so the last day of August becomes the last day of
        /// December and stays in the same year. Around midnight the UTC date can differ from the
        /// local date.
        /// </summary>
        public static int GetCurrentHarvestYear()
        {
            return DateTime.UtcNow.Date.AddMonths(4).Year;
        }

    }
}
