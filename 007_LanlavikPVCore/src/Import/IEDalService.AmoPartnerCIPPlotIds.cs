/*
 * Reads ids from the PV tables with parameterized SQL, each method opening its own
 * DataAccessSession and DataAccessCommand and sharing no state with the others. One method gathers
 * the main plot ids of selected plots that pass several joins and optional change-since-timestamp
 * filters. Two methods map selected equipment or plot ids to their maintenance or planted grape
 * ids. The last looks up a treatment kind per supply and returns cloned supplies with it filled
 * in. Each query is scoped by @DomainId, and id lists travel as table-valued parameters rather
 * than being inlined.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Core.Action;

namespace Lanlavik.PV.Core.Import
{
    public partial class IEDalService
    {
        /// <summary>
        /// Returns the distinct MainPlotId values for the given plots. Errors are gathered in a
        /// local result and merged into br, so callers read failures from br; the returned set may
        /// then be partial or empty.
        /// </summary>
        private static HashSet<Guid> GetAmoPartnerAmoCIPPlotIdsBasedOnLastExportTimestamp(IList<Guid> plotIds, DateTime? lastExportTimeStamp, bool hasSubscriptionCode, BusinessResult br, ConnectBase connect)
        {
            BusinessResult result = new();

            HashSet<Guid> ids = new();
            string query = @" SELECT CIPPlot.MainPlotId ";
            // The selected ids drive the query: the SELECT, FROM @plotIds, the joins and the
            // optional WHERE are concatenated in that order below.
            string whereInClauseContent = @" FROM @plotIds SelectedPlots ";
            string where = String.Empty;

            // Inner joins drop any selected id that is not a plot of the filtered kind in the
            // current domain, or whose main plot or farm row is absent.
            var queryContent = @" JOIN PV.Plot CIPPlot ON CIPPlot.Id = SelectedPlots.Id AND CIPPlot.PVPlotKindId = 4 AND CIPPlot.DomainId = @DomainId
                                        JOIN PV.Plot MainPlot ON MainPlot.Id = CIPPlot.MainPlotId AND MainPlot.DomainId = @DomainId
                                        JOIN PV.Farm Farm ON Farm.FarmId = CIPPlot.FarmId  ";

            // Farm groups pass only when the client kind differs from the filtered value or the
            // customer id is empty or null.
            queryContent += " JOIN PV.FarmGroup FarmGroup On FarmGroup.Id = Farm.FarmGroupId AND((OrganismClientKindId <> 1)OR(LEN(CustomerId) = 0 or CustomerId Is Null)) ";

            if (hasSubscriptionCode)
            {
                // With a subscription code, the main plot must also be linked to a specification
                // in the domain. One main plot can then yield several rows, which the HashSet
                // collapses.
                queryContent += @" JOIN PV.Specification_Plot SpecifPlot ON SpecifPlot.PlotId = MainPlot.Id
                                             JOIN PV.Specification Cdc ON Cdc.Id = SpecifPlot.SpecificationId AND Cdc.DomainId = @DomainId ";

                // A row qualifies if the specification was linked, the plot was attached, or the
                // CIP plot was modified after the timestamp. Without a subscription code only the
                // modification date counts. Without a timestamp no WHERE is added and every joined
                // row is returned.
                if (lastExportTimeStamp.HasValue)
                {
                    where += @" WHERE Cdc.PlatformLinkingUTCDate > @LastExportTimeStamp
                                                    OR SpecifPlot.AttachementUTCDate > @LastExportTimeStamp
                                                    OR CIPPlot.LastModificationUTCDate > @LastExportTimeStamp ";
                }
            }
            else if (lastExportTimeStamp.HasValue)
            {
                where += @" WHERE CIPPlot.LastModificationUTCDate > @LastExportTimeStamp ";
            }

            query = query + whereInClauseContent + queryContent + where + "; ";
            
            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@plotIds", plotIds.ToList()));
                    // This parameter is added even when the timestamp is null or the query text
                    // does not reference it.
                    command.Parameters.Add(SqlQueryService.CreateDateParameter("@LastExportTimeStamp", lastExportTimeStamp));
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Example: two selected CIP plots sharing one main plot produce two
                            // rows but only one set entry.
                            ids.Add(SqlQueryService.GetGuidFromDataReader(reader, "MainPlotId"));
                        }
                    }
                }

                // The session is completed only when no error was recorded in result.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            br.Merge(result);
            return ids;
        }

        /// <summary>
        /// we return Id of all  <c>EquipmentMaintenance</c> for the selected Equipments and the selected HarvestYear
        /// </summary>
        /// <param name="selectedIds">List of Equipments in Equipment Table that should not be empty</param>
        public static BusinessResult<List<Guid>> GetEquipmentMaintenanceIds(List<Guid> selectedIds, Guid harvestYearId)
        {
            BusinessResult <List<Guid>> result = new();
            // Null or empty input returns before Value is assigned, so Value keeps whatever
            // BusinessResult defaults to instead of an empty list.
            if (selectedIds.IsNullOrEmpty())
            {
                return result;
            }
            result.Value = new List<Guid>();
            string query = @"   SELECT EquipmentMaintenance.Id
                                FROM PV.EquipmentMaintenance EquipmentMaintenance
                                WHERE EquipmentMaintenance.EquipmentId IN (SELECT Id FROM @EquipmentIds)
                                    AND  EquipmentMaintenance.HarvestYearId = @HarvestYearId
                                    AND EquipmentMaintenance.DomainId = @DomainId";

            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", selectedIds));
                    command.SetParam("@HarvestYearId", harvestYearId);
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Value.Add(reader.GetGuidValue("Id"));
                        }
                        // Returning inside the using blocks still disposes the reader, the command
                        // and the session.
                        return result;
                    }
                }
            }
        }


        /// <summary>
        /// Creates a dictionary of the selected plot ids with all their linked planted grape ids.
        /// </summary>
        public static BusinessResult<Dictionary<Guid, List<Guid>>> GetPlantingAndPlantedGrapeIds(List<Guid> selectedIds, Guid harvestYearId)
        {
            BusinessResult<Dictionary<Guid, List<Guid>>> result = new();
            if (selectedIds.IsNullOrEmpty())
            {
                return result;
            }
            result.Value = new Dictionary<Guid, List<Guid>>();
            // Only plots with at least one planted grape become keys; a selected plot with none is
            // absent rather than mapped to an empty list.
            string query = @"   SELECT PlotTable.Id as PlotId, PG.Id as PlantingId
                                FROM Pv.PlantedGrape PG 
								JOIN PV.Plot PlotTable ON PG.PlotId = PlotTable.Id AND PlotTable.DomainId = @DomainId                                
                                JOIN PV.Third ON PV.Third.Id = PlotTable.FarmId AND PV.Third.DomainId = PlotTable.DomainId
                                WHERE PG.PlotId IN (SELECT Id FROM @plotIds) AND PG.DomainId = @DomainId
                                ORDER BY PV.Third.Name, PlotTable.Name, PlotTable.MainPlotId, PlotTable.PVPlotKindId;";

            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@plotIds", selectedIds));
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid plotId = reader.GetGuidValue("PlotId");
                            // The first row seen for a plot creates its list, and later rows
                            // append to it, so each list keeps the order in which its rows were
                            // read.
                            if (!result.Value.ContainsKey(plotId))
                            {
                                result.Value.Add(plotId, new List<Guid>());
                            }
                            result.Value[plotId].Add(reader.GetGuidValue("PlantingId"));
                        }
                        return result;
                    }
                }
            }
        }
       
        /// <summary>
        /// Fills in missing treatment kinds on a copy of the supplies, using one lookup per
        /// eligible supply run inside a single shared session.
        /// </summary>
        internal static ActionSupplyCollection UpdateNotrecognizeTreatmentKind(ActionSupplyCollection actionSupplies)
        {
            BusinessResult<Dictionary<Guid, Guid>> result = new() { Value = new Dictionary<Guid, Guid>() };
            // The session is built with a null connection and this result, and every per-supply
            // command below runs inside it.
            using (DataAccessSession<SqlDataExceptionHandlerActionSupportProdFact> session = new DataAccessSession<SqlDataExceptionHandlerActionSupportProdFact>(null, result))
            {
                // Only the first row is read, so ORDER BY TK.Name makes the chosen kind the
                // alphabetically first among the matching uses.
                string query = @"
                    SELECT TreatmentKindId
                    FROM PV.PhytoUse
                        INNER JOIN PV.Plot ON Plot.SupportId = @SupportId
                        INNER JOIN PV.TreatmentKind TK ON TK.Id = PV.PhytoUse.TreatmentKindId
                    WHERE (PV.PhytoUse.TargetId = @TargetId OR (PV.PhytoUse.TargetId IS NULL AND PV.PhytoUse.PhytoUseTargetId IS NOT NULL)) 
                    AND PV.PhytoUse.PhytoSupplyId = @SupplyId
                    AND (PV.PhytoUse.CropCropId = PV.Plot.CropId OR PV.PhytoUse.CropCropId IS NULL)
                    AND PV.PhytoUse.DomainId = @DomainId
                    ORDER BY TK.Name ASC ";
                foreach (ActionSupply actionSupply in actionSupplies)
                {
                    // Supplies with no product or no support are skipped, and the support indexing
                    // below relies on this count check.
                    if (GuidHelper.IsEqual(actionSupply.ProdFactId, Guid.Empty) || actionSupply.ActionSupportProdFacts.Count == 0)
                    {
                        continue;
                    }
                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                        // A missing target is sent as Guid.Empty. The WHERE clause then matches
                        // uses whose TargetId equals it, or that have a null TargetId and a
                        // non-null PhytoUseTargetId.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@TargetId", actionSupply.TargetId ?? Guid.Empty));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", actionSupply.ProdFactId));
                        // Only the first support is used to reach the plot and its crop.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", actionSupply.ActionSupportProdFacts[0].SupportId));
                        using (DataAccessReaderResult reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                Guid treatmentKindId = reader.GetGuidValue("TreatmentKindId");
                                // Lookups are keyed by ProdFactId. When two supplies share a
                                // product, the later lookup overwrites the earlier one and that
                                // value is applied to both.
                                result.Value[actionSupply.ProdFactId] = treatmentKindId;
                            }
                        }
                    }

                }
                // The session is completed only if no error was recorded. The copying below still
                // runs either way, using whatever lookups succeeded.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            ActionSupplyCollection collections = new ActionSupplyCollection();
            // Every input supply, skipped ones included, is cloned into the new collection in
            // input order.
            foreach (ActionSupply supply in actionSupplies)
            {
                ActionSupply clonedSupply = (ActionSupply)supply.Clone();
                // An existing TreatmentKindId on the clone is kept, and the looked-up id fills it
                // only when IsNullOrEmpty() holds. Example: a supply with no kind and a found id
                // gets that id, while a supply already holding a kind keeps its own.
                if (result.Value.TryGetValue(supply.ProdFactId, out Guid treatmentId)
                    && clonedSupply.TreatmentKindId.IsNullOrEmpty())
                {
                    clonedSupply.TreatmentKindId = treatmentId;
                }
                collections.Add(clonedSupply);
            }

            return collections;
        }
    }
}
