/*
 * Declares the read-only lookup contract that feeds lists and pickers: varieties, operations,
 * harvest years, crops, targets, units, soil kinds, botanical species and many reference kinds.
 * Two result conventions are mixed: older loaders return the collection with an out
 * BusinessResult, and newer ones wrap it in BusinessResult<T>. A few methods accept a Connect so
 * they can run on a connection the caller already holds, and three getters resolve single items
 * through caller-owned dictionaries.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Settings;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Data.Common;
using Lanlavik;
using Lanlavik.Data.SqlClient;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Common.List.Rootstock;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.List.Burrying;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Common.List;
using System.Data.SqlTypes;
using System.Linq;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Common.List.TreatmentKind;
using Lanlavik.PV.Core.List.AnimalCategory;
using Lanlavik.PV.Core.List.TreatmentKind;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Economic.OtherCreditCost;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.List.Motivation;
using System.Runtime.CompilerServices;
using Lanlavik.PV.Core.List.Motivation;
using System.Globalization;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Printing.Report;
using System.Diagnostics;
using System.Transactions;
using Lanlavik.Data.Internal;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Claim;
using Lanlavik.PV.Common.List.ZNT;
using Lanlavik.PV.Common.Resources;
using Lanlavik.PV.Common.Wanaka;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.List.Device;
using Lanlavik.PV.Common.Wanaka.Device;
using Lanlavik.PV.Core.Wanaka;
using Lanlavik.PV.Core.Fertilizing;
using System.Text;

namespace Lanlavik.PV.Core.List
{
    /// <summary>
    /// Contrat du service LoadListService
    /// </summary>
    public interface ILoadListService
    {
        /// <summary>
        /// Shows the older shape, where a typed filter goes in, the lookup collection is the return
        /// value and the outcome is only visible through the out businessResult.
        /// </summary>
        LookupVarietyCollection LoadVarieties(LookupVarietyFilter lookupVarietyFilter, out BusinessResult businessResult);

        LookupOperationCollection LoadOperations(LookupOperationFilter lookupOperationFilter, out BusinessResult businessResult);

        Common.List.HarvestYear.LookupHarvestYearCollection LoadHarvestYears(Common.List.HarvestYear.LookupHarvestYearFilter lookupHarvestYearFilter, out BusinessResult businessResult);

        LookupHarvestYearCollection GetAvailableLookupHarvestYears(Common.List.HarvestYear.AvailableLookupHarvestYearFilter parameters, out BusinessResult businessResult);

        LookupBurryingModeCollection LoadBurryingModes(LookupBurryingModeFilter lookupBurryingModeFilter, out BusinessResult businessResult);

        LookupBurryingDelayCollection LoadBurryingDelays(LookupBurryingDelayFilter lookupBurryingDelayFilter, out BusinessResult businessResult);

        /// <summary>
        /// Shows the newer shape, where the collection is wrapped in BusinessResult&lt;T&gt; and
        /// nothing is returned through out parameters; many later loaders follow it.
        /// </summary>
        BusinessResult<LookupRootstockCollection> LoadRootstocks(LookupRootstockFilter lookupRootstockFilter);

        LookupOFAGCropCollection LoadOFAGCrops(LookupOFAGCropFilter lookupOFAGCropFilter, out BusinessResult businessResult);

        LookupNormCropCollection LoadNormCrops(LookupNormCropFilter lookupNormCropFilter, out BusinessResult businessResult);

        /// <summary>
        /// This method and LoadActionSupplyTargets take the same filter type but are separate entry
        /// points, so callers pick by method rather than by filter content.
        /// </summary>
        LookupActionSupplyTargetCollection LoadActionSupplyTargetsFromIds(LookupActionSupplyTargetFilter lookupTargetFilter, out BusinessResult businessResult);

        /// <summary>
        /// Takes no filter at all, so it returns whatever set the service loads, with the outcome
        /// in the out parameter.
        /// </summary>
        LookupActionSupplyTargetCollection LoadUnapprouvedActionSupplyTargets(out BusinessResult businessResult);

        BusinessResult<LookupOperationCostKindCollection> LoadOperationCostKinds();

        BusinessResult<LookupOtherCreditCostKindCollection> LoadOtherCreditCostKinds(LookupOtherCreditCostKindFilter filter);

        BusinessResult<LookupRegionalOfficeKindCollection> LoadRegionalOfficeKind(LookupRegionalOfficeKindFilter filter);

        BusinessResult<LookupIrrigationClassKindCollection> LoadIrrigationClassKind(LookupIrrigationClassKindFilter filter);

        BusinessResult<LookupProductionKindCollection> LoadProductionKind(LookupProductionKindFilter filter);

        BusinessResult<LookupVarietyOutletCollection> LoadVarietyOutlets(Common.List.Crop.LookupVarietyOutletFilter filter);

        BusinessResult<LookupFarmstarVarietyCollection> LoadFarmstarVarieties(Common.List.Crop.LookupFarmstarVarietyFilter filter);

        /// <summary>
        /// Marked with a nullable return, as are LoadMotivations and
        /// LoadBotanicalSpeciesFromBotanicalSpeciesId, so callers must check for null before using
        /// the result, in addition to checking businessResult.
        /// </summary>
        LookupComputedRightCollection? LoadComputedRights(LookupComputedRightFilter lookupComputedRightFilter, out BusinessResult businessResult);

        LookupMotivationCollection? LoadMotivations(LookupMotivationFilter lookupMotivationFilter, out BusinessResult businessResult);

        /// <summary>
        /// Besides the filter it takes a Connect, so the load can run on the caller's connection;
        /// it returns a single BotanicalSpecies rather than a collection.
        /// </summary>
        BotanicalSpecies? LoadBotanicalSpeciesFromBotanicalSpeciesId(BotanicalSpeciesFilter botanicalSpeciesFilter, Connect connect, out BusinessResult businessResult);

        LookupAnimalCategoryKindCollection LoadAnimalCategoryKinds(LookupAnimalCategoryKindFilter lookupAnimalCategoryKindFilter, out BusinessResult businessResult);

        LookupLivestockKindCollection LoadLivestockKinds(LookupLivestockKindFilter lookupLivestockKindFilter, out BusinessResult businessResult);

        LookupAnimalCategoryCollection LoadAnimalCategories(LookupAnimalCategoryFilter lookupAnimalCategoryFilter, out BusinessResult businessResult);

        /// <summary>
        /// The crop loader also requires a Connect, and the parameter has no default value, so
        /// every call must supply one.
        /// </summary>
        LookupCropCollection LoadCrops(Lanlavik.PV.Common.List.Crop.LookupCropFilter lookupCropFilter, Connect connect, out Lanlavik.Data.BusinessResult businessResult);

        /// <summary>
        /// The three single-item getters share a shape. The caller passes a dictionary it owns,
        /// keyed by Guid for crops and targets and by int for botanical species, so the same
        /// dictionary can be reused across repeated calls. businessResult is an ordinary parameter
        /// rather than out, so the caller supplies the instance; only GetCrop also takes a
        /// connection.
        /// </summary>
        LookupCrop GetCrop(Guid cropId, Dictionary<Guid, LookupCrop> memorizedCrops, Progiciel.Data.Connect connect, BusinessResult businessResult);

        LookupTarget GetTarget(Guid targetId, Dictionary<Guid, LookupTarget> memorizedTargets, BusinessResult businessResult);

        LookupBotanicalSpecies GetBotanicalSpecies(int botanicalSpeciesId, Dictionary<int, LookupBotanicalSpecies> memorizedBotanicalSpecies, BusinessResult businessResult);

        BusinessResult<IEnumerable<LookupTransportKind>> LoadTransportKinds(LookupTransportKindFilter parameters);

        BusinessResult<LookupSupplyInvoiceKindCollection> LoadSupplyInvoiceKinds(LookupSupplyInvoiceKindFilter lookupSupplyInvoiceKindFilter);

        BusinessResult<LookupFarmingKindCollection> LoadFarmings(LookupFarmingKindFilter lookupFarmingFilter);

        /// <summary>
        /// Like the other parameterless loaders below (document kinds, reports, object kinds, brush
        /// patterns, countries, EDI sowing periods, target kinds), this takes no filter and returns
        /// the whole set the service provides.
        /// </summary>
        BusinessResult<LookupDocumentKindCollection> LoadDocumentKinds();

        BusinessResult<LookupReportCollection> LoadReports();

        LookupActionSupplyTargetCollection LoadActionSupplyTargets(LookupActionSupplyTargetFilter lookupActionSupplyTargetFilter, out BusinessResult businessResult);

        LookupObjectKindCollection LoadObjectKind(out BusinessResult businessResult);

        BrushPatternCollection LoadBrushPattern(out BusinessResult businessResult);

        LookupCountryCollection LoadCountries(out BusinessResult businessResult);

        LookupOperationKindCollection LoadOperationKinds(LookupOperationKindFilter lookupOperationKindFilter, out BusinessResult businessResult);

        BusinessResult<LookupAllCropCollection> LoadAllCrops(LookupAllCropFilter lookupAllCropFilter);

        LookupEDISowingPeriodCollection LoadEDISowingPeriods(out BusinessResult businessResult);

        LookupEDISpeciesQualifierCollection LoadEDISpeciesQualifiers(LookupEDISpeciesQualifierFilter lookupEDISpeciesQualifierFilter, out BusinessResult businessResult);

        LookupGrowthStageCollection LoadGrowthStages(LookupGrowthStageFilter lookupGrowthStageFilter, out BusinessResult businessResult);

        LookupUnitCollection LoadUnits(LookupUnitFilter lookupUnitFilter, out BusinessResult businessResult);

        LookupEDISoilKindCollection LoadEDISoilKinds(LookupEDISoilKindFilter lookupEDISoilKindFilter, out BusinessResult businessResult);

        LookupTargetKindCollection LoadTargetKinds(out BusinessResult businessResult);

        LookupTargetCollection LoadTargets(LookupTargetFilter lookupTargetFilter, out BusinessResult businessResult);

        LookupVariableCollection LoadVariables(LookupVariableFilter lookupVariableFilter, out BusinessResult businessResult);

        BusinessResult<List<LookupOADCommandKind>> LoadOADCommandKinds(LookupOADCommandKindFilter lookupOADCommandKindFilter);

        BusinessResult<LookupClaimCollection> LoadClaims(LookupClaimFilter lookupClaimFilter);

        List<LookupEquipmentMaintenanceStatus> LoadEquipmentMaintenanceStatus(LookupEquipmentMaintenanceStatusFilter filter, out BusinessResult businessResult);

        BusinessResult<List<LookupWaterOrigin>> LoadWaterOrigins(LookupWaterOriginFilter filter);

        BusinessResult<List<LookupRenewableEnergy>> LoadRenewableEnergies(LookupRenewableEnergyFilter filter);

        /// <summary>
        /// The device, brand, file format, growth stage and organic lists in this group take no
        /// arguments; only the offers loader takes a filter.
        /// </summary>
        BusinessResult<List<LookupDevice>> LoadWanakaDevices();

        BusinessResult<List<LookupDeviceBrand>> LoadWanakaDeviceBrands();

        BusinessResult<List<LookupFileFormat>> LoadWanakaFileFormats();

        BusinessResult<List<WanakaStageGrowth>> LoadWanakaStageGrowths();

        BusinessResult<List<WanakaOffer>> LoadWanakaOffers(WanakaOfferLookupFilter filter);

        BusinessResult<List<WanakaOrganicIntakeFreq>> LoadWanakaOrganicIntakeFreqs();

        BusinessResult<List<WanakaOrganicFertilizer>> LoadWanakaOrganicFertilizers();

        /// <summary>
        /// This overload adds a Connect to the plain LoadUnits, so a caller already working on a
        /// connection can load units on it instead of letting the service use its own.
        /// </summary>
        LookupUnitCollection LoadUnits(LookupUnitFilter lookupUnitFilter, Connect connect, out BusinessResult businessResult);

        /// <summary>
        /// City ids arrive as a HashSet of strings, so duplicates collapse before the call, and the
        /// result is a plain list of Guids rather than a lookup collection.
        /// </summary>
        List<Guid> ListSoilKinds(HashSet<string> cityIds, out BusinessResult businessResult);

        LookupSoilKindCollection LoadSoilKinds(LookupSoilKindFilter lookupSoilKindFilter, out BusinessResult businessResult);

        LookupBotanicalSpeciesCollection LoadBotanicalSpecies(LookupBotanicalSpeciesFilter lookupBotanicalSpeciesFilter, out BusinessResult businessResult);

        BusinessResult<LookupFertiCropCollection> LoadFertiCrops(LookupFertiCropFilter lookupFertiCropFilter);

        LookupPACCropCollection LoadPACCrops(LookupPACCropFilter lookupPACCropFilter, out BusinessResult businessResult);
    }
}
