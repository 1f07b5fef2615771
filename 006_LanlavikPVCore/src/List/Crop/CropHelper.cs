/*
 * Fills a crop's meadow-export and residue nutrient values from referential lookup data, and
 * renumbers growth-stage orders into a dense sequence. ComputeExportCrop builds one dictionary per
 * kind from a LookupFertiCrop, holding an N/P/K triple for every enum member except None. It then
 * walks the crop's existing MeadowExport and Residues entries and writes each value multiplied by
 * a unit's Conversion factor. Entries are updated in place; none are added or removed.
 * CropResiduesValues is the read-only triple passed from the dictionary builders to the setters.
 */
namespace Lanlavik.PV.Core.List.Crop
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.List.Crop;
    using Lanlavik.PV.Common.List.Unit;

    /// <summary>Provides methods managing crop entities</summary>
    public static class CropHelper
    {
        #region  methods

        /// <summary>Calculate the growth stage order after deletion of some growth stages.</summary>
        /// <param name="growthStages">The growth stages.</param>
        public static void CalculateGrowthStageOrderAfterDeletedGrowthStages(GrowthStageCollection growthStages)
        {
            // An empty collection is left as is; a null one throws here because Count is read
            // without a check.
            if (growthStages.Count <= 0)
            {
                return;
            }

            // envOrder holds the new order given to the previous element, so equal original orders
            // end up sharing one new value.
            short envOrder = 0;
            // Sorting first makes the loop see original orders in ascending order, which the
            // greater-than comparison below relies on.
            var sortedGrowthStages = new GrowthStageCollection(
                    growthStages.OrderBy(growthStage => growthStage.Order).ToList());
            // previousOrder keeps the original order of the last group seen; it is read before the
            // first element is reset to 0 so that the first element starts the first group.
            short previousOrder = sortedGrowthStages.First().Order;
            if (sortedGrowthStages.First().Order != 0)
            {
                sortedGrowthStages.First().Order = 0;
            }

            // Example: original orders 2, 5, 5, 7 become 0, 1, 1, 2; the first is reset to 0, each
            // strictly higher original order gets the previous new order plus one, and a tie
            // reuses it.
            foreach (var env in sortedGrowthStages)
            {
                if (env.Order > previousOrder)
                {
                    previousOrder = env.Order;
                    env.Order = (short)(envOrder + 1);
                }
                else
                {
                    // Reached for the first element, whose reset 0 is not above its original order
                    // when that was 0 or more, and for every element tied with the one before.
                    env.Order = envOrder;
                }

                envOrder = env.Order;
            }
        }

        /// <summary>
        /// Computes the export crop
        /// </summary>
        /// <param name="crop">The crop</param>
        /// <param name="lookupFertiCrop">The lookup crop</param>
        /// <param name="lookupUnit">The lookup unit</param>
        /// <param name="residueUnit">The residue unit</param>
        /// <returns>The computed Crop Export</returns>
        public static CropExport ComputeExportCrop(
            Crop crop,
            LookupFertiCrop lookupFertiCrop,
            LookupUnit lookupUnit,
            LookupUnit residueUnit)
        {
            // Without referential or unit data nothing is computed and the crop's export is
            // returned unchanged; a null crop is not checked and throws.
            if (lookupFertiCrop == null)
            {
                return crop.CropExport;
            }

            if (lookupUnit == null)
            {
                return crop.CropExport;
            }

            // meadow
            if ((crop.CropExport != null) && (crop.CropExport.MeadowExports != null) && crop.CropExport.MeadowExports.Any())
            {
                // The dictionary holds every non-None destination, so the indexer in
                // SetMeadowExport can only miss for None, which that method returns on first.
                var setMeadowExports = GetMeadowExportsFromReferential(lookupFertiCrop);

                foreach (var cropExport in crop.CropExport.MeadowExports)
                {
                    SetMeadowExport(cropExport, setMeadowExports, lookupUnit);
                }
            }

            // Residues
            if ((crop.CropExport != null) && (crop.CropExport.Residues != null) && crop.CropExport.Residues.Any())
            {
                // Built only when the crop has residue entries, with one entry for each non-None
                // residue kind.
                var cropResidues = GetResiduesFromReferential(lookupFertiCrop);

                foreach (var cropExport in crop.CropExport.Residues)
                {
                    SetResidues(cropExport, cropResidues, lookupUnit, residueUnit);
                }
            }

            // The same CropExport instance is returned, now carrying the computed values, or null
            // if the crop had none.
            return crop.CropExport;
        }

        /// <summary>
        /// Writes into one residue entry: the main-product fields depend on the entry's residue
        /// kind and use lookupUnit, while the residue N/P/K fields come from the
        /// ResiduesMainStemAndLeaves triple scaled by residueUnit.
        /// </summary>
        private static void SetResidues(Residues residues, Dictionary<CropResidues, CropResiduesValues> residueValues, LookupUnit lookupUnit, LookupUnit residueUnit)
        {
            // CropResidueId is parsed into the enum; kinds other than the two tested below leave
            // ResiduesValue and the main-product fields untouched.
            var residueId = Lanlavik.Data.EnumHelper.GetValueOfEnum<CropResidues>(residues.CropResidueId);

            // A null referential value stays null after the multiplication; for example an N value
            // of 12 with a Conversion of 0.5 gives 6.
            if (residueId == CropResidues.Exported)
            {
                residues.ResiduesValue = residueValues[residueId]?.ResidueNValue * lookupUnit.Conversion;
            }
            else if (residueId == CropResidues.ExportedMainStemProduct)
            {
                residues.MainProductNExportValue = residueValues[residueId]?.ResidueNValue * lookupUnit.Conversion;
                residues.MainProductPExportValue = residueValues[residueId]?.ResiduePValue * lookupUnit.Conversion;
                residues.MainProductKExportValue = residueValues[residueId]?.ResidueKValue * lookupUnit.Conversion;
            }

            // Any kind but None, including Exported, also gets the residue N/P/K values; without a
            // residueUnit these fields keep whatever they held before.
            if (residueId != CropResidues.None &&
                residueUnit != null)
            {
                residues.ResiduesNExportValue = residueValues[CropResidues.ResiduesMainStemAndLeaves]?.ResidueNValue * residueUnit.Conversion;
                residues.ResiduesPExportValue = residueValues[CropResidues.ResiduesMainStemAndLeaves]?.ResiduePValue * residueUnit.Conversion;
                residues.ResiduesKExportValue = residueValues[CropResidues.ResiduesMainStemAndLeaves]?.ResidueKValue * residueUnit.Conversion;
            }
        }

        /// <summary>
        /// Writes the N, P and K export values of one meadow entry from the triple matching its
        /// destination, scaled by lookupUnit.Conversion.
        /// </summary>
        private static void SetMeadowExport(MeadowExport meadowExport, Dictionary<CropDestination, CropResiduesValues> meadowExports, LookupUnit lookupUnit)
        {
            // The numeric id is turned into invariant text so the enum parse does not depend on
            // the current culture's number format.
            var meadowExportId = Lanlavik.Data.EnumHelper.GetValueOfEnum<CropDestination>(meadowExport.CropDestinationId.ToString(CultureInfo.InvariantCulture));

            // None has no entry in the dictionary, so returning here avoids a KeyNotFoundException
            // and leaves the entry's values as they were.
            if (meadowExportId == CropDestination.None)
            {
                return;
            }

            // A null nutrient value in the triple makes the product null rather than throwing, so
            // missing referential data clears the field.
            meadowExport.MeadowExportNValue = (meadowExports[meadowExportId])?.ResidueNValue * lookupUnit.Conversion;
            meadowExport.MeadowExportPValue = (meadowExports[meadowExportId])?.ResiduePValue * lookupUnit.Conversion;
            meadowExport.MeadowExportKValue = (meadowExports[meadowExportId])?.ResidueKValue * lookupUnit.Conversion;
        }

        /// <summary>
        /// Gets the <see cref="LookupFertiCrop" /> for meadow exports
        /// </summary>
        /// <param name="lookupFertiCrop">the ferticrop containing referential values</param>
        /// <returns>A dictionary of meadow exports</returns>
        public static Dictionary<CropDestination, CropResiduesValues> GetMeadowExportsFromReferential(LookupFertiCrop lookupFertiCrop)
        {
            var cropExportValues = new Dictionary<CropDestination, CropResiduesValues>();

            // Every enum member except None gets an entry, so callers can index by any other
            // destination.
            foreach (var destination in (CropDestination[])Enum.GetValues(typeof(CropDestination)))
            {
                if (destination != CropDestination.None)
                {
                    decimal? nitro = null;
                    decimal? phospho = null;
                    decimal? potasse = null;

                    // With no lookup, or for a destination the switch does not list, the entry
                    // still exists with all three values null, which makes the scaled results null
                    // as well.
                    if (lookupFertiCrop != null)
                    {
                        switch (destination)
                        {
                            case CropDestination.ExploitationByIntensiveGrazing:
                                nitro = lookupFertiCrop.IntensiveGrazedExportN;
                                phospho = lookupFertiCrop.IntensiveGrazedExportP;
                                potasse = lookupFertiCrop.IntensiveGrazedExportK;
                                break;
                            case CropDestination.ExploitationByGrazing:
                                nitro = lookupFertiCrop.GrazedExportN;
                                phospho = lookupFertiCrop.GrazedExportP;
                                potasse = lookupFertiCrop.GrazedExportK;
                                break;
                            case CropDestination.ExploitationInSilage:
                                nitro = lookupFertiCrop.EnsiledExportN;
                                phospho = lookupFertiCrop.EnsiledExportP;
                                potasse = lookupFertiCrop.EnsiledExportK;
                                break;
                            case CropDestination.ExploitationInHay:
                                nitro = lookupFertiCrop.BeribbonedExportN;
                                phospho = lookupFertiCrop.BeribbonedExportP;
                                potasse = lookupFertiCrop.BeribbonedExportK;
                                break;
                            case CropDestination.ExploitationByMowing:
                                nitro = lookupFertiCrop.MownExportN;
                                phospho = lookupFertiCrop.MownExportP;
                                potasse = lookupFertiCrop.MownExportK;
                                break;
                            case CropDestination.ExploitationByLateMowing:
                                nitro = lookupFertiCrop.LateMownExportN;
                                phospho = lookupFertiCrop.LateMownExportP;
                                potasse = lookupFertiCrop.LateMownExportK;
                                break;
                            case CropDestination.ExploitationByGrazedAndMowing:
                                nitro = lookupFertiCrop.GrazedAndMownExportN;
                                phospho = lookupFertiCrop.GrazedAndMownExportP;
                                potasse = lookupFertiCrop.GrazedAndMownExportK;
                                break;
                            case CropDestination.ExploitationByGreenMowing:
                                nitro = lookupFertiCrop.GreenCutExportN;
                                phospho = lookupFertiCrop.GreenCutExportP;
                                potasse = lookupFertiCrop.GreenCutExportK;
                                break;
                        }
                    }

                    cropExportValues.Add(destination, new CropResiduesValues(nitro, phospho, potasse));
                }
            }

            return cropExportValues;
        }

        /// <summary>
        /// Gets the <see cref="LookupFertiCrop" /> for residues
        /// </summary>
        /// <param name="lookupFertiCrop">The lookup for fertiCrop containing referential values</param>
        /// <returns>A dictionary of residues</returns>
        public static Dictionary<CropResidues, CropResiduesValues> GetResiduesFromReferential(LookupFertiCrop lookupFertiCrop)
        {
            var cropResidues = new Dictionary<CropResidues, CropResiduesValues>();

            // Same pattern as for meadow exports: one entry per non-None kind, with all-null
            // values when the lookup is null or the kind is not listed.
            foreach (var residues in (CropResidues[])Enum.GetValues(typeof(CropResidues)))
            {
                if (residues != CropResidues.None)
                {
                    decimal? nitro = null;
                    decimal? phospho = null;
                    decimal? potasse = null;

                    if (lookupFertiCrop != null)
                    {
                        switch (residues)
                        {
                            case CropResidues.Exported:
                                nitro = lookupFertiCrop.ExportedResiduesN;
                                phospho = lookupFertiCrop.ExportedResiduesP;
                                potasse = lookupFertiCrop.ExportedResiduesK;
                                break;
                            // This kind reads the BuriedOrBurnedResidues fields and the next one
                            // reads the ExportedStraws fields; SetResidues uses the first for
                            // main-product values and the second for the residue values of every
                            // non-None entry.
                            case CropResidues.ExportedMainStemProduct:
                                nitro = lookupFertiCrop.BuriedOrBurnedResiduesN;
                                phospho = lookupFertiCrop.BuriedOrBurnedResiduesP;
                                potasse = lookupFertiCrop.BuriedOrBurnedResiduesK;
                                break;
                            case CropResidues.ResiduesMainStemAndLeaves:
                                nitro = lookupFertiCrop.ExportedStrawsN;
                                phospho = lookupFertiCrop.ExportedStrawsP;
                                potasse = lookupFertiCrop.ExportedStrawsK;
                                break;
                        }
                    }

                    cropResidues.Add(residues, new CropResiduesValues(nitro, phospho, potasse));
                }
            }

            return cropResidues;
        }

        #endregion  methods

        /// <summary>
        /// Description of CropResiduesValues.
        /// </summary>
        public class CropResiduesValues
        {
            /// <summary>
            /// Gets the Residues N's value
            /// </summary>
            public decimal? ResidueNValue { get; private set; }

            /// <summary>
            /// Gets the Residues P's value
            /// </summary>
            public decimal? ResiduePValue { get; private set; }

            /// <summary>
            /// Gets the Residues K's value
            /// </summary>
            public decimal? ResidueKValue { get; private set; }

            /// <summary>
            /// Creates a new instance of the <see cref="CropResiduesValues" /> class.
            /// </summary>
            /// <param name="residueNValue">The nitro residue value</param>
            /// <param name="residuePValue">The phospho residue value</param>
            /// <param name="residueKValue">The potasse residue value</param>
            public CropResiduesValues(decimal? residueNValue, decimal? residuePValue, decimal? residueKValue)
            {
                // Values are only set here; the private setters keep an instance fixed after
                // construction.
                this.ResidueNValue = residueNValue;
                this.ResiduePValue = residuePValue;
                this.ResidueKValue = residueKValue;
            }
        }
    }
}
