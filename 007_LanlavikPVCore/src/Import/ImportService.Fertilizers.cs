/*
 * Imports supply reference data into the PV schema and answers farm identification lookups for the
 * import process. Risk phrases and phyto uses are written in their own RequiresNew transaction
 * scopes. For risk phrases, the method returns a checkpoint id that the caller passes back on the
 * next batch. Fertilizers are handled one at a time: each is enriched from referential data,
 * checked by a chain of rule stages and saved through the fertilizer DAL, and its violations are
 * reworded and folded into one shared result. Plot associations are saved through IEDalService,
 * and the SIRET and PAC lookups run plain SQL reads filtered by domain.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Supply.Fertilizer;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Import
{
    public partial class ImportService : ServiceBase, IImportService
    {
        /// <summary>
        /// Replaces the risk phrases of a batch of phyto records in one new transaction. It first
        /// deletes the existing phrases, then locks each record and reinserts its phrase ids,
        /// stopping after the first record that yields a violation. Returns the checkpoint for the
        /// next call: the id of the last entity of a committed batch, or lastPhytoIdImported
        /// unchanged.
        /// </summary>
        public Guid ImportRiskPhrases(List<Phyto> addedEntities, List<Phyto> updatedEntities, Guid lastPhytoIdImported, out int reallyImported, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            BusinessResult importRiskPhrasesBr;
            SupplyDalService supplyDalService = new SupplyDalService();
            Guid lastImportedKey = Guid.Empty;
            reallyImported = 0;

            CommonDalService commonDalService = new CommonDalService();

            // RequiresNew gives the batch its own transaction, independent of any ambient one.
            // Unless Complete() is reached, disposing the scope rolls back both the delete and any
            // partial reinserts.
            using (TransactionScope scopeHelper = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    // The entity whose id equals the incoming checkpoint is left out of the
                    // delete, so its existing phrases are kept while the others are cleared; the
                    // loop below still reinserts phrases for every entity of the list.
                    connect.Open();

                    // Suppression des risk phrases
                    importRiskPhrasesBr = supplyDalService.DeleteRiskPhrases(addedEntities
                                                                                .Where(item => item.Id != lastPhytoIdImported)
                                                                                .Select(item => item.Id)
                                                                                .ToList(),
                                                                             connect);
                    // Any violation from the delete skips the whole reinsert step and leaves the
                    // scope uncompleted.
                    businessResult.Merge(importRiskPhrasesBr);

                    if (!businessResult.HasViolations())
                    {
                        // The checkpoint is the id of the last entity in the batch. It is taken
                        // before the reinsert loop and cleared again when a later record fails
                        // and the scope is not completed. An empty addedEntities list throws
                        // here.
                        lastImportedKey = addedEntities[addedEntities.Count - 1].Id;

                        // (Ré)insertion des risk phrases
                        for (int i = 0; i < addedEntities.Count
                                        && !businessResult.HasViolations(); i++)
                        {
                            // A fresh result per record lets the lock outcome be merged on its own
                            // before the insert result is.
                            importRiskPhrasesBr = new BusinessResult();
                            // Locks the PV.Phyto row keyed by PhytoId on the open connection
                            // before its phrases are written. Violations here are merged but
                            // AddRiskPhrases still runs for this record; the loop condition only
                            // ends the loop at the next iteration.
                            commonDalService.LockRecord("PV.Phyto",
                                                        new List<TableKeyColumn>
                                                        {
                                                            new TableKeyColumn { Name = "PhytoId", Value = addedEntities[i].Id.ToString() }
                                                        },
                                                        connect,
                                                        importRiskPhrasesBr);
                            businessResult.Merge(importRiskPhrasesBr);

                            importRiskPhrasesBr = supplyDalService.AddRiskPhrases(addedEntities[i].Id,
                                                                                      addedEntities[i].RiskAndSafetyPhrasesDescription.RiskPhrases
                                                                                                                                      .Select(item => item.Id)
                                                                                                                                      .ToList(),
                                                                                      connect);
                            businessResult.Merge(importRiskPhrasesBr);
                            // Counts each record the loop body runs for; with no violations it
                            // equals addedEntities.Count.
                            reallyImported++;
                        }
                        if (!businessResult.HasViolations())
                        {
                            scopeHelper.Complete();
                        }
                        else
                        {
                            lastImportedKey = Guid.Empty;
                        }

                    }

                }
            }

            // Only moves the checkpoint when a batch was committed; otherwise the
            // caller gets back the key it passed in, so the same batch is retried from the same
            // point.
            if (!GuidHelper.IsNullOrEmpty(lastImportedKey))
            {
                // Example: with checkpoint X and a committed batch A, B, C, the call returns C's
                // id, which the caller passes back as lastPhytoIdImported for the next batch.
                lastPhytoIdImported = lastImportedKey;
            }

            return lastPhytoIdImported;
        }

        /// <summary>
        /// Adds new phyto uses and updates existing ones within one new transaction, skipping
        /// either list when it is empty. reallyImported is the sum of both list sizes, e.g. 3
        /// inserts and 2 updates give 5.
        /// </summary>
        public BusinessResult ImportPhytoUses(PhytoUseCollection usesToInsert, PhytoUseCollection usesToUpdate, out int reallyImported)
        {
            BusinessResult businessResult = new BusinessResult();
            PhytoDalService phytoDalService = new PhytoDalService();
            // Both DAL calls get this filter, so both use PhytoUseSource.External.
            PhytoUseFilter filter = new PhytoUseFilter { PhytoUseSource = PhytoUseSource.External };
            reallyImported = 0;

            using (TransactionScope scopeHelper = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();
                    if (businessResult.IsSuccess
                        && !usesToInsert.IsEmpty())
                    {
                        phytoDalService.AddPhytoUses(usesToInsert, filter, connect);
                    }
                    if (businessResult.IsSuccess
                        && !usesToUpdate.IsEmpty())
                    {
                        phytoDalService.UpdatePhytoUses(usesToUpdate, filter, connect);
                    }
                    if (businessResult.IsSuccess)
                    {
                        reallyImported = reallyImported + usesToInsert.Count + usesToUpdate.Count;
                    }

                }
                // Complete() runs after the connection is disposed but before the scope is, and
                // the work commits when the scope is disposed.
                if (businessResult.IsSuccess)
                {
                    scopeHelper.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Delegates to the static PhytoDalService.GetPhytoUseIds; no transaction or connection is
        /// opened here.
        /// </summary>
        public BusinessResult<List<Guid>> GetPhytoUsesIds()
        {
            return PhytoDalService.GetPhytoUseIds();
        }

        /// <summary>
        /// Saves plot associations for an import under Concept.ThirdFarm. An empty list returns at
        /// once, before any deletion, so existing associations stay. Entries without a PlotId or a
        /// Code are skipped. Violations from later loads and saves accumulate in businessResult
        /// without stopping the loop.
        /// </summary>
        public void SavePlotsAssociations(List<PlotRecognition> associations, Guid importId, bool deleteAssociation, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            ParameterHelper.CheckNullParameter(associations, "associations");
            ParameterHelper.CheckNullParameter(importId, "importId");
            if (!associations.Any())
            {
                return;
            }
            if (deleteAssociation)
            {
                var ieDalService = new IEDalService();
                // Runs before any new association is saved, with the same concept and import id;
                // its violations end the method, so no saves follow.
                ieDalService.DeleteCreateAssociation(Concept.ThirdFarm, importId, businessResult);
                if (businessResult.HasViolations())
                {
                    return;
                }
            }
            // One dictionary is reused for every plot; Clear() before each Add keeps VAR_PLOT_NAME
            // from throwing on a duplicate key.
            Dictionary<string, string> variables = new Dictionary<string, string>();

            foreach (var plot in associations)
            {
                // PlotId is needed for the farm lookup and the saved key, Code for the plot name.
                if (!GuidHelper.IsNullOrEmpty(plot.PlotId)
                    && !string.IsNullOrEmpty(plot.Code))
                {
                    Guid farmId;
                    if (GuidHelper.IsNullOrEmpty(plot.FarmId))
                    {
                        // FarmId not filled => Recover the farmId from plot
                        LoadParcelsService loadParcelsService = new LoadParcelsService();
                        LookupPlotFilter lookupPlotFilter = new LookupPlotFilter { PlotInfoLevels = PlotInfoLevels.onlyLocalizationInformation, LoadingLevel = LoadingLevel.Light, IdsToLoad = new HashSet<Guid> { plot.PlotId.Value } };
                        // The load result is merged into the shared businessResult, so
                        // violations gathered earlier in the loop are kept. First() throws if the
                        // plot is not found.
                        farmId = loadParcelsService.LoadMainPlots(lookupPlotFilter, out BusinessResult loadPlotsBr).First().FarmId;
                        businessResult.Merge(loadPlotsBr);
                    }
                    else
                    {
                        farmId = plot.FarmId;
                    }
                    variables.Clear();
                    // The name joins code, farm id and harvest year id with no separator, e.g.
                    // code P1 and farm id F give "P1F" followed by the harvest year id.
                    variables.Add("VAR_PLOT_NAME", plot.Code + farmId + plot.HarvestYearId);
                    // plot.PlotId.ToString() gives the guid text of the nullable id, which was
                    // checked non-empty above.
                    IEDalService.SaveAssociation(variables,
                                                 plot.AssociationId,
                                                 plot.PlotId.ToString(),
                                                 Concept.ThirdFarm,
                                                 importId,
                                                 businessResult,
                                                 new IEFilter());
                }
            }
        }

        /// <summary>
        /// Imports fertilizers in two passes, additions first and then updates. Each fertilizer is
        /// checked and saved on its own with no shared transaction here, so earlier successes stay
        /// when a later one fails. The function rights are loaded once and used only by the
        /// addition pass. Both counters count successful saves only, and all violations end up in
        /// the returned result.
        /// </summary>
        public BusinessResult ImportFertilizers(List<Fertilizer> added, List<Fertilizer> updated, out int reallyImported, out int reallyUpdated)
        {
            BusinessResult businessResult = new BusinessResult();
            FertilizerDalService fertiDalService = new FertilizerDalService();
            // GetFunctions writes its own problems into businessResult, so they are part of the
            // returned result.
            FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, businessResult, false);
            reallyImported = ManagedAddedFertilizerElements(added, fertiDalService, functionManager, businessResult);
            reallyUpdated = ManagedUpdatedFertilizerElements(updated, fertiDalService, businessResult);
            return businessResult;
        }

        /// <summary>
        /// For each new fertilizer, it fills FertiFertilizerId from the referential and defaults
        /// the livestock origin when right "241" is not of type None. It then loads the supply kind
        /// and that kind's component data unit, runs the rule chain and saves the fertilizer alone.
        /// A null or empty list returns 0.
        /// </summary>
        private static int ManagedAddedFertilizerElements(List<Fertilizer> added, FertilizerDalService fertiDalService, FunctionManager functionManager, BusinessResult businessResult)
        {
            int importedCounter = 0;
            if (added != null && added.Count > 0)
            {
                // Stays null: CheckFertilizersRules receives it by value and builds its own
                // instance on each call.
                FertilizerRuleService fertilizerRuleService = null;
                foreach (Fertilizer fertiToAdd in added)
                {
                    // A fresh result per fertilizer keeps one fertilizer's violations from
                    // blocking the next.
                    BusinessResult br = new BusinessResult();
                    SetFertiFertilizer(fertiToAdd, functionManager);
                    if (!FunctionManagerServerHelper.IsRightTypeNone(functionManager, "241"))
                    {
                        FertilizerRule.SetDefaultFertilizerLivestockOrigin(fertiToAdd);
                    }
                    // A one-item collection, because the rule service and the DAL take
                    // collections.
                    FertilizerCollection fertiTab = new FertilizerCollection { fertiToAdd };
                    LookupSupplyKindFilter lookupSupplyKindFilter = new LookupSupplyKindFilter { LoadingLevel = LoadingLevel.Light, IdsToLoad = new HashSet<int> { fertiToAdd.SupplyDescription.SupplyKindId } };
                    var supplyKind = new LoadSupplyService().LoadSupplyKinds(lookupSupplyKindFilter, out BusinessResult brLocal);
                    br.Merge(brLocal);
                    LoadListService loadListService = new LoadListService();
                    // supplyKind[0] throws if the supply kind id matched nothing.
                    LookupUnitFilter lookupUnitFilter = new LookupUnitFilter { LoadingLevel = LoadingLevel.Light, IdsToLoad = new HashSet<Guid> { supplyKind[0].ComponentDataUnitId } };
                    var listUnit = loadListService.LoadUnits(lookupUnitFilter, out brLocal).ToList();
                    br.Merge(brLocal);
                    // br is passed by ref because the rule chain may replace it, not only merge
                    // into it.
                    CheckFertilizersRules(fertiToAdd, fertiTab, fertilizerRuleService, listUnit, ref br);
                    if (!br.HasViolations())
                    {
                        // An empty image id is filled from the fertilizer's own supply kind before
                        // the save.
                        if (GuidHelper.IsNullOrEmpty(fertiToAdd.SupplyDescription.ImageId))
                        {
                            fertiToAdd.SupplyDescription.ImageId = supplyKind.First(supplyKind => supplyKind.Id == fertiToAdd.SupplyDescription.SupplyKindId).ImageId;
                        }
                        // The save result replaces br, so once the checks pass, only the save
                        // decides whether the counter moves.
                        br = fertiDalService.AddFertilizers(fertiTab, new FertilizerFilter());
                        if (!br.HasViolations())
                        {
                            importedCounter++;
                        }
                    }
                    // Runs for every fertilizer, failed or not, so its violations reach the shared
                    // result with the supply name added.
                    ComputeFertilizerBr(br, fertiToAdd, businessResult);
                }
            }
            return importedCounter;
        }

        /// <summary>
        /// Follows the same flow as the add path, without the FertiFertilizer lookup and the
        /// livestock default. A null or empty list returns 0.
        /// </summary>
        private static int ManagedUpdatedFertilizerElements(List<Fertilizer> updated, FertilizerDalService fertiDalService, BusinessResult businessResult)
        {
            int updatedCounter = 0;
            if (updated != null && updated.Count > 0)
            {
                FertilizerRuleService fertilizerRuleService = null;
                // Built once and reused for every item; it names description, component data sets,
                // FertiFertilizer and the chemical referent as the info levels of the update.
                FertilizerFilter updateFilter = new FertilizerFilter { FertilizerInfoLevels = (((FertilizerInfoLevels.Description | FertilizerInfoLevels.ComponentDataSets) | FertilizerInfoLevels.FertiFertilizer) | FertilizerInfoLevels.PrescriptionChemicalReferent) };
                foreach (Fertilizer fertiToUpdate in updated)
                {
                    BusinessResult br = new BusinessResult();
                    FertilizerCollection fertiTab = new FertilizerCollection { fertiToUpdate };
                    LookupSupplyKindFilter lookupSupplyKindFilter = new LookupSupplyKindFilter { LoadingLevel = LoadingLevel.Light, IdsToLoad = new HashSet<int> { fertiToUpdate.SupplyDescription.SupplyKindId } };
                    var supplyKind = new LoadSupplyService().LoadSupplyKinds(lookupSupplyKindFilter, out BusinessResult brLocal);
                    br.Merge(brLocal);
                    LoadListService loadListService = new LoadListService();
                    LookupUnitFilter lookupUnitFilter = new LookupUnitFilter { LoadingLevel = LoadingLevel.Light, IdsToLoad = new HashSet<Guid> { supplyKind[0].ComponentDataUnitId } };
                    var listUnit = loadListService.LoadUnits(lookupUnitFilter, out brLocal).ToList();
                    br.Merge(brLocal);
                    CheckFertilizersRules(fertiToUpdate, fertiTab, fertilizerRuleService, listUnit, ref br);
                    if (!br.HasViolations())
                    {
                        if (GuidHelper.IsNullOrEmpty(fertiToUpdate.SupplyDescription.ImageId))
                        {
                            fertiToUpdate.SupplyDescription.ImageId = supplyKind.First(supplyKind => supplyKind.Id == fertiToUpdate.SupplyDescription.SupplyKindId).ImageId;
                        }
                        br = fertiDalService.UpdateFertilizers(fertiTab, updateFilter);
                        if (!br.HasViolations())
                        {
                            updatedCounter++;
                        }
                    }
                    ComputeFertilizerBr(br, fertiToUpdate, businessResult);
                }
            }
            return updatedCounter;
        }

        /// <summary>
        /// Copies FertiFertilizerId from the referential supply the fertilizer points to. Nothing
        /// changes when ReferentialSupplyId is null or no referential fertilizer matches, and only
        /// the loaded value is used.
        /// </summary>
        private static void SetFertiFertilizer(Fertilizer ferti, FunctionManager functionManager)
        {
            //Recover FertiFertilizerId
            if (ferti.SupplyDescription.ReferentialSupplyId != null && ferti.SupplyDescription.ReferentialSupplyId.HasValue)
            {
                var fertiToLoadIds = new HashSet<Guid> { ferti.SupplyDescription.ReferentialSupplyId.Value };
                LoadSupplyService loadFertilizerService = new LoadSupplyService();
                LookupSupplyFilter filter = new LookupSupplyFilter
                {
                    IdsToLoad = fertiToLoadIds,
                    DataKinds = DataKinds.Application, // Only the referentials
                    LoadingLevel = LoadingLevel.Light,
                    SupplyCategories = SupplyCategories.Fertilizer,
                };
                var fertiFertilizerFound = loadFertilizerService.LoadSupplies(filter, functionManager, null).Value.FirstOrDefault();
                if (fertiFertilizerFound != null)
                {
                    ferti.Description.FertiFertilizerId = fertiFertilizerFound.FertiFertilizerId;
                }
            }
        }
        /// <summary>
        /// Runs up to four checks in order: required fields, then the first component data set
        /// against the unit parsed from the first unit's symbol at Alarm level, then the
        /// collection-wide fertilizer rules, then the nitrogen kind. Each stage runs only if br has
        /// no violations so far. Each stage after the first replaces br, so the caller gets the
        /// result of the last stage that ran. units.First() throws on an empty unit list.
        /// </summary>
        private static void CheckFertilizersRules(Fertilizer ferti, FertilizerCollection fertis, FertilizerRuleService fertiRule, IEnumerable<LookupUnit> units, ref BusinessResult br)
        {
            // fertiRule is a value parameter, so an instance made here is not seen by the caller.
            if (fertiRule == null)
                fertiRule = new FertilizerRuleService();

            BusinessResult tmpBusinessResult = new FertilizerRule().CheckRequiredFields(ferti);
            br.Merge(tmpBusinessResult);

            if (!br.HasViolations())
            {
                br = FertilizerRule.CheckFertilizerComponentDataSet(ferti.ComponentDataSets[0].Description, EnumHelperPV.EnumValueOf<FertilizerComponentDataSetUnit>(units.First().Symbol), BusinessViolationLevel.Alarm);
            }

            if (!br.HasViolations())
            {
                br = fertiRule.CheckFertilizers(fertis, (FertilizerInfoLevels.FertiFertilizer | FertilizerInfoLevels.ComponentDataSets | FertilizerInfoLevels.Description), false);
            }

            if (!br.HasViolations())
            {
                br = FertilizerRuleService.CheckFertilizerNitrogenFertilizerKind(fertis);
            }
        }
        /// <summary>
        /// Folds one fertilizer's result into finalBr. Value-in-range violations get the supply
        /// name and a field label put in front of their message, separated by four spaces. All
        /// other violations go to finalBr as they are, except FertilizerUnitReferential ones, which
        /// are collapsed into one new Alarm consistency violation for this fertilizer.
        /// </summary>
        private static void ComputeFertilizerBr(BusinessResult br, Fertilizer ferti, BusinessResult finalBr)
        {
            // ADD SUPPLY NAME IN INNER MESSAGE
            if (br.HasViolations())
            {
                BusinessViolationCollection allViolations = br.AllViolations();
                for (int j = 0; j < allViolations.Count; j++)
                {
                    // Only the first resource id of each violation is compared.
                    if (allViolations[j].IdResource[0] == "Common.Message.ValueInRangeError")
                    {
                        if (allViolations[j].PropertyName == "OrganicMatter")
                        {
                            allViolations[j].Message = ferti.SupplyDescription.Name + "    " + ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.OrganicMatter") + "    " + allViolations[j].Message;
                        }
                        else if (allViolations[j].PropertyName == "DryMatter")
                        {
                            // Example: for a supply named Compost and a DryMatter violation, the
                            // message becomes Compost, four spaces, the localized DryMatter label,
                            // four spaces, then the original message.
                            allViolations[j].Message = ferti.SupplyDescription.Name + "    " + ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.DryMatter") + "    " + allViolations[j].Message;
                        }
                        else
                        {
                            // Other properties use the raw property name as the label.
                            allViolations[j].Message = ferti.SupplyDescription.Name + "    " + allViolations[j].PropertyName + "    " + allViolations[j].Message;
                        }
                    }
                }
            }

            // Tracks whether this call already added the unit-referential violation, so several of
            // them become one entry.
            bool hasAlreadyReferentialUnitMessage = false;
            if (br.AllViolations() != null)
            {
                foreach (BusinessViolation vi in br.AllViolations())
                {
                    if (object.Equals(vi.IdResource[0], "Core.Supply.Fertilizer.Message.FertilizerUnitReferential"))
                    {
                        if (!hasAlreadyReferentialUnitMessage)
                        {
                            hasAlreadyReferentialUnitMessage = true;
                            // The added violation is a new one, not vi, at Alarm level and under
                            // the consistency error kind.
                            finalBr.Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Alarm, "Core.Supply.Fertilizer.Message.FertilizerUnitReferential");
                        }
                    }
                    else
                    {
                        finalBr.Violations.Add(vi);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if a third with this national identification exists in the current domain.
        /// On a SqlException the result is analysed and returned with its violations.
        /// </summary>
        public BusinessResult<bool> CheckSiretReceiver(string receiverSiret)
        {
            // Starts false; with no matching row it stays false.
            BusinessResult<bool> result = new BusinessResult<bool>
            {
                Value = false
            };

            // The query only reads, so the scope is disposed without Complete() and nothing is
            // committed.
            using (TransactionScope scopeHelper = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    // Matching is exact equality on NationalIdentification within the domain; only
                    // existence matters, so the first row read returns true.
                    var sqlTxt = "SELECT PV.Third.NationalIdentification " +
                                 "FROM PV.Third " +
                                 "WHERE PV.Third.NationalIdentification = @SiretReceiver AND DomainId = @DomainId;";

                    try
                    {
                        using (var createSqlCommand = connect.CreateSqlCommand(sqlTxt))
                        {
                            createSqlCommand.Parameters.Clear();
                            createSqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            createSqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@SiretReceiver", receiverSiret, false));
                            using (var reader = createSqlCommand.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    result.Value = true;
                                    return result;
                                }
                            }
                        }
                    }
                    catch (Microsoft.Data.SqlClient.SqlException ex)
                    {
                        // The analyser puts the SQL error into result, which is returned at once.
                        SqlDataExceptionHandlerFarm analyser = new SqlDataExceptionHandlerFarm();
                        analyser.Analyze(ex, result);
                        return result;
                    }

                }
            }
            return result;
        }

        /// <summary>
        /// Returns the national identifications of the given farms, with their PAC identifications
        /// in pacages. The two lists are parallel: index i of both comes from the same row. A farm
        /// id with no matching Third and Farm rows in the domain adds nothing, so the lists can be
        /// shorter than farmIds. Their order comes from the query, which has no ORDER BY.
        /// </summary>
        public BusinessResult<List<string>> LoadFarmSirets(List<Guid> farmIds, out List<string> pacages)
        {
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(farmIds, "farmIds");
            var result = new BusinessResult<List<string>>();
            pacages = new List<string>();
            var siretsTab = new List<string>();
            // An empty id list returns empty lists without opening a connection or a transaction.
            if (farmIds.Count == 0)
            {
                result.Value = siretsTab;
                return result;
            }

            // The query only reads, like CheckSiretReceiver, and the scope is not completed.
            using (TransactionScope scopeHelper = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    // The inner join drops thirds that have no Farm row; the ids arrive as a
                    // table-valued parameter read with SELECT Id.
                    var sqlTxt = @"SELECT PV.Third.NationalIdentification , Farm.PACIdentification
                                                FROM PV.Third 
                                                INNEr JOIN PV.Farm On Farm.FarmId = Third.Id
                                                WHERE PV.Third.Id IN (SELECT Id FROM @FarmIds) AND Third.DomainId = @DomainId;";

                    try
                    {
                        using (var createSqlCommand = connect.CreateSqlCommand(sqlTxt))
                        {
                            createSqlCommand.Parameters.Clear();
                            createSqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            createSqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));

                            using (var reader = createSqlCommand.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Both values are added for every row, keeping the two lists
                                    // the same length.
                                    siretsTab.Add(SqlQueryService.GetStringFromDataReader(reader, "NationalIdentification"));
                                    pacages.Add(SqlQueryService.GetStringFromDataReader(reader, "PACIdentification"));
                                }
                            }
                        }
                    }
                    catch (Microsoft.Data.SqlClient.SqlException ex)
                    {
                        SqlDataExceptionHandlerFarm analyser = new SqlDataExceptionHandlerFarm();
                        analyser.Analyze(ex, result);
                        // On a SqlException the analysed result is returned with empty lists.
                        pacages.Clear();
                        siretsTab.Clear();
                        result.Value = siretsTab;
                        return result;
                    }

                }
            }
            result.Value = siretsTab;
            return result;
        }

    }
}
