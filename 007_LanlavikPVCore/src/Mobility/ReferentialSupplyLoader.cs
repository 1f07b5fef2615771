/*
 * Loads the supply referential for a smartphone sync and returns it as three JSON lists. Run first
 * checks the user token and requires a search input of at least three characters. It builds a
 * supply filter and rewrites four supply rights on the shared Functions collection. The supplies
 * are then loaded with those rights, and the varieties of seed supplies are cached in _varieties.
 * Finally the supplies are converted to JSON. The rights must be set before LoadSupplies, which
 * receives Functions, and LoadVarieties must run before ConvertToJsonSeed, which reads the cache.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Mobility.Json;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Supply;
using Lanlavik.Data;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Mobility
{
    using Right = Lanlavik.PV.Common.Mobility.SmartSync.Right;

    /// <summary>
    /// Service de chargement des référentiel produits (utilisé par la syncho smartphone).
    /// A n'utiliser que par la syncho smartphone (utilise l'objet Right Smartphone)
    /// </summary>
    public sealed class ReferentialSupplyLoader : MobileServiceBase<LoadReferentialSuppliesParams, LoadReferentialSuppliesResult>
    {
        /// <summary>
        /// Varieties of the loaded seed supplies, keyed by variety Id and replaced by LoadVarieties
        /// on each Run; ConvertToJsonSeed only reads it.
        /// </summary>
        private Dictionary<Guid, LookupVariety> _varieties;

        /// <summary>
        /// Charger les données de référentiels produits pour la syncho smartphone
        /// </summary>
        /// <param name="param">Parametres de syncho référentiel.</param>
        /// <returns>Les informations de chargement des produits.</returns>
        public override LoadReferentialSuppliesResult Run(LoadReferentialSuppliesParams param)
        {
            // On verifie d'abord la validité du token de l'utilisateur, cela releve de la sécurité.
            AfterTokenAuthentication();

            // On verifie que les paramètres spécifiques sont valides.
            CheckSpecificParameters(param.SpecificParams);

            // Built after CheckSpecificParameters, so FilterValue is always a search text of three
            // or more characters.
            LookupSupplyFilter filter = GetFilter(param);

            // On activent les bons produits sur la session utilisateur.
            // On doit créer les fonctions pour avoir leurs bons droit d'accès.
            SetPhytoRight(param.SpecificParams.PhytoRight);
            SetFertilizerRight(param.SpecificParams.FertiRight);
            SetSeedRight(param.SpecificParams.SeedRight);
            SetOtherSupplyRight(param.SpecificParams.OtherSupplyRight);

            LoadReferentialSuppliesResult result = new LoadReferentialSuppliesResult();
            var service = new LoadSupplyService();
            // Functions carries the rights written by the four Set*Right calls above, so those
            // calls must stay before this load.
            BusinessResult<LookupSupplyCollection> suppliesResults = service.LoadSupplies(filter, Functions, null);
            // A null service result gives a result whose Supplies, Seeds and Fertilizers lists are
            // left unset.
            if (suppliesResults == null)
            {
                return result;
            }

            if (suppliesResults.Value != null)
            {
                // Fills _varieties before ConvertToJsonSeed reads it; swapping these two lines
                // would make the seed conversion use a stale or null dictionary.
                LoadVarieties(suppliesResults.Value);

                result.Supplies = ConvertToJsonSupply(suppliesResults.Value);
                // Seeds and Fertilizers are subsets of Supplies, so a seed supply appears both in
                // Supplies and in Seeds, with the same formatted supply id.
                result.Seeds = ConvertToJsonSeed(suppliesResults.Value.Where(item => item.SupplyCategory == SupplyCategories.Seed));
                result.Fertilizers = ConvertToJsonFertilizer(suppliesResults.Value.Where(item => item.SupplyCategory == SupplyCategories.Fertilizer));
            }

            return result;
        }

        /// <summary>
        /// Collects each distinct SeedVarietyId of seed supplies in a HashSet and loads only those
        /// varieties at DETAIL level. ToDictionary throws an ArgumentException if two loaded
        /// varieties share an Id.
        /// </summary>
        private void LoadVarieties(IList<LookupSupply> supplies)
        {
            var filter = new LookupVarietyFilter();
            filter.LoadingLevel = LoadingLevel.DETAIL;
            filter.DataKinds = DataKinds.All;
            filter.IsUsedSorted = true;
            filter.IdsToLoad = new HashSet<Guid>(supplies.Where(item => item.SupplyCategory == SupplyCategories.Seed).Where(item => item.SeedVarietyId.HasValue).Select(item => item.SeedVarietyId.Value));
            BusinessResult loadResult;
            _varieties = new LoadListService().LoadVarieties(filter, out loadResult).ToDictionary(item => item.Id);
        }

        /// <summary>
        /// Rejects a null, empty or too short search with a BadRequestException carrying P012. For
        /// example "ab" is rejected, while "abc" passes.
        /// </summary>
        private static void CheckSpecificParameters(LoadReferentialSuppliesSpecificParams parameters)
        {
            if (parameters.IncrementalInput.IsNullOrEmpty() || parameters.IncrementalInput.Length < 3)
            {
                throw new BadRequestException(SmartphoneErrorCode.P012);
            }
        }

        private static LookupSupplyFilter GetFilter(LoadReferentialSuppliesParams parameters)
        {
            LookupSupplyFilter filter = new LookupSupplyFilter();

            SupplyKinds supplyKinds = SupplyKinds.None;
            // Each family id is turned into an invariant string, parsed as a SupplyKinds value and
            // OR-ed into the flags, so several ids widen the selection. With no ids the flags stay
            // None.
            foreach (int id in parameters.SpecificParams.FamilyIds)
            {
                supplyKinds |= id.ToString(CultureInfo.InvariantCulture).GetValueOfEnum<SupplyKinds>();
            }

            filter.SupplyKinds = supplyKinds;

            // With no family given, all four categories are requested. When families are given,
            // SupplyCategories keeps the filter default and the kinds do the restricting.
            if (filter.SupplyKinds == SupplyKinds.None)
            {
                // Si aucun filtre n'est envoyé, on charge toutes les types de produits.
                filter.SupplyCategories = SupplyCategories.Phyto | SupplyCategories.Fertilizer | SupplyCategories.Seed | SupplyCategories.Other;
            }

            // Select all unit conversions for supplies.
            filter.UnitConversionMode = UnitConversionMode.All;
            filter.DataKinds = Lanlavik.PV.Common.DataKinds.Approved;
            filter.LoadingLevel = LoadingLevel.ALL;
            filter.FilterValue = parameters.SpecificParams.IncrementalInput;

            filter.DisplayUnapprovedPhytos = false;
            // With FilterContains set, the search text in FilterValue is matched anywhere in the
            // value rather than only at its start.
            filter.FilterContains = true;

            // A null species list leaves BotanicalSpeciesIds at the filter default instead of
            // copying an empty list.
            if (parameters.SpecificParams.BotanicalSpeciesIds != null)
            {
                filter.BotanicalSpeciesIds = new List<int>(parameters.SpecificParams.BotanicalSpeciesIds);
            }

            return filter;
        }

        /// <summary>
        /// Takes function "44" out of Functions, edits it and adds it back. READ and READ_WRITE
        /// both give RW, but only READ_WRITE sets AddFromReferential to 1; for example READ gives
        /// RW with AddFromReferential 0. Modification is always reset to 0.
        /// </summary>
        private void SetPhytoRight(Right right)
        {
            FunctionPV f = (FunctionPV)Functions.GetFunction("44");
            Functions.RemoveFunction(f);
            f.RightType = right == Right.READ_WRITE || right == Right.READ ? RightType.RW : RightType.NO;
            f.AddFromReferential = (short)(right == Right.READ_WRITE ? 1 : 0);
            f.Modification = 0;
            Functions.AddFunction(f);
        }

        /// <summary>
        /// Applies the same rule to function "41". Function "42" is looked up only if present, and
        /// when present it is always set to NO with both flags at 0, whatever the incoming right.
        /// </summary>
        private void SetFertilizerRight(Right right)
        {
            FunctionPV f = (FunctionPV)Functions.GetFunction("41");
            Functions.RemoveFunction(f);
            f.RightType = right == Right.READ_WRITE || right == Right.READ ? RightType.RW : RightType.NO;
            f.AddFromReferential = (short)(right == Right.READ_WRITE ? 1 : 0);
            f.Modification = 0;
            Functions.AddFunction(f);

            if (Functions.ContainFunctionById("42"))
            {
                f = (FunctionPV)Functions.GetFunction("42");
                Functions.RemoveFunction(f);
                f.RightType = RightType.NO;
                f.AddFromReferential = 0;
                f.Modification = 0;
                Functions.AddFunction(f);
            }
        }

        /// <summary>
        /// Applies the same rule to function "43" and, when present, forces function "45" to NO.
        /// </summary>
        private void SetSeedRight(Right right)
        {
            // As in the other Set*Right methods, Modification is reset to zero here.
            FunctionPV f = (FunctionPV)Functions.GetFunction("43");
            Functions.RemoveFunction(f);
            f.RightType = right == Right.READ_WRITE || right == Right.READ ? RightType.RW : RightType.NO;
            f.AddFromReferential = (short)(right == Right.READ_WRITE ? 1 : 0);
            f.Modification = 0;
            Functions.AddFunction(f);

            if (Functions.ContainFunctionById("45"))
            {
                f = (FunctionPV)Functions.GetFunction("45");
                Functions.RemoveFunction(f);
                f.RightType = RightType.NO;
                f.AddFromReferential = 0;
                f.Modification = 0;
                Functions.AddFunction(f);
            }
        }

        /// <summary>
        /// Applies the same rule to function "112" and, when present, forces function "111" to NO.
        /// </summary>
        private void SetOtherSupplyRight(Right right)
        {
            FunctionPV f = (FunctionPV)Functions.GetFunction("112");
            Functions.RemoveFunction(f);
            f.RightType = right == Right.READ_WRITE || right == Right.READ ? RightType.RW : RightType.NO;
            f.AddFromReferential = (short)(right == Right.READ_WRITE ? 1 : 0);
            f.Modification = 0;
            Functions.AddFunction(f);

            if (Functions.ContainFunctionById("111"))
            {
                f = (FunctionPV)Functions.GetFunction("111");
                Functions.RemoveFunction(f);
                f.RightType = RightType.NO;
                f.AddFromReferential = 0;
                f.Modification = 0;
                Functions.AddFunction(f);
            }
        }

        /// <summary>
        /// Formats the supply and unit GUIDs through SyncPCFormatRule and writes SupplyKindId as an
        /// invariant string. IsVisible is true only when the stored value is exactly 1.
        /// </summary>
        private static List<JsonSupply> ConvertToJsonSupply(IEnumerable<LookupSupply> lookupSupplies)
        {
            List<JsonSupply> jsonSupplies = new List<JsonSupply>();

            var formatRule = new SyncPCFormatRule();

            foreach (LookupSupply lookupSupply in lookupSupplies)
            {
                JsonSupply jsonSupply = new JsonSupply
                {
                    Id = formatRule.GetFormatedGuid(lookupSupply.Id),
                    Name = lookupSupply.Name,
                    Code = lookupSupply.Code,
                    FamilyId = lookupSupply.SupplyKindId.ToString(CultureInfo.InvariantCulture),
                    UnitId = formatRule.GetFormatedGuid(lookupSupply.UnitId),
                    IsVisible = lookupSupply.IsVisible == 1
                };

                jsonSupplies.Add(jsonSupply);
            }

            return jsonSupplies;
        }

        private List<JsonSeed> ConvertToJsonSeed(IEnumerable<LookupSupply> lookupSupplies)
        {
            List<JsonSeed> jsonSeeds = new List<JsonSeed>();

            var formatRule = new SyncPCFormatRule();

            foreach (LookupSupply lookupSupply in lookupSupplies)
            {
                // A supply with no variety, or whose variety was not loaded, leaves variety null,
                // and BotanicalSpeciesId then becomes an empty string. SeedOriginId is always
                // null, and DoseSeedNumber is cast to decimal.
                _varieties.TryGetValue(lookupSupply.SeedVarietyId ?? new Guid(), out var variety);
                JsonSeed jsonSeed = new JsonSeed
                {
                    SupplyId = formatRule.GetFormatedGuid(lookupSupply.Id),
                    BotanicalSpeciesId = variety != null ? variety.BotanicalSpecies.Id.ToString(CultureInfo.InvariantCulture) : string.Empty,
                    SeedOriginId = null,
                    DoseGrainCount = (decimal)lookupSupply.DoseSeedNumber
                };

                jsonSeeds.Add(jsonSeed);
            }

            return jsonSeeds;
        }

        private static List<JsonFertilizer> ConvertToJsonFertilizer(IEnumerable<LookupSupply> lookupSupplies)
        {
            List<JsonFertilizer> jsonSeeds = new List<JsonFertilizer>();

            var formatRule = new SyncPCFormatRule();

            foreach (LookupSupply lookupSupply in lookupSupplies)
            {
                // Copies the six nutrient contents from FertilizerComponentDataSet.Description:
                // CaO, K2O, MgO, N, P2O5 and SO3 fill the Ca, K, Mg, N, P and S fields.
                JsonFertilizer jsonSeed = new JsonFertilizer
                {
                    SupplyId = formatRule.GetFormatedGuid(lookupSupply.Id),
                    CaContent = lookupSupply.FertilizerComponentDataSet.Description.CaO,
                    KContent = lookupSupply.FertilizerComponentDataSet.Description.K2O,
                    MgContent = lookupSupply.FertilizerComponentDataSet.Description.MgO,
                    NContent = lookupSupply.FertilizerComponentDataSet.Description.N,
                    PContent = lookupSupply.FertilizerComponentDataSet.Description.P2O5,
                    SContent = lookupSupply.FertilizerComponentDataSet.Description.SO3
                };

                jsonSeeds.Add(jsonSeed);
            }

            return jsonSeeds;
        }
    }
}
