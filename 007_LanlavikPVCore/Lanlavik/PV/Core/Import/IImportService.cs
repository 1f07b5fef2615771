/*
 * Declares the import contract. It covers bulk import of plots, islets, supplies, phytos, thirds,
 * farms, actions, harvests, map objects and list data, saving of recognition associations tied to
 * an import Guid, and loaders that read existing records. Import members take added and, where
 * supported, updated lists, and report how many records went through in out counters such as
 * reallyImported and reallyUpdated. Status comes either as a returned BusinessResult or as an out
 * BusinessResult depending on the member, so callers must read the one that member uses.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Supply;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Transactions;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Common.Supply.OtherSupply;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Supply.ActiveSubstance;
using Lanlavik.PV.Core.Supply.OtherSupply;
using Lanlavik.PV.Core.Supply.Seed;
using Lanlavik.PV.Core.Third.CompanyLabor;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.Third.FarmLabor;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.PV.Common.Fertilizing.AverageLivestock;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Common.Notification;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Core.Action.Tracker;
using Lanlavik.PV.Core.Fertilizing.AverageLivestock;
using Lanlavik.PV.Core.Harvest;
using System.ComponentModel;
using Newtonsoft.Json;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Core.List.City;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.List.Motivation;
using Lanlavik.PV.Common.List.SupplyBatchNumber;
using Lanlavik.PV.Common.List.TreatmentKind;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.Economic.Supply;
using Lanlavik.PV.Core.List.TreatmentKind;
using Lanlavik.PV.Core.List.Motivation;
using Lanlavik.PV.Core.List.SupplyBatchNumber;
using Lanlavik.PV.Core.Supply.Fertilizer;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Core.List.Burrying;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.Rights;
using System.Globalization;
using System.Text;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Third;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Core.Import;
using Lanlavik;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.PV.Common.Document;
using Lanlavik.PV.Core.Export;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.Analysis;
using System.Data.Common;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Map.SNA;
using Lanlavik.PV.Common.Map.ZDH;
using Lanlavik.PV.Core.Map.Config;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Map.SNA;
using Lanlavik.PV.Core.Map.ZDH;
using Lanlavik.PV.Core.Parcels;
using System.Linq.Expressions;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.Data.MWC;
using Lanlavik.PV.Core.Rules;
using System.Text.RegularExpressions;
using Lanlavik.PV.Common.Entities;

namespace Lanlavik.PV.Core.Import
{
    using Action = Lanlavik.PV.Common.Action.Action;
    using Harvest = Lanlavik.PV.Common.Harvest.Harvest;
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;

    /// <summary>
    /// Contrat du service ImportService
    /// </summary>
    public interface IImportService
    {
        /// <summary>
        /// Saves farming kind recognitions tied to importId; returns void, so status comes only
        /// through the out parameter.
        /// </summary>
        void SaveFarmingKindsAssociations(List<FarmingKindRecognition> associations, Guid importId, out BusinessResult businessResult);

        /// <summary>
        /// Returns the harvest year name as an int, with status in the out parameter.
        /// </summary>
        int LoadHarvestYearName(Guid harvestYearId, out BusinessResult businessResult);

        /// <summary>
        /// LoadPacageNumber and LoadFarmSiret each return one string for a single farm Guid, with
        /// status in the out parameter.
        /// </summary>
        string LoadPacageNumber(Guid farmId, out BusinessResult businessResult);

        string LoadFarmSiret(Guid farmId, out BusinessResult businessResult);

        /// <summary>
        /// Takes separate added and updated lists for plots and for their map objects, plus islets
        /// to create and functions. It reports added and updated counts and the Guids of the islets
        /// it created.
        /// </summary>
        BusinessResult ImportPlots(List<Plot> addedPlots, List<PVMapObject> addedMapObjects, List<Plot> updatedPlots, List<PVMapObject> updatedMapObjects, List<Islet> isletToCreate, List<FunctionPV> functions, out int reallyImported, out int reallyUpdated, out List<Guid> isletCreatedIds);

        /// <summary>
        /// ImportOtherSupplies and ImportSeeds take only added entities, so each reports a single
        /// reallyImported count.
        /// </summary>
        Lanlavik.Data.BusinessResult ImportOtherSupplies(List<OtherSupply> sendAdded, out int reallyImported);

        Lanlavik.Data.BusinessResult ImportSeeds(List<Seed> sendAdded, out int reallyImported);

        /// <summary>
        /// Returns an int threshold for one import Guid and one Concept inside a BusinessResult.
        /// </summary>
        Lanlavik.Data.BusinessResult<int> GetIEThreshold(Guid importId, Concept conceptId);

        Lanlavik.Data.BusinessResult<Guid> GetCompanyIdForFarmGroup(Guid farmGroupId);

        /// <summary>
        /// Keyed by an int botanical species id rather than a Guid; returns an image Guid with
        /// status in the out parameter.
        /// </summary>
        Guid GetImageId(int botanicalSpeciesId, out Lanlavik.Data.BusinessResult businessResult);

        /// <summary>
        /// This loader and the ones that follow return collections directly and expose no
        /// BusinessResult, so a caller gets no status from them.
        /// </summary>
        Lanlavik.PV.Common.Third.FarmLabor.FarmLaborCollection LoadFarmLabors(List<Guid> farmLaborIds);

        /// <summary>
        /// Both inputs are HashSets, so duplicate external third or farm group ids are already
        /// collapsed before the call.
        /// </summary>
        ExternalThirdCollection LoadFarmExternalThirds(HashSet<Guid> externalThirdIds, HashSet<Guid> farmGroupIds);

        FarmCollection LoadFarms(List<Guid> farmIds);

        CompanyLaborCollection LoadCompanyLabors(List<Guid> companyLaborIds);

        IsletCollection LoadIslets(HashSet<Guid> isletIds);

        /// <summary>
        /// Takes a caller-held Connect alongside the user and farm Guids and returns the yes-or-no
        /// answer inside a BusinessResult.
        /// </summary>
        Lanlavik.Data.BusinessResult<bool> HasUserFarmGroupRights(Guid userId, Guid farmId, Connect connect);

        ActiveSubstanceCollection LoadActiveSubstances(List<System.Guid> activeSubstanceIds);

        /// <summary>
        /// Variant of LoadPlots that also takes PlotInfoLevels.
        /// </summary>
        PlotCollection LoadPlotsWIthPlotInfoLevels(List<Guid> plotIds, PlotInfoLevels plotInfoLevels);

        PlotCollection LoadPlots(List<Guid> plotIds);

        /// <summary>
        /// Takes added and updated active substances but reports only a reallyImported count.
        /// </summary>
        Lanlavik.Data.BusinessResult ImportActiveSubstances(List<ActiveSubstance> addedSubstances, List<ActiveSubstance> updatedSubstances, out int reallyImported);

        /// <summary>
        /// Reports separate counts for added and updated average livestocks.
        /// </summary>
        BusinessResult ImportAverageLivestocks(List<AverageLivestock> addedEntities, List<AverageLivestock> updatedEntities, out int reallyImported, out int reallyUpdated);

        /// <summary>
        /// Returns a LoadAverageLivestockResult rather than a plain collection.
        /// </summary>
        BusinessResult<LoadAverageLivestockResult> LoadAverageLivestocks(HashSet<Guid> averageLivestockIds);

        BusinessResult ImportHarvests(List<Harvest> sendAdded, List<Harvest> sendUpdated, out int reallyImported);

        /// <summary>
        /// Takes a list of action Guids, the same type that ImportActions hands back in
        /// reallyImported.
        /// </summary>
        BusinessResult AfterImportActions(List<Guid> actionIds);

        /// <summary>
        /// Here reallyImported is a list of Guids, not a count. needDeleteExistingActionSupports
        /// and taskPVInstanceId come after the out parameter.
        /// </summary>
        BusinessResult ImportActions(List<PV.Common.Action.Action> sendAdded, List<PV.Common.Action.Action> sendUpdated, out List<Guid> reallyImported, bool needDeleteExistingActionSupports, Guid taskPVInstanceId);

        BusinessResult ImportFarmstarCodes(List<FarmstarCode> addedEntities, out int reallyImported);

        BusinessResult ImportMotivations(List<Motivation> addedEntities, out int reallyImported);

        BusinessResult ImportOADPhytoKindFarms(List<OADPhytoKindFarm> addedEntities, out int reallyImported);

        TreatmentKindCollection LoadTreatmentKinds(List<Guid> treatmentKindIds);

        /// <summary>
        /// Reports separate counts for added and updated treatment kinds.
        /// </summary>
        BusinessResult ImportTreatmentKind(List<TreatmentKind> addedEntities, List<TreatmentKind> updatedEntities, out int reallyImported, out int reallyUpdated);

        /// <summary>
        /// Answers with a bool inside a BusinessResult for one import Guid.
        /// </summary>
        BusinessResult<bool> CheckImportAlreadyExists(Guid importId);

        BusinessResult InjectImport(string query);

        /// <summary>
        /// Takes the elements and a single Concept that applies to all of them.
        /// </summary>
        BusinessResult DeleteUnsubscriptionElements(List<UnsubscriptionElement> unsubscriptionElements, Concept concept);

        BusinessResult SaveEquipmentsAssociations(List<EquipmentRecognition> recoEquipments, Guid importId);

        BusinessResult SaveFarmLaborsAssociations(List<FarmLaborRecognition> recoFarmLabors, Guid importId);

        BusinessResult<FertilizerCollection> LoadFertilizers(HashSet<Guid> fertilizerIds);

        /// <summary>
        /// Takes two added lists, batch numbers and supply entries, and reports both reallyImported
        /// and notImported counts.
        /// </summary>
        BusinessResult ImportItemSupplyEntryBatchNumber(List<SupplyBatchNumber> addedSupplyBatchNumberEntities, List<ItemSupplyEntry> addedItemSupplyEntryEntities, out int reallyImported, out int notImported);

        /// <summary>
        /// Returns void with counts and status through out parameters; canAddFromReferential is a
        /// flag passed with the lists.
        /// </summary>
        void ImportIslets(List<Islet> addedIslets, List<PVMapObject> addedMapObjects, List<Islet> updatedIslets, List<PVMapObject> updatedMapObjects, bool canAddFromReferential, out int reallyImported, out int reallyUpdated, out Data.BusinessResult businessResult);

        /// <summary>
        /// Takes and returns a List&lt;Crop&gt; with no BusinessResult, so no status is reported.
        /// </summary>
        List<Crop> UpdateCrops(List<Crop> cropToAdds);

        /// <summary>
        /// Returns Guids inside the BusinessResult as well as a count in reallyImported.
        /// </summary>
        BusinessResult<List<Guid>> ImportCrops(List<Crop> added, out int reallyImported);

        BusinessResult ImportBurryingDelays(List<BurryingDelay> added, out int reallyImported);

        BusinessResult ImportBurryingModes(List<BurryingMode> added, out int reallyImported);

        BusinessResult ImportTargets(List<Target> added, out int reallyImported);

        /// <summary>
        /// Reports separate counts for added and updated company labors.
        /// </summary>
        BusinessResult ImportCompanyLabors(List<CompanyLabor> addedCompanyLabors, List<CompanyLabor> updatedCompanyLabors, out int reallyImported, out int reallyUpdated);

        /// <summary>
        /// Same shape as ImportCompanyLabors, but returns void with status through an out
        /// parameter.
        /// </summary>
        void ImportFarmLabors(List<Lanlavik.PV.Common.Third.FarmLabor.FarmLabor> addedFarmLabors, List<Lanlavik.PV.Common.Third.FarmLabor.FarmLabor> updatedFarmLabors, out int reallyImported, out int reallyUpdated, out BusinessResult businessResult);

        void SaveJuridicalStatusAssociations(List<JuridicalStatusRecognition> associations, Guid importId, out BusinessResult businessResult);

        void SaveFarmLaborKindsAssociations(List<FarmLaborKindRecognition> associations, Guid importId, out BusinessResult businessResult);

        void SaveDestructionModesAssociations(List<DestructionModeRecognition> associations, Guid importId, out BusinessResult businessResult);

        void SaveUnitsAssociations(List<UnitRecognition> associations, Guid importId, out BusinessResult businessResult);

        void SaveResiduesAssociations(List<ResidueRecognition> associations, Guid importId, out BusinessResult businessResult);

        /// <summary>
        /// Returns its status, unlike the void association savers above, and names its import Guid
        /// id.
        /// </summary>
        BusinessResult SaveOperationsAssociations(List<OperationRecognition> recoOperations, Guid id);

        BusinessResult SaveTargetsAssociations(List<TargetRecognition> recoTargets, Guid id);

        BusinessResult SaveAnimalCategoriesAssociations(List<AnimalCategoryRecognition> recoAnimalCategories, Guid importId);

        /// <summary>
        /// Unlike its sibling association savers, takes an extra string key after the out
        /// parameter.
        /// </summary>
        void SaveCropsAssociations(List<CropRecognition> associations, Guid importId, out BusinessResult businessResult, string key);

        BusinessResult SaveLaboratoriesAssociations(List<LaboratoryRecognition> associations, Guid importId);

        BusinessResult SaveSuppliesAssociations(List<SupplyRecognition> associations, Guid importId);

        /// <summary>
        /// Takes an extra string named variable besides the recognitions and the import Guid.
        /// </summary>
        BusinessResult SaveExternalThirdsAssociations(List<ExternalThirdRecognition> associations, Guid importId, string variable);

        /// <summary>
        /// Takes added and updated plots but only added map objects.
        /// </summary>
        BusinessResult ImportPreviousUndersownPlots(List<Plot> addedPlots, List<PVMapObject> addedMapObjects, List<Plot> updatedPlots, out int reallyImported, out int reallyUpdated);

        BusinessResult UpdatePreviousUndersownPlot(List<Plot> plots, List<PVMapObject> addedMapObjects, out int importedCount);

        /// <summary>
        /// Takes the active sheet Guid and a RightLinkLevel for saving secondary objects together
        /// with the added lists.
        /// </summary>
        BusinessResult ImportSecondaryObjects(List<SecondaryObject> addedSecondaryObjects, List<PVMapObject> addedMapObjects, Guid activeSheetId, RightLinkLevel saveLevelSecondaryObject, out int reallyImported);

        BusinessResult ImportExclusionCauses(List<ExclusionCauseMapObject> sendAddedWithMapObject, out int reallyImported);

        /// <summary>
        /// Takes an ImportParameters value and returns one, with status in the out parameter.
        /// </summary>
        ImportParameters LoadImportParameter(Guid id, IEFilter ieFilter, ImportParameters importParameters, out BusinessResult businessResult);

        /// <summary>
        /// DefaultFilterSettings comes last, after the out BusinessResult.
        /// </summary>
        void ImportFarms(List<Farm> addedFarms, List<Farm> updatedFarms, out int reallyImported, out int reallyUpdated, out BusinessResult businessResult, DefaultFilterSettings defaultFilterSettings);

        BusinessResult ImportFarmGroupRights(List<CompanyLabor> updatedCompanyLabors, out int reallyImported);

        /// <summary>
        /// Takes farm group and company Guids and returns a Guid list inside the BusinessResult.
        /// </summary>
        BusinessResult<List<Guid>> CheckFarmGroupsInCompanies(List<Guid> farmGroupIds, List<Guid> companyIds);

        string LoadSettingsSrsId(out BusinessResult businessResult);

        /// <summary>
        /// The out lastActiveSubstanceDeleted has the same type as previousActiveSubstanceDeleted,
        /// so the output of one call can be passed into the next.
        /// </summary>
        BusinessResult ImportActiveSubstanceCeilings(List<ActiveSubstance> addedCeilings, Guid previousActiveSubstanceDeleted, out int reallyImported, out Guid lastActiveSubstanceDeleted);

        /// <summary>
        /// Takes added compositions and the Guids of deleted phytos, and returns a Guid inside the
        /// BusinessResult besides the count.
        /// </summary>
        BusinessResult<Guid> ImportPhytoCompositions(PhytoCompositionCollection phytoCompositionsAdded, List<Guid> phytoIdsDeleted, out int reallyImported);

        /// <summary>
        /// needSiretInfos is a flag passed with the ids.
        /// </summary>
        BusinessResult<List<FarmInfoExport>> GetFarmWithPacageOrSiretInfos(List<Guid> ids, bool needSiretInfos);

        BusinessResult<List<FarmInfoExport>> GetFarmWithPacageWithSPECacl(DefaultFilterSettings filter);

        BusinessResult<bool> GetFarmWithCalculatedSPEZNTExistance(DefaultFilterSettings filter);

        /// <summary>
        /// ImportSNAs and ImportZDHs take added entities with their map objects and report one
        /// count.
        /// </summary>
        BusinessResult ImportSNAs(List<Sna> sendAdded, List<PVMapObject> sendAddedMapObjects,out int reallyImported);

        BusinessResult ImportZDHs(List<Common.Map.ZDH.ZDH> sendAdded, List<PVMapObject> sendAddedMapObjects, out int reallyImported);

        /// <summary>
        /// Reports separate counts for added and updated supply entries.
        /// </summary>
        BusinessResult ImportInvoices(List<SupplyEntry> addedEntities, List<SupplyEntry> updatedEntities, out int reallyImported, out int reallyUpdated);

        SupplyEntryCollection LoadInvoices(List<Guid> ids);

        /// <summary>
        /// Takes an info level with the ids to delete.
        /// </summary>
        BusinessResult DeleteSupplyEntries(List<Guid> supplyEntries, SupplyEntryInfoLevel supplyEntryInfoLevel);

        BusinessResult ImportSupplyInvoices(List<SupplyEntry> sendAdded, out int reallyImported);

        /// <summary>
        /// ImportRiskPhrases, ImportSafetyPhrases and ImportToxicities share one shape. Each takes
        /// added and updated Phyto lists plus lastPhytoIdImported, and returns a Guid with a count
        /// and status as out values, so the returned Guid can be passed into the next call.
        /// </summary>
        Guid ImportRiskPhrases(List<Phyto> addedEntities, List<Phyto> updatedEntities, Guid lastPhytoIdImported, out int reallyImported, out BusinessResult businessResult);

        /// <summary>
        /// Takes two PhytoUseCollection values, one to insert and one to update.
        /// </summary>
        BusinessResult ImportPhytoUses(PhytoUseCollection usesToInsert, PhytoUseCollection usesToUpdate, out int reallyImported);

        BusinessResult<List<Guid>> GetPhytoUsesIds();

        /// <summary>
        /// deleteAssociation is a flag passed with the recognitions; status comes through the out
        /// parameter.
        /// </summary>
        void SavePlotsAssociations(List<PlotRecognition> associations, Guid importId, bool deleteAssociation, out BusinessResult businessResult);

        BusinessResult ImportFertilizers(List<Fertilizer> added, List<Fertilizer> updated, out int reallyImported, out int reallyUpdated);

        BusinessResult<bool> CheckSiretReceiver(string receiverSiret);

        /// <summary>
        /// Returns siret strings in the BusinessResult and pacage strings in the out list.
        /// </summary>
        BusinessResult<List<string>> LoadFarmSirets(List<Guid> farmIds, out List<string> pacages);

        BusinessResult ImportPlotCadastralPlots(List<Plot> added, out int reallyImported);

        BusinessResult ImportUnits(List<Lanlavik.PV.Common.List.Unit.Unit> added, out int reallyImported);

        BusinessResult ImportVarieties(List<Lanlavik.PV.Common.List.Crop.Variety> added, out int reallyImported);

        BusinessResult ImportOperations(List<Operation> added, out int reallyImported);

        BusinessResult ImportPlotHistories(List<Plot> addedPlots, out int reallyImported);

        BusinessResult ImportEquipments(List<Lanlavik.PV.Common.Equipment.Equipment> added, out int reallyImported);

        BusinessResult ImportExternalThirds(List<ExternalThird> added, out int reallyImported);

        /// <summary>
        /// The map object list is nullable, so callers may pass null. Returns a Guid inside the
        /// BusinessResult along with the count.
        /// </summary>
        BusinessResult<Guid> ImportCadastralPlots(List<CadastralPlot> addedCadastralPlots, List<PVMapObject>? addedMapObjects, bool canAddFromReferential, Guid cadastralPlotSheetId, out int reallyImported);

        /// <summary>
        /// The map object list is nullable here as well.
        /// </summary>
        BusinessResult ImportSoilAnalysis(List<SoilAnalysis> added, List<PVMapObject>? addedMapObjects, out int reallyImported);

        /// <summary>
        /// Both the map object list and the updated plot list are nullable, while counts come out
        /// for added and updated plots.
        /// </summary>
        BusinessResult ImportSecondaryPlots(List<Plot> addedPlots, List<PVMapObject>? addedMapObjects, List<Plot>? updatedPlots, out int reallyImported, out int reallyUpdated);

        /// <summary>
        /// Returns void; its only output is the BusinessResult named br.
        /// </summary>
        void CheckLinkBetweenCropAndVariety(List<Plot> plots, out BusinessResult br);

        /// <summary>
        /// Batch form that maps each code to its list of phyto Guids; FindPhytoIdsFromCodeAMM
        /// handles a single code.
        /// </summary>
        Dictionary<string, List<Guid>> FindPhytoIdsFromCodeAMMs(List<string> codes, out BusinessResult businessResult);

        List<Guid> FindPhytoIdsFromCodeAMM(string code, out BusinessResult businessResult);

        /// <summary>
        /// Returns void and reports only reallyImported, even though it takes updated phytos too.
        /// </summary>
        void ImportPhytos(List<Phyto> addedEntities, List<Phyto> updatedEntities, out int reallyImported, out BusinessResult businessResult);

        Guid ImportSafetyPhrases(List<Phyto> addedEntities, List<Phyto> updatedEntities, Guid lastPhytoIdImported, out int reallyImported, out BusinessResult businessResult);

        Guid ImportToxicities(List<Phyto> addedEntities, List<Phyto> updatedEntities, Guid lastPhytoIdImported, out int reallyImported, out BusinessResult businessResult);

        /// <summary>
        /// Returns a decimal for one unit Guid, with status in the out parameter.
        /// </summary>
        decimal GetConvertionValue(Guid unitId, out BusinessResult businessResult);
    }
}
