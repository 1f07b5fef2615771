/*
 * Declares the recognition contract used during import: each method receives a list of recognition
 * items of one kind and returns a list of that same item type. Besides the items, almost every
 * method takes a keys list of strings, and many add a second string list named keyRN, an importId,
 * or the flags isAssociated, isImportedConcept and isNoFirstAssociated. Results come back in one
 * of two shapes, BusinessResult<List<T>> or a bare List<T> with an out BusinessResult, so callers
 * must follow the shape of the method they call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Contrat du service RecognitionService
    /// </summary>
    public interface IRecognitionService
    {
        /// <summary>
        /// Shows the shape shared by most methods below: items plus a keys list go in, and a
        /// BusinessResult&lt;List&lt;T&gt;&gt; comes out, with no import id and no flags.
        /// </summary>
        BusinessResult<List<ActionPlotRecognition>> RecognizeActionPlots(List<ActionPlotRecognition> datas, List<string> keys);

        /// <summary>
        /// First method to take keyRN. In every method that has both lists, keyRN comes after keys;
        /// both are List&lt;string&gt;, so swapping them still compiles and only the order protects
        /// the call.
        /// </summary>
        BusinessResult<List<OtherSupplyRecognition>> RecognizeOtherSupplies(List<OtherSupplyRecognition> datas, List<string> keys, List<string> keyRN);

        BusinessResult<List<SeedRecognition>> RecognizeSeeds(List<SeedRecognition> datas, List<string> keys);

        BusinessResult<List<ActionRecognition>> RecognizeActions(List<ActionRecognition> datas, List<string> keys);

        /// <summary>
        /// The import id and two bool flags appear here in the order importId, isAssociated,
        /// isImportedConcept. Other methods use different orders, and because the bools share a
        /// type a swapped pair still compiles, so named arguments are the surest way to call these
        /// methods.
        /// </summary>
        BusinessResult<List<SupportRecognition>> RecognizeSupports(List<SupportRecognition> datas, List<string> keys, Guid importId, bool isAssociated, bool isImportedConcept);

        BusinessResult<List<BurryingDelayRecognition>> RecognizeBurryingDelays(List<BurryingDelayRecognition> datas, List<string> keys, List<string> keyRN);

        BusinessResult<List<BurryingModeRecognition>> RecognizeBurryingModes(List<BurryingModeRecognition> datas, List<string> keys, List<string> keyRN);

        BusinessResult<List<AverageLivestockRecognition>> RecognizeAverageLivestocks(List<AverageLivestockRecognition> datas, List<string> keys);

        BusinessResult<List<AnimalCategoryRecognition>> RecognizeAnimalCategories(List<AnimalCategoryRecognition> datas, List<string> keys, Guid importId, bool isAssociated);

        BusinessResult<List<ActionStatusRecognition>> RecognizeActionStatus(List<ActionStatusRecognition> datas, List<string> keys);

        BusinessResult<List<SupplyCategoryRecognition>> RecognizeSupplyCategories(List<SupplyCategoryRecognition> datas, List<string> keys);

        BusinessResult<List<OrganismClientKindRecognition>> RecognizeOrganismClientKinds(List<OrganismClientKindRecognition> datasToRecognize, List<string> keys);

        BusinessResult<List<AgriculturalActivityDetailRecognition>> RecognizeAgriculturalActivityDetails(List<AgriculturalActivityDetailRecognition> datasToRecognize, List<string> keys);

        BusinessResult<List<GrowthStageRecognition>> RecognizeGrowthStages(List<GrowthStageRecognition> datas, List<string> keys, List<string> keyRN);

        /// <summary>
        /// The trailing arguments run isImportedConcept, isAssociated, importId, which reverses the
        /// order used by RecognizeSupports; RecognizeTargets repeats this exact order.
        /// </summary>
        BusinessResult<List<OperationRecognition>> RecognizeOperations(List<OperationRecognition> datas, List<string> keys, List<string> keyRN, bool isImportedConcept, bool isAssociated, Guid importId);

        BusinessResult<List<DestinationRecognition>> RecognizeDestinations(List<DestinationRecognition> datas, List<string> keys, List<string> keyRN);

        /// <summary>
        /// This is the only method that takes a list of farm group ids next to the import id; it
        /// has no keyRN and no flags.
        /// </summary>
        BusinessResult<List<LaboratoryRecognition>> RecognizeLaboratories(List<LaboratoryRecognition> datas, List<string> keys, Guid importId, List<Guid> farmGroupIds);

        BusinessResult<List<SoilAnalysisRecognition>> RecognizeSoilAnalysis(List<SoilAnalysisRecognition> datas, List<string> keys, List<string> keyRN);

        BusinessResult<List<CountryRecognition>> RecognizeCountries(List<CountryRecognition> datas, List<string> keys, List<string> keyRN);

        BusinessResult<List<SupplyKindRecognition>> RecognizeSupplyKinds(List<SupplyKindRecognition> datas, List<string> keys);

        BusinessResult<List<RegionalOfficeKindRecognition>> RecognizeRegionalOfficeKinds(List<RegionalOfficeKindRecognition> datas, List<string> keys);

        /// <summary>
        /// Here isAssociated precedes importId, as in RecognizeSupplies and RecognizeFarmLabors.
        /// RecognizeExternalThirds and RecognizeFarmingKinds put importId first instead.
        /// </summary>
        BusinessResult<List<EquipmentRecognition>> RecognizeEquipments(List<EquipmentRecognition> datas, List<string> keys, List<string> keyRN, bool isAssociated, Guid importId);

        BusinessResult<List<MotivationRecognition>> RecognizeMotivations(List<MotivationRecognition> datas, List<string> keys, List<string> keyRN, bool isImportedConcept);

        BusinessResult<List<OADFertilizingRecognition>> RecognizeOADFertilizings(List<OADFertilizingRecognition> datas, List<string> keys, List<string> keyRN);

        BusinessResult<List<SupplyRecognition>> RecognizeSupplies(List<SupplyRecognition> datas, List<string> keys, List<string> keyRN, bool isAssociated, Guid importId);

        BusinessResult<List<ActiveSubstanceRecognition>> RecognizeActiveSubstances(List<ActiveSubstanceRecognition> datas, List<string> keys);

        BusinessResult<List<AdviceModeRecognition>> RecognizeAdviceModes(List<AdviceModeRecognition> datas, List<string> keys);

        BusinessResult<List<IrrigationKindRecognition>> RecognizeIrrigationKinds(List<IrrigationKindRecognition> datas, List<string> keys);

        BusinessResult<List<ProtectionKindRecognition>> RecognizeProtectionKinds(List<ProtectionKindRecognition> datas, List<string> keys);

        BusinessResult<List<SpecificAreaKindRecognition>> RecognizeSpecificAreaKinds(List<SpecificAreaKindRecognition> datas, List<string> keys);

        BusinessResult<List<EquipmentKindRecognition>> RecognizeEquipmentKinds(List<EquipmentKindRecognition> datas, List<string> keys);

        BusinessResult<List<CadastralPlotRecognition>> RecognizeCadastralPlots(List<CadastralPlotRecognition> datas, List<string> keys);

        BusinessResult<List<BotanicalSpeciesRecognition>> RecognizeBotanicalSpecies(List<BotanicalSpeciesRecognition> datas, List<string> keys, List<string> keyRN);

        /// <summary>
        /// This is the widest signature in the contract. Besides importId and keyRN it takes three
        /// flags, and isNoFirstAssociated is used by no other method; keyRN sits between the flags
        /// rather than right after keys.
        /// </summary>
        BusinessResult<List<CropRecognition>> RecognizeCrops(List<CropRecognition> datas, List<string> keys, Guid importId, bool isAssociated, List<string> keyRN, bool isImportedConcept, bool isNoFirstAssociated);

        /// <summary>
        /// Takes isAssociated without any import id, as RecognizePACSpecifications does.
        /// </summary>
        BusinessResult<List<CropPACRecognition>> RecognizeCropPACs(List<CropPACRecognition> datas, List<string> keys, bool isAssociated);

        BusinessResult<List<PACSpecificationRecognition>> RecognizePACSpecifications(List<PACSpecificationRecognition> datas, List<string> keys, bool isAssociated);

        BusinessResult<List<ExternalThirdRecognition>> RecognizeExternalThirds(List<ExternalThirdRecognition> datas, List<string> keys, List<string> keyRN, Guid importId, bool isAssociated);

        BusinessResult<List<FarmingKindRecognition>> RecognizeFarmingKinds(List<FarmingKindRecognition> datas, List<string> keys, List<string> keyRN, Guid importId, bool isAssociated);

        BusinessResult<List<VarietyRecognition>> RecognizeVarieties(List<VarietyRecognition> datas, List<string> keys, List<string> keyRN, Guid importId, bool isImportedConcept);

        /// <summary>
        /// Some methods from here on return the bare list and put the outcome in an out
        /// BusinessResult. All of them also take importId except RecognizeHarvestYears and
        /// RecognizePlotHistories, and callers must read businessResult after the call instead of
        /// unwrapping a result.
        /// </summary>
        List<UnitRecognition> RecognizeUnits(List<UnitRecognition> datas, List<string> keys, Guid importId, bool isAssociated, out BusinessResult businessResult);

        List<HarvestYearRecognition> RecognizeHarvestYears(List<HarvestYearRecognition> datas, List<string> keys, out BusinessResult businessResult);

        List<ResidueRecognition> RecognizeResidues(List<ResidueRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult);

        List<DestructionModeRecognition> RecognizeDestructionModes(List<DestructionModeRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult);

        BusinessResult<List<HarvestRecognition>> RecognizeHarvests(List<HarvestRecognition> datas, List<string> keys);

        BusinessResult<List<UnitKindRecognition>> RecognizeUnitKinds(List<UnitKindRecognition> datas, List<string> keys);

        BusinessResult<List<AnalysisMethodRecognition>> RecognizeAnalysisMethods(List<AnalysisMethodRecognition> datas, List<string> keys);

        BusinessResult<List<AgroforestryRecognition>> RecognizeAgroforestrys(List<AgroforestryRecognition> datas, List<string> keys);

        BusinessResult<List<SIEKindRecognition>> RecognizeSIEKinds(List<SIEKindRecognition> datas, List<string> keys);

        BusinessResult<List<SIECropRecognition>> RecognizeSIECrops(List<SIECropRecognition> datas, List<string> keys);

        BusinessResult<List<OrganicFarmingInvolveRecognition>> RecognizeOrganicFarmingInvolves(List<OrganicFarmingInvolveRecognition> datas, List<string> keys);

        BusinessResult<List<CityRecognition>> RecognizeCities(List<CityRecognition> datas, List<string> keys, List<string> keyRN);

        List<JuridicalStatusRecognition> RecognizeJuridicalStatus(List<JuridicalStatusRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult);

        List<CompanyRecognition> RecognizeCompanies(List<CompanyRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult);

        BusinessResult<List<CompanyLaborRecognition>> RecognizeCompanyLabors(List<CompanyLaborRecognition> datas, List<string> keys);

        /// <summary>
        /// Together with RecognizePlots, this is the only recognition that receives
        /// DefaultFilterSettings, so callers must have those settings ready before recognizing
        /// farms.
        /// </summary>
        List<FarmRecognition> RecognizeFarms(List<FarmRecognition> datas, List<string> keys, Guid importId, DefaultFilterSettings defaultFilterSettings, out BusinessResult businessResult);

        BusinessResult<List<PhytoRecognition>> RecognizePhytos(List<PhytoRecognition> datas, List<string> keys, List<string> keyRN, Guid importId, bool isImportedConcept);

        List<RiskPhraseRecognition> RecognizeRiskPhrases(List<RiskPhraseRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult);

        List<SafetyPhraseRecognition> RecognizeSafetyPhrases(List<SafetyPhraseRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult);

        BusinessResult<List<FarmLaborRecognition>> RecognizeFarmLabors(List<FarmLaborRecognition> datas, List<string> keys, bool isAssociated, Guid importId);

        BusinessResult<List<NitrogenFertilizerKindRecognition>> RecognizeNitrogenFertilizerKinds(List<NitrogenFertilizerKindRecognition> datas, List<string> keys);

        BusinessResult<List<SecondaryPlotRecognition>> RecognizeSecondaryPlots(List<SecondaryPlotRecognition> datas, List<string> keys, Guid importId, bool isImportedConcept);

        BusinessResult<List<PreviousUndersownPlotRecognition>> RecognizePreviousUndersownPlots(List<PreviousUndersownPlotRecognition> datas, List<string> keys, Guid importId, bool isImportedConcept);

        /// <summary>
        /// Takes a second item list, mapObjects, alongside the plot items. It also takes importId,
        /// both isAssociated and isImportedConcept, and the default filter settings, and the
        /// outcome comes back only through the out parameter.
        /// </summary>
        List<PlotRecognition> RecognizePlots(List<PlotRecognition> datas, List<MapObjectRecognition> mapObjects, List<string> keys, Guid importId, bool isAssociated, bool isImportedConcept, DefaultFilterSettings defaultFilter, out BusinessResult businessResult);

        BusinessResult<List<IsletRecognition>> RecognizeIslets(List<IsletRecognition> datas, List<string> keys);

        List<FarmLaborKindRecognition> RecognizeFarmLaborKinds(List<FarmLaborKindRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult);

        List<FarmGroupRecognition> RecognizeFarmGroups(List<FarmGroupRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult);

        /// <summary>
        /// The first parameter is named differently here and in RecognizeInvoices, but the shape is
        /// the plain items-plus-keys one.
        /// </summary>
        BusinessResult<List<FarmstarCodeRecognition>> RecognizeFarmstarCodes(List<FarmstarCodeRecognition> farmstarCodeRecos, List<string> keys);

        BusinessResult<List<FertilizerRecognition>> RecognizeFertilizers(List<FertilizerRecognition> datas, List<string> keys, List<string> keyRN, bool isImportedConcept);

        BusinessResult<List<InvoiceRecognition>> RecognizeInvoices(List<InvoiceRecognition> readedReco, List<string> keys);

        /// <summary>
        /// Breaks the pattern: it works on a PhytoUseCollection rather than a recognition list and
        /// splits it through three out parameters, the uses to insert, the uses to update and a
        /// Guid-to-Guid dictionary named for existing uses' phyto ids. Its own return value carries
        /// only the BusinessResult.
        /// </summary>
        BusinessResult RecognizePhytoUses(PhytoUseCollection readedPhytoUses, out PhytoUseCollection usesToInsert, out PhytoUseCollection usesToUpdate, out Dictionary<Guid, Guid> existingUsesPhytoIds);

        List<PlotHistoryRecognition> RecognizePlotHistories(List<PlotHistoryRecognition> datas, List<string> keys, out BusinessResult businessResult);

        /// <summary>
        /// Takes only keyRN with no keys list, as RecognizeSources does.
        /// </summary>
        BusinessResult<List<SoilKindRecognition>> RecognizeSoilKinds(List<SoilKindRecognition> datas, List<string> keyRN);

        BusinessResult<List<PlotCadastralPlotRecognition>> RecognizePlotCadastralPlots(List<PlotCadastralPlotRecognition> datasToRecognize, List<string> keys);

        BusinessResult<List<SourceRecognition>> RecognizeSources(List<SourceRecognition> datas, List<string> keyRN);

        /// <summary>
        /// Takes no key list at all, only the items.
        /// </summary>
        BusinessResult<List<CuadernoCropKindRecognition>> RecognizeCuadernoCropKind(List<CuadernoCropKindRecognition> datas);

        /// <summary>
        /// The key list is named key in the singular but has the same List&lt;string&gt; type as
        /// keys elsewhere.
        /// </summary>
        BusinessResult<List<PacPlotAssociatedPlotRecognition>> RecognizePacPlotAssociatedPlot(List<PacPlotAssociatedPlotRecognition> datas, List<string> key);

        List<TreatmentKindRecognition> RecognizeTreatmentKinds(List<TreatmentKindRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult);

        List<ZNTRecognition> RecognizeZNTs(List<ZNTRecognition> datas, List<string> keys, Guid importId, out BusinessResult businessResult);

        BusinessResult<List<DVPRecognition>> RecognizeDVPs(List<DVPRecognition> datas, List<string> keys, Guid importId);

        BusinessResult<List<TargetRecognition>> RecognizeTargets(List<TargetRecognition> datas, List<string> keys, List<string> keyRN, bool isImportedConcept, bool isAssociated, Guid importId);

        BusinessResult<List<ItemSupplyEntryRecognition>> RecognizeItemSupplyEntry(List<ItemSupplyEntryRecognition> datas, List<string> keys);

        BusinessResult<List<SupplyBatchNumberRecognition>> RecognizeSupplyBatchNumber(List<SupplyBatchNumberRecognition> datas, List<string> keys);

        BusinessResult<List<PloughingPeriodRecognition>> RecognizePloughingPeriods(List<PloughingPeriodRecognition> datas, List<string> keys);
    }
}
