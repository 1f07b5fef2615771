/*
 * Turns synchronization data into the JSON rows exchanged with a smartphone, as one part of the
 * partial SyncPCFormatService class. Actions become intervention rows plus child rows, and every
 * child row carries the intervention id, and the parent id where it has one, so the rows can be
 * joined again. Global crop, supply and operation lists come from GetEntitiesFromPCFormat and are
 * expanded into link rows. A work file header and a settings row complete the exchange. Every
 * method writes into a JsonFolderDataExchange the caller passes in, and AddJsonWorkFile and
 * AddJsonSettings set the shared _pcFormatNode field before they do any work.
 */
namespace Lanlavik.PV.Core.Mobility
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common.List.Crop;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Common.Supply;
    using Lanlavik.PV.Common.UserDirectory;
    using Lanlavik.PV.Core.List;
    using Lanlavik.PV.Core.Map;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.Progiciel.Data.Authentication;
    using Lanlavik.Progiciel.Data.Licence;
    using Lanlavik.Progiciel.ServiceModel;
    using Lanlavik.ServiceModel.Configuration;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Mobility;
    using Lanlavik.PV.Common.Mobility.Json;
    using Lanlavik.PV.Common.Threshold;
    using Lanlavik.PV.Core.Settings;
    using Lanlavik.PV.Common.List.Crop;
    using Lanlavik.PV.Common.List.Operation;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Supply;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;
    using System.Linq;
    using Lanlavik.PV.Common.List.Target;
    using Lanlavik.PV.Core.List.Target;

    public partial class SyncPCFormatService
    {

        #region Actions

        /// <summary>
        /// Flattens each action into a tree of JSON rows and appends them to the exchange's
        /// intervention lists. This method only calls Add, so the caller must create those lists
        /// first. The actions argument is a non-generic IEnumerable, and foreach casts each element
        /// to Action, so an element of any other type throws InvalidCastException.
        /// </summary>
        public void ConvertActionsInJsonEntities(JsonFolderDataExchange smartphoneFolderDataExchange, IEnumerable actions, Lanlavik.PV.Common.Mobility.SyncStatus syncStatus)
        {
            // A null sequence leaves the exchange unchanged, while an empty one adds no rows.
            if (actions == null)
                return;

            foreach (Lanlavik.PV.Common.Action.Action action in actions)
            {
                // SyncPCFormatRule maps the action from its DataxEntity form to its JData form
                // using the Intervention node definition, and that produces the row's Id, which
                // every child row below reuses.
                JsonIntervention jsonIntervention = this.SyncPCFormatRule.ConvertPCFormatEntity<Lanlavik.PV.Common.Action.Action, JsonIntervention>(EntityKind.DataxEntity, action, EntityKind.JData, PCFormatNode.Intervention);
                // The same sync status, stored as its data value, is stamped on every intervention
                // converted in this call.
                jsonIntervention.SyncStatus = Lanlavik.Data.EnumHelper.GetDataValue<SyncStatus>(syncStatus);
                smartphoneFolderDataExchange.Interventions.Add(jsonIntervention);

                // InterventionPlots
                if (action.ActionPlots != null)
                {
                    // Order is the zero-based position of the plot within its own action and
                    // starts again for each action, so an action with three plots gives its plots
                    // 0, 1 and 2.
                    int order = 0;
                    foreach (Lanlavik.PV.Common.Action.ActionPlot actionplot in action.ActionPlots)
                    {
                        JsonInterventionPlot jsonInterventionPlot = this.SyncPCFormatRule.ConvertPCFormatEntity<ActionPlot, JsonInterventionPlot>(EntityKind.DataxEntity, actionplot, EntityKind.JData, PCFormatNode.InterventionPlot);
                        // The plot row is linked through the converted intervention's Id and not
                        // through any field of the source plot.
                        jsonInterventionPlot.InterventionId = jsonIntervention.Id;
                        jsonInterventionPlot.Order = order;
                        smartphoneFolderDataExchange.InterventionPlots.Add(jsonInterventionPlot);
                        order++;
                    }
                }

                // InterventionSupplies / InterventionPlotSupplies
                if (action.ActionSupplies != null)
                {
                    foreach (Lanlavik.PV.Common.Action.ActionSupply actionSupply in action.ActionSupplies)
                    {
                        // Each supply becomes an intervention-supply row, and its per-plot details
                        // follow just after it in the plot-supply list.
                        JsonInterventionSupply jsonInterventionSupply = this.SyncPCFormatRule.ConvertPCFormatEntity<ActionSupply, JsonInterventionSupply>(EntityKind.DataxEntity, actionSupply, EntityKind.JData, PCFormatNode.InterventionSupply);
                        jsonInterventionSupply.InterventionId = jsonIntervention.Id;
                        smartphoneFolderDataExchange.InterventionSupplies.Add(jsonInterventionSupply);

                        // The counter starts again for each supply, so two supplies with two plot
                        // details each produce orders 0, 1, 0, 1, which are unique only within one
                        // supply.
                        int order = 0;
                        foreach (Lanlavik.PV.Common.Action.ActionSupportSupply actionSupportSupply in actionSupply.ActionSupportProdFacts)
                        {
                            JsonInterventionPlotSupply jsonInterventionPlotSupply = this.SyncPCFormatRule.ConvertPCFormatEntity<ActionSupportSupply, JsonInterventionPlotSupply>(EntityKind.DataxEntity, actionSupportSupply, EntityKind.JData, PCFormatNode.InterventionPlotSupply);
                            jsonInterventionPlotSupply.InterventionId = jsonIntervention.Id;
                            // SupplyId is copied from the converted parent supply row, so each
                            // plot row always matches the supply it was listed under.
                            jsonInterventionPlotSupply.SupplyId = jsonInterventionSupply.SupplyId;
                            jsonInterventionPlotSupply.Order = order;
                            order++;
                            smartphoneFolderDataExchange.InterventionPlotSupplies.Add(jsonInterventionPlotSupply);
                        }
                    }
                }

                // InterventionHarvests / InterventionPlotHarvests
                if (action.ActionHarvests != null)
                {
                    foreach (Lanlavik.PV.Common.Action.ActionHarvest actionHarvest in action.ActionHarvests)
                    {
                        // Harvests follow the same parent-then-children pattern as supplies, with
                        // a third level of movements below each plot row.
                        JsonInterventionHarvest jsonInterventionHarvest = this.SyncPCFormatRule.ConvertPCFormatEntity<ActionHarvest, JsonInterventionHarvest>(EntityKind.DataxEntity, actionHarvest, EntityKind.JData, PCFormatNode.InterventionHarvest);
                        jsonInterventionHarvest.InterventionId = jsonIntervention.Id;
                        smartphoneFolderDataExchange.InterventionHarvests.Add(jsonInterventionHarvest);

                        // The order starts again for each harvest, the same way it does for
                        // supplies.
                        int order = 0;
                        foreach (Lanlavik.PV.Common.Action.ActionSupportHarvest actionSupportHarvest in actionHarvest.ActionSupportProdFacts)
                        {
                            JsonInterventionPlotHarvest jsonInterventionPlotHarvest = this.SyncPCFormatRule.ConvertPCFormatEntity<ActionSupportHarvest, JsonInterventionPlotHarvest>(EntityKind.DataxEntity, actionSupportHarvest, EntityKind.JData, PCFormatNode.InterventionPlotHarvest);
                            jsonInterventionPlotHarvest.InterventionId = jsonIntervention.Id;
                            // HarvestId comes from the converted parent harvest row, which keeps
                            // the plot rows and movement rows consistent with it.
                            jsonInterventionPlotHarvest.HarvestId = jsonInterventionHarvest.HarvestId;
                            jsonInterventionPlotHarvest.Order = order;
                            order++;
                            smartphoneFolderDataExchange.InterventionPlotHarvests.Add(jsonInterventionPlotHarvest);

                            // InterventionPlotHarvestMovements
                            foreach (Lanlavik.PV.Common.Action.HarvestMovement harvestMovement in actionSupportHarvest.HarvestMovements)
                            {
                                // Each movement is keyed by intervention, harvest and support ids
                                // taken from the rows already converted above it, so it is joined
                                // to its plot harvest row and not to the source objects.
                                JsonInterventionPlotHarvestMovement jsonInterventionPlotHarvestMovement = this.SyncPCFormatRule.ConvertPCFormatEntity<HarvestMovement, JsonInterventionPlotHarvestMovement>(EntityKind.DataxEntity, harvestMovement, EntityKind.JData, PCFormatNode.InterventionPlotHarvestMovement);
                                jsonInterventionPlotHarvestMovement.InterventionId = jsonIntervention.Id;
                                jsonInterventionPlotHarvestMovement.HarvestId = jsonInterventionHarvest.HarvestId;
                                // SupportId is read from the plot harvest row after conversion, so
                                // it reflects whatever the conversion put there.
                                jsonInterventionPlotHarvestMovement.SupportId = jsonInterventionPlotHarvest.SupportId;
                                smartphoneFolderDataExchange.InterventionPlotHarvestMovements.Add(jsonInterventionPlotHarvestMovement);
                            }
                        }
                    }
                }

                // Temp workers
                if (action.ActionThirds != null)
                {
                    foreach (Lanlavik.PV.Common.Action.ActionThird actionThird in action.ActionThirds)
                    {
                        // Each temporary worker entry becomes an intervention-labour row, and its
                        // LabourId is later copied onto every per-plot labour row.
                        JsonInterventionLabour jsonRealizedWorker = this.SyncPCFormatRule.ConvertPCFormatEntity<ActionThird, JsonInterventionLabour>(EntityKind.DataxEntity, actionThird, EntityKind.JData, PCFormatNode.InterventionLabour);
                        jsonRealizedWorker.InterventionId = jsonIntervention.Id;
                        smartphoneFolderDataExchange.InterventionLabours.Add(jsonRealizedWorker);

                        // The order starts again for each worker, so it numbers that worker's
                        // plots from zero.
                        int order = 0;
                        foreach (Lanlavik.PV.Common.Action.ActionSupportThird actionSupportThird in actionThird.ActionSupportProdFacts)
                        {
                            JsonInterventionPlotLabour jsonRealizedWorkerPlot = this.SyncPCFormatRule.ConvertPCFormatEntity<ActionSupportThird, JsonInterventionPlotLabour>(EntityKind.DataxEntity, actionSupportThird, EntityKind.JData, PCFormatNode.InterventionPlotLabour);
                            jsonRealizedWorkerPlot.InterventionId = jsonIntervention.Id;
                            // LabourId links the plot row to its parent worker row, the same way
                            // SupplyId and HarvestId link the rows above.
                            jsonRealizedWorkerPlot.LabourId = jsonRealizedWorker.LabourId;
                            jsonRealizedWorkerPlot.Order = order;
                            order++;
                            smartphoneFolderDataExchange.InterventionPlotLabours.Add(jsonRealizedWorkerPlot);
                        }
                    }
                }

                // Equipments
                if (action.ActionEquipments != null)
                {
                    foreach (Lanlavik.PV.Common.Action.ActionEquipment actionEquipment in action.ActionEquipments)
                    {
                        // Equipment follows the same pattern: one parent row per equipment, then
                        // ordered per-plot rows that carry its EquipmentId.
                        JsonInterventionEquipment jsonInterventionEquipment = this.SyncPCFormatRule.ConvertPCFormatEntity<ActionEquipment, JsonInterventionEquipment>(EntityKind.DataxEntity, actionEquipment, EntityKind.JData, PCFormatNode.InterventionEquipment);
                        jsonInterventionEquipment.InterventionId = jsonIntervention.Id;
                        smartphoneFolderDataExchange.InterventionEquipments.Add(jsonInterventionEquipment);

                        int order = 0;
                        foreach (Lanlavik.PV.Common.Action.ActionSupportEquipment actionSupportEquipment in actionEquipment.ActionSupportProdFacts)
                        {
                            JsonInterventionPlotEquipment jsonInterventionPlotEquipment = this.SyncPCFormatRule.ConvertPCFormatEntity<ActionSupportEquipment, JsonInterventionPlotEquipment>(EntityKind.DataxEntity, actionSupportEquipment, EntityKind.JData, PCFormatNode.InterventionPlotEquipment);
                            jsonInterventionPlotEquipment.InterventionId = jsonIntervention.Id;
                            // EquipmentId is taken from the converted equipment row.
                            jsonInterventionPlotEquipment.EquipmentId = jsonInterventionEquipment.EquipmentId;
                            jsonInterventionPlotEquipment.Order = order;
                            order++;
                            smartphoneFolderDataExchange.InterventionPlotEquipments.Add(jsonInterventionPlotEquipment);
                        }
                    }
                }

                // Documents
                if (action.ActionDocuments != null)
                {
                    foreach (Lanlavik.PV.Common.Action.ActionDocument actionDocument in action.ActionDocuments)
                    {
                        // Documents produce a single level of rows, linked only by InterventionId,
                        // with no order and no nested rows.
                        JsonInterventionDocument jsonInterventionPlot = this.SyncPCFormatRule.ConvertPCFormatEntity<ActionDocument, JsonInterventionDocument>(EntityKind.DataxEntity, actionDocument, EntityKind.JData, PCFormatNode.InterventionDocument);
                        jsonInterventionPlot.InterventionId = jsonIntervention.Id;
                        smartphoneFolderDataExchange.InterventionDocuments.Add(jsonInterventionPlot);
                    }
                }
            }
        }

        #endregion

        #region Lists

        /// <summary>
        /// Get JsonCropLists
        /// </summary>
        /// <param name="deviceSyncFilter">DeviceSyncFilter</param>
        /// <param name="smartphoneFolderDataExchange">JsonFolderDataExchange</param>
        /// <param name="syncDirection">SyncMobilityDirection</param>
        /// <returns>Success OR Failed</returns>
        internal BusinessResult GetJsonCropLists(DeviceSyncFilter deviceSyncFilter, JsonFolderDataExchange smartphoneFolderDataExchange, SyncMobilityDirection syncDirection, Connect connect = null)
        {
            #region Load all global lists

            // Holds the load outcome, which the method returns as it is, because filling the stage
            // rows never changes it.
            BusinessResult businessResult;

            Lanlavik.PV.Common.List.Crop.CropCollection crops = new Lanlavik.PV.Common.List.Crop.CropCollection();

            System.Collections.IEnumerable mandatoryCropListByCountry;
            System.Collections.IEnumerable mandatoryCropLisByPG;
            System.Collections.IEnumerable mandatoryCropLisByFarmer;
            System.Collections.IEnumerable mandatoryCropLisByPlot;

            // GetEntitiesFromPCFormat returns four lists through its out parameters, in the order
            // plot, country, PG, farmer. Only the country and PG lists are used here. Crop ids are
            // nullable, so the key selector reads Id.Value.
            businessResult = GetEntitiesFromPCFormat<Crop, Guid>(EntityKind.DataxEntity, deviceSyncFilter, null, PCFormatNode.Crop, ThresholdConcept.Unknown, item => item.Id.Value, syncDirection, PCFormatCropProperty.Id, null, out mandatoryCropLisByPlot, out mandatoryCropListByCountry, out mandatoryCropLisByPG, out mandatoryCropLisByFarmer, connect);

            // Each list is added only when it is not null, so if both are null, crops stays empty
            // and no stage rows are produced.
            if (mandatoryCropListByCountry != null)
                crops.AddRange(mandatoryCropListByCountry as IEnumerable<Crop>);
            if (mandatoryCropLisByPG != null)
                crops.AddRange(mandatoryCropLisByPG as IEnumerable<Crop>);

            #endregion

            #region Fill JsonCropVegetativeStages

            // The stage list is replaced rather than appended to, so calling this method again
            // discards earlier rows.
            smartphoneFolderDataExchange.CropVegetativeStages = new System.Collections.Generic.List<Lanlavik.PV.Common.Mobility.Json.JsonCropVegetativeStage>();

            foreach (Crop item in crops)
            {
                if (item.GrowthStages != null)
                {
                    // One row is written for each crop and growth stage pair, so a crop with three
                    // stages yields three rows, and both ids are formatted by GetFormatedGuid.
                    foreach (GrowthStage growthStage in item.GrowthStages)
                        smartphoneFolderDataExchange.CropVegetativeStages.Add(new JsonCropVegetativeStage() { CropId = this.SyncPCFormatRule.GetFormatedGuid(item.Id.Value), VegetativeStageId = this.SyncPCFormatRule.GetFormatedGuid(growthStage.Id) });
                }
            }

            #endregion

            // Stage rows are filled from whatever lists came back, even when the result reports a
            // failure.
            return businessResult;
        }

        internal BusinessResult GetJsonSupplyList(DeviceSyncFilter deviceSyncFilter, JsonFolderDataExchange smartphoneFolderDataExchange, SyncMobilityDirection syncDirection, Connect connect = null)
        {
            #region Get Supply list
            
            // Holds the outcome of loading the supplies and is returned unchanged at the end.
            BusinessResult businessResult;
            
            SupplyCollection supplies = new SupplyCollection();
            System.Collections.IEnumerable mandatorySupplyListByCountry;
            System.Collections.IEnumerable mandatorySupplyLisByPG;
            System.Collections.IEnumerable mandatorySupplyListByFarmer;
            System.Collections.IEnumerable mandatorySupplyLisByPlot;

            // Get Supply Data
            businessResult = GetEntitiesFromPCFormat<Supply, Guid>(EntityKind.DataxEntity, deviceSyncFilter, null, PCFormatNode.Supply, ThresholdConcept.Unknown, item => item.Id, syncDirection, PCFormatSupplyProperty.Id, null, out mandatorySupplyLisByPlot, out mandatorySupplyListByCountry, out mandatorySupplyLisByPG, out mandatorySupplyListByFarmer, connect);

            if (mandatorySupplyListByCountry != null)
                supplies.AddRange(mandatorySupplyListByCountry as IEnumerable<Supply>);
            if (mandatorySupplyLisByPG != null)
                supplies.AddRange(mandatorySupplyLisByPG as IEnumerable<Supply>);

            #endregion
            #region Fill JsonGlobalSupplyList

            // Both lists are replaced on every call, so rows from an earlier call are discarded.
            smartphoneFolderDataExchange.SupplyToxicities = new System.Collections.Generic.List<JsonSupplyToxicity>();
            smartphoneFolderDataExchange.SupplyRiskPhrases = new System.Collections.Generic.List<JsonSupplyRiskPhrase>();

            foreach (Supply item in supplies)
            {
                // Get supply toxicities
                if (item.ToxicityDescription != null)
                {
                    // GetAllSelectedItems expands the supply's combined Toxicities value into the
                    // individual values selected in it, and each one becomes its own row.
                    foreach (var toxicity in EnumHelperPV.GetAllSelectedItems<Toxicities>(item.ToxicityDescription.Toxicities))
                    {
                        // UNKNOWN is never written, so a supply whose only selected value is
                        // UNKNOWN produces no toxicity rows.
                        if (toxicity != Toxicities.UNKNOWN)
                            smartphoneFolderDataExchange.SupplyToxicities.Add(new JsonSupplyToxicity() { SupplyId = this.SyncPCFormatRule.GetFormatedGuid(item.Id), ToxicityId = Lanlavik.Data.EnumHelper.GetDataValue<Toxicities>(toxicity) });
                    }
                }

                // Get supply risk phrases
                if (item.RiskAndSafetyPhrasesDescription != null && item.RiskAndSafetyPhrasesDescription.RiskPhrases != null)
                {
                    foreach (var riskPhrase in item.RiskAndSafetyPhrasesDescription.RiskPhrases)
                    {
                        // The phrase id is formatted with the invariant culture, so the text does
                        // not depend on the server's locale.
                        smartphoneFolderDataExchange.SupplyRiskPhrases.Add(new JsonSupplyRiskPhrase() { SupplyId = this.SyncPCFormatRule.GetFormatedGuid(item.Id), PhraseId = riskPhrase.Id.ToString(null, CultureInfo.InvariantCulture) });
                    }
                }
            }
            #endregion
            return businessResult;
        }

        internal BusinessResult GetJsonOperationLists(DeviceSyncFilter deviceSyncFilter, JsonFolderDataExchange smartphoneFolderDataExchange, SyncMobilityDirection syncDirection, Connect connect = null)
        {
            #region Load data

            // Holds the outcome of loading the operations, which the method returns without
            // change.
            BusinessResult businessResult;

            OperationCollection globalOperations = new OperationCollection();

            System.Collections.IEnumerable globalOperationListByCountry;
            System.Collections.IEnumerable globalOperationListByPG;
            System.Collections.IEnumerable globalOperationListByFarmer;
            System.Collections.IEnumerable globalOperationListByPlot;

            // This uses the same four-list out pattern, and again only the country and PG lists
            // are merged.
            businessResult = GetEntitiesFromPCFormat<Operation, Guid>(EntityKind.DataxEntity, deviceSyncFilter, null, PCFormatNode.Operation, ThresholdConcept.Unknown, item => item.Id, syncDirection, PCFormatOperationProperty.Id, null, out globalOperationListByPlot, out globalOperationListByCountry, out globalOperationListByPG, out globalOperationListByFarmer, connect);

            if (globalOperationListByCountry != null)
                globalOperations.AddRange(globalOperationListByCountry as IEnumerable<Operation>);
            if (globalOperationListByPG != null)
                globalOperations.AddRange(globalOperationListByPG as IEnumerable<Operation>);

            #endregion
            #region Fill JsonOperationLists

            // All three link lists are replaced, and each operation adds one row per linked
            // family, worker or equipment.
            smartphoneFolderDataExchange.OperationSupplyFamilies = new System.Collections.Generic.List<JsonOperationSupplyFamily>();
            smartphoneFolderDataExchange.OperationLabours = new System.Collections.Generic.List<JsonOperationLabour>();
            smartphoneFolderDataExchange.OperationEquipments = new System.Collections.Generic.List<JsonOperationEquipment>();

            foreach (Operation globalOperation in globalOperations)
            {
                // Families
                if (globalOperation.OperationSupplyKinds != null)
                {
                    foreach (OperationSupplyKind operationSuppleKinds in globalOperation.OperationSupplyKinds)
                    {
                        // Supply family ids are sent as invariant-culture strings, while labour
                        // and equipment ids below go through GetFormatedGuid.
                        smartphoneFolderDataExchange.OperationSupplyFamilies.Add(new JsonOperationSupplyFamily() { OperationId = this.SyncPCFormatRule.GetFormatedGuid(globalOperation.Id), SupplyFamilyId = operationSuppleKinds.Id.ToString(null, CultureInfo.InvariantCulture) });

                    }
                }

                // Temporary workers
                if (globalOperation.OperationThirds != null)
                {
                    foreach (OperationThird operationThird in globalOperation.OperationThirds)
                    {
                        // The operation id is formatted again for every linked row, so the same
                        // operation appears in as many rows as it has links.
                        smartphoneFolderDataExchange.OperationLabours.Add(new JsonOperationLabour() { OperationId = this.SyncPCFormatRule.GetFormatedGuid(globalOperation.Id), LabourId = this.SyncPCFormatRule.GetFormatedGuid(operationThird.Id) });

                    }
                }

                // Equipments 
                if (globalOperation.OperationEquipments != null)
                {
                    foreach (OperationEquipment operationEquipment in globalOperation.OperationEquipments)
                    {
                        smartphoneFolderDataExchange.OperationEquipments.Add(new JsonOperationEquipment() { OperationId = this.SyncPCFormatRule.GetFormatedGuid(globalOperation.Id), EquipmentId = this.SyncPCFormatRule.GetFormatedGuid(operationEquipment.Id) });

                    }
                }
            }

            #endregion
            return businessResult;
        }

        #endregion

        #region Workfiles

        /// <summary>
        /// Generates Json Workfile
        /// </summary>
        /// <param name="syncDeviceHistoryId">SyncDeviceHistory Id</param>
        /// <param name="xmlFileDirection">Direction of synchro (Device to PC or PC to Device)</param>
        /// <param name="smartphoneFolderDataExchange">DataExchange class</param>
        /// <param name="folderAttributes">Folder attributes, loaded when null</param>
        /// <param name="isDiffHarvestYearCompleteData">Distinction for synchroIG and assistant synchro when activities crosses a full harvest year</param>
        internal void AddJsonWorkFile(
            Guid syncDeviceHistoryId,
            SyncMobilityDirection xmlFileDirection,
            JsonFolderDataExchange smartphoneFolderDataExchange,
            Dictionary<PCFormatFolderProperty, object> folderAttributes,
            bool isDiffHarvestYearCompleteData
            )
        {
            // The three arguments are validated before any state is touched.
            ParameterHelper.CheckNullParameter(syncDeviceHistoryId, "syncDeviceHistoryId");
            ParameterHelper.CheckNullParameter(xmlFileDirection, "xmlFileDirection");
            ParameterHelper.CheckNullParameter(smartphoneFolderDataExchange, "smartphoneFolderDataExchange");
            BusinessResult result = new BusinessResult();

            // Sets the shared _pcFormatNode field to Folder before the folder attributes are read.
            _pcFormatNode = PCFormatNode.Folder;
            // When the caller gives no attributes, they are loaded for this history and direction,
            // and the Value of that result is used directly.
            if (folderAttributes == null)
                folderAttributes = GetFolderAttributes(syncDeviceHistoryId, xmlFileDirection).Value;

            JsonWorkFile workFile = new JsonWorkFile();
            workFile.CountryCode = FunctionManagerServerHelper.GetSolutionCountryCode();
            // The raw WorkFileId attribute is turned into the JSON work file id by
            // SyncPCFormatRule.GetJsonWorkFileId.
            workFile.Id = SyncPCFormatRule.GetJsonWorkFileId(GetPCFormatFolderProperty(folderAttributes, PCFormatFolderProperty.WorkFileId));
            workFile.ClientId = ServiceContext.Current.ClientId;
            // This is a direct dictionary lookup, so the attributes must contain WorkfileName, or
            // a KeyNotFoundException is thrown.
            workFile.Name = folderAttributes[PCFormatFolderProperty.WorkfileName].ToString();
            // The timestamp uses local server time, written in ISO format by JSONHelper.
            workFile.PbfDate = Lanlavik.PV.Common.JSONHelper.GetIsoFormatDate(DateTime.Now);
            workFile.PbfVersion = ConfigurationDeployment.ApplicationInformations.MobileSynchroVersion;
            workFile.PcAppCode = Lanlavik.PV.Common.InformationHelper.GetApplicationStandardName();
            workFile.PcAppName = Lanlavik.PV.Common.InformationHelper.GetLongApplicationName();
            workFile.PcAppVersion = ConfigurationDeployment.ApplicationInformations.Version;

            // The surface unit id is kept as a string. When it is present it is parsed as a Guid
            // and reformatted, and a value that is not a Guid makes the constructor throw
            // FormatException.
            var surfaceUnitId = GetPCFormatFolderProperty(folderAttributes, PCFormatFolderProperty.DataxSurfacesUnitId);
            if (!string.IsNullOrEmpty(surfaceUnitId))
                workFile.SurfaceUnitId = SyncPCFormatRule.GetFormatedGuid(new Guid(surfaceUnitId));

            //Récupération du symbole de l'unité de surface de référence du wokfile
            if (!string.IsNullOrEmpty(workFile.SurfaceUnitId))
            {
                // The unit's symbol is looked up by id. The out argument replaces result, so from
                // here on result holds the unit-loading outcome, which the later merge builds on.
                LoadListService loadListService = new LoadListService();
                LookupUnitFilter unitFilter = new LookupUnitFilter();
                unitFilter.IdsToLoad = new HashSet<Guid>() { new Guid(workFile.SurfaceUnitId) };
                unitFilter.LoadingLevel = LoadingLevel.Fill;

                LookupUnitCollection listOfUnit = loadListService.LoadUnits(unitFilter, out result);
                // When no unit is found, SurfaceUnitName is left unset, and only the first match's
                // symbol is used.
                if (listOfUnit != null && listOfUnit.Any())
                {
                    workFile.SurfaceUnitName = listOfUnit[0].Symbol;
                }
            }

            // Liste des activités de l'utilisateur, jointes par leur code
            workFile.Activities = string.Join(",", ServiceContext.Current.InstalledLicence.Activities.Select(item => item.Code));

            // The currency symbol lookup receives the same result object that collects the other
            // outcomes.
            workFile.CurrencySymbol = FunctionManagerServerHelper.GetSolutionManagedCountryCurrencySymbol(this.FunctionManager, result);

            MapDomainSettings value;
            BusinessResult mapSettingResult;
            MapDomainSettingsDalService mapDomainSettingsDalService = new MapDomainSettingsDalService();
            // Map settings are loaded at the DeclarantFarm context level and cast to
            // MapDomainSettings.
            value = (MapDomainSettings)mapDomainSettingsDalService.LoadSettings(PVContextLevel.DeclarantFarm, out mapSettingResult);

            // Because result already holds the unit and currency outcomes, a failure in any of the
            // earlier steps also leaves ProjectionSystemId unset.
            result.Merge(mapSettingResult);
            // The numeric spatial reference id is cast to PVProjection and written as that value's
            // string.
            if (result.IsSuccess)
                workFile.ProjectionSystemId = EnumHelperPV.StringValueOf((PVProjection)value.SpatialRefSystemId);

            workFile.IsDiffHarvestYearCompleteData = isDiffHarvestYearCompleteData;

            // The list is replaced by a single-element list, so an exchange never holds more than
            // one work file.
            smartphoneFolderDataExchange.Workfiles = new System.Collections.Generic.List<Lanlavik.PV.Common.Mobility.Json.JsonWorkFile>();
            smartphoneFolderDataExchange.Workfiles.Add(workFile);
        }

        #endregion Workfiles

        /// <summary>
        /// Iterate on PCFormat definition and returns every value that matches with the query.
        /// </summary>
        /// <param name="syncDeviceHistoryId">Id of the current sync history</param>
        /// <param name="syncMobilityDirection">Direction of the current synchro</param>
        /// <param name="pcFormatNode">The PCFormat node we want to find</param>
        #region Generic file handling

        internal BusinessResult<List<Dictionary<string, string>>> ReadNodes(Guid syncDeviceHistoryId, SyncMobilityDirection syncMobilityDirection, PCFormatNode pcFormatNode, Connect connect)
        {
            // Value starts as an empty list, so callers get an empty list rather than null when a
            // step fails.
            BusinessResult<List<Dictionary<string, string>>> businessResult = new BusinessResult<List<Dictionary<string, string>>>();
            businessResult.Value = new List<Dictionary<string, string>>();

            // Builds the select query from the prepared parameters and the node's path
            // (GetNodePath with false), then merges its outcome so that a failure stops the read.
            BusinessResult<string> businessResultForXPath = XmlDalService.GetSelectQuery(PrepareQueryParameters(syncDeviceHistoryId, syncMobilityDirection, pcFormatNode, SyncPCFormatRule.GetNodePath(pcFormatNode, false)));
            businessResult.Merge(businessResultForXPath);
            if (businessResult.IsSuccess)
            {
                // Runs the query on the given connection and reuses the variable for the matched
                // node text.
                businessResultForXPath = GetNodes(connect, businessResultForXPath.Value);
                businessResult.Merge(businessResultForXPath);

                // Nodes are converted to dictionaries only when every step has succeeded and some
                // text came back; otherwise the empty list remains.
                if (businessResult.IsSuccess)
                    if (businessResultForXPath.Value != null)
                        businessResult.Value = XmlHelper.ReadXmlNode(businessResultForXPath.Value);
            }

            return businessResult;
        }
        #endregion

        #region Settings

        /// <summary>
        /// Adds JsonSetttings 
        /// </summary>
        /// <param name="smartphoneFolderDataExchange">DataExchange Class</param>
        internal void AddJsonSettings(JsonFolderDataExchange smartphoneFolderDataExchange)
        {
            // Validates the exchange before changing the shared node field.
            ParameterHelper.CheckNullParameter(smartphoneFolderDataExchange, "smartphoneFolderDataExchange");

            // Sets the shared _pcFormatNode field to Settings for the steps that follow.
            _pcFormatNode = PCFormatNode.Settings;

            // The builder receives the function manager, the licence demo flag and the current
            // user's expiration date. The user id is parsed as a Guid for that lookup.
            JsonSettingsBuilder jsonSettingsBuilder = new JsonSettingsBuilder(this.FunctionManager, ServiceContext.Current.InstalledLicence.IsDemo, new PVUserDirectoryService().GetExpirationDate(new Guid(ServiceContext.Current.UserId)).Value);
            jsonSettingsBuilder.Execute();

            // On a builder error, Settings is left as it was and nothing is reported to the
            // caller.
            if (jsonSettingsBuilder.HasError)
                return;

            // Settings becomes a one-element list that holds the builder's combined settings
            // object.
            smartphoneFolderDataExchange.Settings = new List<JsonSetting>() { jsonSettingsBuilder.Settings };
        }

        #endregion
    }
}
