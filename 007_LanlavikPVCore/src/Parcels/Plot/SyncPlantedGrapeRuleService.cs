/*
 * During synchronisation, this checks that the plot, rootstock, naming and claim referenced by
 * each incoming planted grape still exist in the database. CheckLinkedData runs the four checks in
 * that order on one shared BusinessResult. Each check collects the referenced ids, asks
 * CommonRuleService.GetUnexistingIds which of them are absent from the target table, and adds a
 * sync message for every planted grape that points at a missing id. GetSyncMessage is the override
 * that turns those message parameters into text, using the resource named by MessageId and the
 * planted grape's name.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Class SyncPlantedGrapeRuleService
    /// </summary>
    public class SyncPlantedGrapeRuleService : SyncRuleService<PlantedGrape, SyncPlantedGrapeMessageParameters>
    {
        /// <summary>
        /// Check referential links for SyncPlantedGrape
        /// </summary>
        /// <param name="plantedGrapes"> Data to check.</param>
        /// <returns> Error(s).</returns>
        public BusinessResult CheckLinkedData(List<PlantedGrape> plantedGrapes)
        {
            // A null list is rejected; an empty list runs the four lookups with empty id lists.
            ParameterHelper.CheckNullParameter(plantedGrapes, nameof(plantedGrapes));
            var businessResult = new BusinessResult();
            // Every check adds messages only while businessResult.IsSuccess holds. A failure
            // recorded earlier, by this check's lookup or by a previous check, therefore
            // suppresses its messages, so the order of these calls matters.
            CheckPlots(plantedGrapes, businessResult);
            CheckRootstocks(plantedGrapes, businessResult);
            CheckNammings(plantedGrapes, businessResult);
            CheckClaims(plantedGrapes, businessResult);
            return businessResult;
        }

        private void CheckPlots(List<PlantedGrape> plantedGrapes, BusinessResult businessResult)
        {
            // PlotId is not nullable, so every planted grape contributes an id, duplicates
            // included.
            var plotIds = plantedGrapes.Select(item => item.PlotId).ToList();
            // GetUnexistingIds returns the ids not found in PV.Plot.Id and records any lookup
            // failure in businessResult.
            var deletedPlotIds = new CommonRuleService().GetUnexistingIds(plotIds, 
                "PV.Plot", "Id", 
                null, businessResult);
            if (businessResult.IsSuccess && deletedPlotIds != null && deletedPlotIds.Any())
            {
                foreach (var plantedGrape in plantedGrapes)
                {
                    // Each planted grape is tested separately, so two grapes on the same deleted
                    // plot each get their own message.
                    if (deletedPlotIds.Contains(plantedGrape.PlotId))
                    {
                        // The DescriptionDataDeleted kind makes GetSyncMessage insert the planted
                        // grape's name into the message text.
                        AddBusinessSyncMessage(plantedGrape,
                            new SyncPlantedGrapeMessageParameters()
                            {
                                MessageId = "Core.Parcels.Plot.Message.DeletedPlotSyncPlantedGrapeMessage",
                                ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                            }, null, businessResult);

                    }
                }
            }
        }

        private void CheckRootstocks(List<PlantedGrape> plantedGrapes, BusinessResult businessResult)
        {
            // Only planted grapes that have a rootstock are looked up. For example, with grapes A
            // (rootstock r1), B (none) and C (r1), where r1 is deleted, A and C get a message and
            // B is skipped.
            var rootstockIds = plantedGrapes.Where(item => item.RootstockId.HasValue)
                                            .Select(item => item.RootstockId.Value)
                                            .ToList();
            var deletedRootstockIds = new CommonRuleService().GetUnexistingIds(rootstockIds, 
                "PV.Rootstock", "Id", 
                null, businessResult);
            if (businessResult.IsSuccess && deletedRootstockIds != null && deletedRootstockIds.Any())
            {
                foreach (var plantedGrape in plantedGrapes)
                {
                    // The HasValue test is repeated here because the loop walks all planted
                    // grapes, including those whose ids were filtered out above.
                    if (plantedGrape.RootstockId.HasValue)
                    {
                        if (deletedRootstockIds.Contains(plantedGrape.RootstockId.Value))
                        {
                            AddBusinessSyncMessage(plantedGrape,
                                new SyncPlantedGrapeMessageParameters()
                                {
                                    MessageId = "Core.Parcels.Plot.Message.DeletedRootstockSyncPlantedGrapeMessage",
                                    ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                                }, null, businessResult);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Same pattern as the rootstock check, applied to the optional NamingId against PV.Naming.
        /// </summary>
        private void CheckNammings(List<PlantedGrape> plantedGrapes, BusinessResult businessResult)
        {
            var namingIds = plantedGrapes.Where(item => item.NamingId.HasValue)
                                         .Select(item => item.NamingId.Value)
                                         .ToList();
            var deletedNamingIds = new CommonRuleService().GetUnexistingIds(namingIds, 
                "PV.Naming", "Id", 
                null, businessResult);
            if (businessResult.IsSuccess && deletedNamingIds != null && deletedNamingIds.Any())
            {
                foreach (var plantedGrape in plantedGrapes)
                {
                    if (plantedGrape.NamingId.HasValue)
                    {
                        if (deletedNamingIds.Contains(plantedGrape.NamingId.Value))
                        {
                            AddBusinessSyncMessage(plantedGrape,
                                new SyncPlantedGrapeMessageParameters()
                                {
                                    MessageId = "Core.Parcels.Plot.Message.DeletedNamingSyncPlantedGrapeMessage",
                                    ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                                }, null, businessResult);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Same pattern again, applied to the optional ClaimId against PV.Claim.
        /// </summary>
        private void CheckClaims(List<PlantedGrape> plantedGrapes, BusinessResult businessResult)
        {
            var claimIds = plantedGrapes.Where(item => item.ClaimId.HasValue)
                                        .Select(item => item.ClaimId.Value)
                                        .ToList();
            var deletedClaimIds = new CommonRuleService().GetUnexistingIds(claimIds, 
                "PV.Claim", "Id", 
                null, businessResult);
            if (businessResult.IsSuccess && deletedClaimIds != null && deletedClaimIds.Any())
            {
                foreach (var plantedGrape in plantedGrapes)
                {
                    if (plantedGrape.ClaimId.HasValue)
                    {
                        if (deletedClaimIds.Contains(plantedGrape.ClaimId.Value))
                        {
                            AddBusinessSyncMessage(plantedGrape,
                                new SyncPlantedGrapeMessageParameters()
                                {
                                    MessageId = "Core.Parcels.Plot.Message.DeletedClaimSyncPlantedGrapeMessage",
                                    ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted
                                }, null, businessResult);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prepare Sync message (parameters to use in formatting message)
        /// </summary>
        /// <param name="entity"> Concerned PlantedGrape</param>
        /// <param name="syncMessageParameters">Sync message parameters</param>
        /// <param name="connect">Connection to database</param>
        /// <param name="businessResult">Business result</param>
        /// <returns>Message</returns>
        protected override string GetSyncMessage(PlantedGrape entity, SyncPlantedGrapeMessageParameters syncMessageParameters, 
                                                 Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // The entity, the parameters and MessageId must all be non-null, since the message is
            // looked up by that key.
            ParameterHelper.CheckNullParameter(entity, nameof(entity));
            ParameterHelper.CheckNullParameter(syncMessageParameters, nameof(syncMessageParameters));
            ParameterHelper.CheckNullParameter(syncMessageParameters.MessageId, 
                nameof(syncMessageParameters.MessageId));
            object param = null;
            // The name is supplied only for the deleted and deleted-modified kinds; any other kind
            // formats the resource with a null argument. All four checks in this class use
            // DescriptionDataDeleted.
            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted ||
                syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.DeletedModified)
            {
                param = entity.Name;
            }
            // The resource string is looked up by MessageId and formatted with the current
            // culture; its first placeholder receives param.
            return String.Format(System.Globalization.CultureInfo.CurrentCulture,
                                 ApplicationResources.Instance.GetString(syncMessageParameters.MessageId),
                                 param);
        }
    }
}
