/*
 * Reads action-related data from SQL for a set of actions or supports: realized yield per support,
 * plot ids per action, one action's order, the sowing actions among given ids, and the seed, plot
 * and crop data used to rebuild plot dependencies; it also locks the database pages behind a set
 * of actions. Every query method opens a DataAccessSession on the given connection, bound to its
 * BusinessResult. It filters its queries by @DomainId and calls Complete only if the result is
 * still a success. ActionPlotDependencyLoadData runs three queries in one session and passes what
 * they collected to GetUpdatableDependencyPlot. LockActionPages instead makes three
 * CommonRuleService calls that share one BusinessResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using System.Globalization;
using Lanlavik.PV.Common;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Couche accès aux données des opérations
    /// </summary>
    public partial class ActionDalService
    {
        /// <summary>
        /// Méthode permettant de récupérer le rendement réalisé des supports donnés
        /// </summary>
        /// <param name="supportIds">support Ids</param>
        /// <param name="connect">Connect</param>
        /// <param name="unitConversions">Conversions d'unités</param>
        /// <returns>le rendment réalisé</returns>
        static BusinessResult<Dictionary<Guid, Tuple<decimal?, Guid?>>> GetSupportRealizedYield(
            List<Guid> supportIds,
            ConnectBase connect,
            Dictionary<Guid, decimal> unitConversions)
        {
            // The list is checked before the session opens because it is used twice: it is sent as
            // the @SupportIds table parameter, and it is enumerated again at the end to give every
            // requested support a key.
            ParameterHelper.CheckNullParameter(supportIds, "supportIds");

            Guid supportId;
            Guid? unitId;
            decimal? rendement;
            decimal surface;
            Guid surfaceUnitId;
            decimal? qty;
            String sqlQuery;

            // The value maps a support id to a tuple of summed yield and the harvest unit id
            // (UnitId), or to null when no yield could be computed.
            BusinessResult<Dictionary<Guid, Tuple<decimal?, Guid?>>> businessResult = new BusinessResult<Dictionary<Guid, Tuple<decimal?, Guid?>>>();

            using (var dataAccess = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, businessResult))
            {
                // Sums movement quantities for harvest rows whose harvest has the requested kind
                // and whose action has the requested status. The grouping includes ASH.UnitId and
                // the plot surface and unit, so one support can return several rows; these are
                // merged below. The join on PV.Unit only requires the plot's surface unit to
                // exist.
                sqlQuery = @"
SELECT
    ASH.SupportId,
    (P.Surface) AS Surface,
    SUM(Movement.Quantity) AS QTY,
    ASH.UnitId as UnitId,
    P.SurfaceUnitId AS SurfaceUnitId
FROM PV.ActionSupport_Harvest AS ASH
INNER JOIN PV.ActionSupport_HarvestMovement AS Movement 
    ON Movement.ActionId = ASH.ActionId
    AND Movement.SupportId = ASH.SupportId
    AND Movement.HarvestId = ASH.HarvestId
    AND Movement.DomainId = ASH.DomainId
INNER JOIN PV.Harvest AS H ON H.Id = ASH.HarvestId
    AND H.DomainId = ASH.DomainId  
INNER JOIN PV.Action AS A ON A.Id = ASH.ActionId
    AND A.DomainId = ASH.DomainId
INNER JOIN PV.ActionSupport AS ASP ON ASP.ActionId = ASH.ActionId
    AND ASP.SupportId = ASH.SupportId
    AND ASP.DomainId = ASH.DomainId
INNER JOIN PV.Plot AS P ON P.SupportId = ASH.SupportId
    AND P.DomainId = ASH.DomainId
INNER JOIN PV.Unit U ON U.Id = P.SurfaceUnitId
WHERE H.HarvestKindId = @HarvestKindId 
    AND A.ActionStatusId = @ActionStatusId                                        
    AND ASH.SupportId IN (SELECT Id FROM @SupportIds)
    AND ASH.DomainId = @DomainId
GROUP BY ASH.SupportId, P.Surface, ASH.UnitId, P.SurfaceUnitId;";

                using (var command = dataAccess.CreateSqlCommand(sqlQuery))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // Both filter values come from enum data values, stored as strings and parsed
                    // as invariant integers so the current culture cannot change the parsing.
                    command.SetParam("@ActionStatusId", int.Parse(EnumHelper.GetDataValue(ActionStatuses.Done),
                                        CultureInfo.InvariantCulture));
                    command.SetParam("@HarvestKindId", int.Parse(EnumHelper.GetDataValue(HarvestKinds.Harvest),
                                        CultureInfo.InvariantCulture));
                    // The support ids go in as one table-valued parameter rather than an expanded
                    // IN list.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", supportIds));

                    using (var reader = command.ExecuteReader())
                    {
                        businessResult.Value = new Dictionary<Guid, Tuple<decimal?, Guid?>>();
                        while (reader.Read())
                        {
                            // Surface and QTY are read as decimals; QTY is stored into a nullable
                            // local so that the yield below can stay null.
                            surface = reader.GetValue<decimal>("Surface");
                            qty = reader.GetValue<decimal>("QTY");
                            supportId = reader.GetGuidValue("SupportId");
                            surfaceUnitId = reader.GetGuidValue("SurfaceUnitId");

                            rendement = null;
                            // The plot surface is converted with the caller's unitConversions map
                            // before dividing. For example, QTY 100 over a converted surface of 4
                            // gives a yield of 25.
                            decimal surfaceInReferenceUnit = CommonUnitRuleDalService
                                .ConvertFromReferenceUnit(surfaceUnitId, surface, unitConversions).Value;
                            if (qty != null)
                                rendement = qty / surfaceInReferenceUnit;

                            Tuple<decimal?, Guid?> value = null;
                            // The unit stored with the yield is the harvest row's UnitId, not the
                            // surface unit.
                            unitId = reader.GetGuidValue("UnitId");
                            if (rendement != null)
                                value = new Tuple<decimal?, Guid?>(rendement, unitId);

                            // The first row for a support is stored as it is. A later row adds the
                            // stored yield to its own, and the tuple takes the later row's unit.
                            // For example, rows with yields 25 and 10 give 35.
                            if (!businessResult.Value.ContainsKey(supportId))
                            {
                                businessResult.Value.Add(supportId, value);
                            }
                            else
                            {
                                if (businessResult.Value[supportId].Item1 != null)
                                {
                                    if (rendement == null)
                                    {
                                        rendement = businessResult.Value[supportId].Item1.Value;
                                    }
                                    else
                                    {
                                        rendement = rendement + businessResult.Value[supportId].Item1.Value;
                                    }
                                }


                                businessResult.Value[supportId] = new Tuple<decimal?, Guid?>(rendement, unitId);
                            }
                        }
                        // Requested supports that returned no row are added with a null value, so
                        // callers can index the dictionary by any id they passed.
                        foreach (Guid id in supportIds)
                        {
                            if (!businessResult.Value.ContainsKey(id))
                            {
                                businessResult.Value.Add(id, null);
                            }
                        }
                    }
                }

                // The session is completed only when no error was recorded into businessResult
                // while reading.
                if (businessResult.IsSuccess)
                {
                    dataAccess.Complete();
                }
            }

            return businessResult;
        }


        /// <summary>
        /// Méthode permettant de récupérer les identifiants de parcelle associés aux actions données
        /// </summary>
        /// <param name="actionIds">actionIds</param>
        /// <param name="connect">Connect</param>
        /// <returns>Identifiants de parcelle par action</returns>
        public static BusinessResult<Dictionary<Guid, List<Guid>>> GetAllPlotIdsByActionIds(List<Guid> actionIds, ConnectBase connect)
        {
            // The value maps an action id to the plot ids linked to it through ActionSupport.
            BusinessResult<Dictionary<Guid, List<Guid>>> businessResult = new BusinessResult<Dictionary<Guid, List<Guid>>>();

            using (var dataAccess = new DataAccessSession<Lanlavik.Progiciel.Data.SqlClient.DataAccessExceptionHandler>(connect, businessResult))
            {
                // Each ActionSupport row of a requested action yields its support's plot id. The
                // join on PV.Action keeps only links whose action row exists in the same domain.
                String sqlQuery = @"SELECT PV.Plot.Id, PV.ActionSupport.ActionId
                            FROM PV.ActionSupport
                            INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)
                            INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId)
                            WHERE PV.ActionSupport.ActionId IN (SELECT Id FROM @ActionIds) AND PV.ActionSupport.DomainId = @DomainId";

                using (var command = dataAccess.CreateSqlCommand(sqlQuery))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // Action ids are passed as a generic Guid table-valued parameter.
                    command.Parameters.Add(SqlQueryService.CreateTableParameter<Guid>("@ActionIds", actionIds));

                    using (var reader = command.ExecuteReader())
                    {
                        // Actions with no plot rows get no key here, unlike
                        // GetSupportRealizedYield, which adds missing ids.
                        businessResult.Value = new Dictionary<Guid, List<Guid>>();
                        while (reader.Read())
                        {
                            List<Guid> plotIds;

                            Guid actionId = reader.GetGuidValue("ActionId");
                            // Rows are grouped per action. For example, rows (P1, A) and (P2, A)
                            // give A → [P1, P2]. The reassignment stores back the same list
                            // instance.
                            if (businessResult.Value.TryGetValue(actionId, out plotIds))
                            {
                                plotIds.Add(reader.GetGuidValue("Id"));
                                businessResult.Value[actionId] = plotIds;
                            }
                            else
                            {
                                plotIds = new List<Guid>();
                                plotIds.Add(reader.GetGuidValue("Id"));
                                businessResult.Value.Add(actionId, plotIds);
                            }
                        }
                    }
                }
                if (businessResult.IsSuccess)
                {
                    dataAccess.Complete();
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Méthode permmettant d'obtenir l'ordre d'une action
        /// </summary>
        /// <param name="action">Action</param>
        /// <param name="connect">Connect</param>
        /// <returns>Ordre de l'action</returns>
        public static BusinessResult<int> GetActionOrder(Lanlavik.PV.Common.Action.Action action, Connect connect)
        {
            // The value is the ActionOrder column of the given action.
            BusinessResult<int> businessResult = new BusinessResult<int>();
            using (var dataAccess = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                String sqlQuery = @"SELECT PV.Action.ActionOrder
                                                        FROM PV.Action
                                                        WHERE PV.Action.DomainId = @DomainId
                                                        AND PV.Action.Id = @ActionId";


                using (var command = dataAccess.CreateSqlCommand(sqlQuery))
                {
                    // The parameter collection is cleared before the domain and action id
                    // parameters are added to it.
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", action.Id));

                    using (var reader = command.ExecuteReader())
                    {
                        // Every row overwrites Value, so the last row read wins. If no row
                        // matches, Value is never assigned in this method.
                        while (reader.Read())
                        {
                            businessResult.Value = reader.GetValue<int>("ActionOrder");
                        }
                    }
                }
                if (businessResult.IsSuccess)
                {
                    dataAccess.Complete();
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Méthode permettant de vérouiller les pages de la base
        /// </summary>
        /// <param name="ids">Identifiants des actions à vérouiller</param>
        /// <param name="connect">Connect</param>
        static BusinessResult LockActionPages(HashSet<Guid> ids, Connect connect)
        {
            // Both errors and success are carried by this result, which all three locking calls
            // share.
            BusinessResult businessResult = new BusinessResult();
            CommonRuleService commonRuleService = new CommonRuleService();

            // Each pair is a table name and the column in it that is matched against the given
            // ids.
            List<KeyValuePair<String, String>> data = new List<KeyValuePair<String, String>>();

            //Action
            data.Add(new KeyValuePair<String, String>("PV.Action", "Id"));
            data.Add(new KeyValuePair<String, String>("PV.ActionSupport", "ActionId"));
            data.Add(new KeyValuePair<String, String>("PV.ActionSupport_Equipment", "ActionId"));
            data.Add(new KeyValuePair<String, String>("PV.ActionSupport_Third", "ActionId"));            
            data.Add(new KeyValuePair<String, String>("PV.ActionHarvest", "ActionId"));
            data.Add(new KeyValuePair<String, String>("PV.ActionSupport_Harvest", "ActionId"));
            data.Add(new KeyValuePair<String, String>("PV.ActionSupport_HarvestMovement", "ActionId"));

            // The first batch covers PV.Action and its support, equipment, third, harvest and
            // harvest movement tables, keyed by Id or ActionId.
            commonRuleService.LockDatabasePages(data, ids, DataKinds.ACTION, connect, businessResult);

            //Action_Characteristics
            data.Clear();
            data.Add(new KeyValuePair<String, String>("PV.Movement_Characteristic", "ActionSupport_HarvestMovementId"));
            data.Add(new KeyValuePair<String, String>("PV.ActionSupport_HarvestMovement", "Id"));

            commonRuleService.LockDatabasePages2(data, ids, DataKinds.ACTION, connect, businessResult);

            //ActionSupplyDate
            data.Clear();
            // The third batch covers supply, batch number, support supply, weather and source
            // tables, all keyed by ActionId.
            data.Add(new KeyValuePair<String, String>("PV.ActionSupply", "ActionId"));
            data.Add(new KeyValuePair<String, String>("PV.ActionSupply_SupplyBatchNumber", "ActionId"));
            data.Add(new KeyValuePair<String, String>("PV.ActionSupport_Supply", "ActionId"));
            data.Add(new KeyValuePair<String, String>("PV.ActionSupportSupplyTfi", "ActionId"));
            data.Add(new KeyValuePair<String, String>("PV.ActionWeather", "ActionId"));
            data.Add(new KeyValuePair<String, String>("PV.ActionSource", "ActionId"));
            
            // No success check stands between the calls, so this batch runs even if an earlier
            // call recorded a failure in businessResult.
            commonRuleService.LockDatabasePages(data, ids, DataKinds.ACTION, connect, businessResult);   

            return businessResult;
        }

        /// <summary>
        /// Loads single-seed sowing rows, plots lacking crop or variety, and crops grouped by
        /// botanical species in one session, then builds the PlotCollection from them. The build
        /// runs after the session closes, whether or not the queries succeeded, using whatever rows
        /// were collected.
        /// </summary>
        private static PlotCollection ActionPlotDependencyLoadData(ActionCollection actions,
                                            BusinessResult businessResult,
                                            ConnectBase connect)
        {
            List<ActionPlotDependencyPlot> plotCollection = new List<ActionPlotDependencyPlot>();
            List<ActionPlotDependencySeed> seedCollection = new List<ActionPlotDependencySeed>();
            // Maps a botanical species id to the distinct (CropId, FertiCropId) pairs of crops of
            // that species; the HashSet drops repeated pairs.
            Dictionary<int, HashSet<(Guid, Guid)>> dictCollection = new Dictionary<int, HashSet<(Guid, Guid)>>();

            // Plot ids come from every action's ActionPlots, skipping actions whose list is null;
            // the HashSet removes plots shared by several actions.
            HashSet<Guid> plotIds = actions.Where(x => x.ActionPlots != null)
                                    .SelectMany(item => item.ActionPlots)
                                    .Select(actionSupport => actionSupport.PlotId)
                                    .ToHashSet();

            // ActionDescription is read on every action without a null check, so each action needs
            // a description here.
            HashSet<Guid> farmGroupIds = actions.Select(item => item.ActionDescription)
                                                .Select(item => item.FarmGroupId)
                                                .ToHashSet();
            
            using (var dataAccess = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, businessResult))
            {
                // Charge les actions des groupes d'exploitation où une seule graine est semée
                String sqlQuery = @"SELECT PV.ActionSupply.ActionId
                                        ,PV.ActionSupply.SupplyId
                                        ,PV.Seed.VarietyId
                                        ,PV.Harvest.BotanicalSpeciesId
                                        ,PV.Harvest.ImageId
                                    FROM PV.ActionSupply
                                        INNER JOIN PV.Seed ON 
                                            (PV.ActionSupply.SupplyId = PV.Seed.SeedId 
                                            AND PV.ActionSupply.DomainId = PV.Seed.DomainId)
                                        INNER JOIN PV.Harvest ON 
                                            (PV.Seed.VarietyId = PV.Harvest.Id 
                                            AND PV.Seed.DomainId = PV.Harvest.DomainId)
                                    WHERE PV.ActionSupply.ActionId IN (SELECT ActionS.ActionId
                                                                        FROM PV.ActionSupply AS ActionS
                                                                        INNER JOIN PV.Seed ON 
                                                                        (ActionS.SupplyId = PV.Seed.SeedId 
                                                                        AND ActionS.DomainId = PV.Seed.DomainId)
                                                                        INNER JOIN PV.Action ON (PV.Action.Id = ActionS.ActionId 
                                                                        AND PV.Action.DomainId = ActionS.DomainId)
                                                                        WHERE PV.Action.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)
                                                                        GROUP BY ActionS.ActionId
                                                                        HAVING Count(ActionS.SupplyId)= 1)
                                    AND PV.ActionSupply.DomainId = @DomainId;";

                using (var command = dataAccess.CreateSqlCommand(sqlQuery))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var seed = new ActionPlotDependencySeed();

                            seed.ActionId = reader.GetGuidValue("ActionId");
                            seed.SupplyId = reader.GetGuidValue("SupplyId");
                            seed.VarietyId = reader.GetGuidValue("VarietyId");
                            // BotanicalSpeciesId is an integer key, matching the int table
                            // parameter used by the crop query.
                            seed.BotanicalSpeciesId = reader.GetValue<int>("BotanicalSpeciesId");
                            seed.ImageId = reader.GetGuidValue("ImageId");

                            seedCollection.Add(seed);
                        }
                    }
                }

                // Charge les parcelles concernées par les actions
                sqlQuery = @"SELECT PV.Plot.Id
                                        ,PV.ActionSupport.SupportId
                                        ,PV.Plot.CropId
                                        ,PV.Plot.VarietyId
                                        ,PV.Plot.CityId
                                        ,PV.Plot.SoilKindId
                                        ,PV.Plot.PVPlotKindId
                                        FROM PV.Support
                                        INNER JOIN PV.ActionSupport ON 
                                            (PV.Support.Id = PV.ActionSupport.SupportId 
                                            AND PV.Support.DomainId = PV.ActionSupport.DomainId)
                                        INNER JOIN PV.Plot ON 
                                            (PV.Support.Id = PV.Plot.SupportId 
                                            AND PV.Support.DomainId = PV.Plot.DomainId)
                                        WHERE PV.Support.DomainId = @DomainId
                                        AND PV.Plot.Id IN (SELECT Id FROM @PlotIds);";

                using (var command = dataAccess.CreateSqlCommand(sqlQuery))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ActionPlotDependencyPlot plots = new ActionPlotDependencyPlot();

                            plots.PlotId = reader.GetGuidValue("Id");
                            plots.SupportId = reader.GetGuidValue("SupportId");
                            plots.CropId = reader.GetGuidValue("CropId");
                            plots.VarietyId = reader.GetGuidValue("VarietyId");
                            // CityId is stored as the string form of the Guid read.
                            plots.CityId = reader.GetGuidValue("CityId").ToString();
                            // SoilKindId is read as nullable, unlike the other ids.
                            plots.SoilKindId = reader.GetNullableValue<Guid>("SoilKindId");
                            plots.PVPlotKindId = reader.GetValue<int>("PVPlotKindId");

                            // Only plots with a null or empty crop or variety id are kept. A plot
                            // with a crop but an empty variety is kept; one with both set is
                            // dropped.
                            if (GuidHelper.IsNullOrEmpty(plots.CropId) || GuidHelper.IsNullOrEmpty(plots.VarietyId))
                            {
                                plotCollection.Add(plots);
                            }
                        }
                    }
                }

                // Charge les cultures ayant la même espèce botanique que les graines semées
                IEnumerable<int> botanicalSpecies = seedCollection.Select(sowing => sowing.BotanicalSpeciesId);

                // Selects every crop of the domain whose harvest row has one of the seeds'
                // botanical species, with its FertiCropId, ordered by species.
                sqlQuery = @"SELECT PV.Crop.CropId
                                ,PV_System.BotanicalSpecies.Id
                                ,PV.Crop.FertiCropId
                                FROM PV.Crop
                                INNER JOIN PV.Harvest ON 
                                    (PV.Crop.CropId = PV.Harvest.Id 
                                    AND PV.Crop.DomainId = PV.Harvest.DomainId)
                                INNER Join PV_System.BotanicalSpecies ON
                                    (PV_System.BotanicalSpecies.Id = PV.Harvest.BotanicalSpeciesId)
                                WHERE PV.Crop.DomainId = @DomainId                                
                                AND PV_System.BotanicalSpecies.Id IN (SELECT Id FROM @BotanicalSpeciesIds) 
                                ORDER BY PV_System.BotanicalSpecies.Id;";
                
                using (var command = dataAccess.CreateSqlCommand(sqlQuery))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@BotanicalSpeciesIds", botanicalSpecies));
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            
                            HashSet<(Guid, Guid)> listPv;

                            int botanicalSpeciesId = reader.GetValue<int>("Id");
                            Guid cropId = reader.GetGuidValue("CropId");
                            Guid fertiCropId = reader.GetGuidValue("FertiCropId");

                            // Crop pairs are accumulated per species; the reassignment stores back
                            // the same set.
                            if(dictCollection.TryGetValue(botanicalSpeciesId, out listPv))
                            {
                                listPv.Add((cropId,fertiCropId));
                                dictCollection[botanicalSpeciesId] = listPv;
                            }
                            else
                            {
                                listPv = new HashSet<(Guid, Guid)>();
                                listPv.Add((cropId,fertiCropId));
                                dictCollection.Add(botanicalSpeciesId, listPv);
                            }
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    dataAccess.Complete();
                }
            }
            // Seeds, kept plots and species groups are combined by GetUpdatableDependencyPlot into
            // the returned PlotCollection.
            return GetUpdatableDependencyPlot(actions,seedCollection,plotCollection,dictCollection);
        }

        /// <summary>
        /// lit toutes les opérations de semis parmi les actions données
        /// </summary>
        /// <param name="actionIds">Identifiants des actions</param>
        /// <param name="connect">Connect</param>
        /// <returns>return actionIds</returns>
        static BusinessResult<HashSet<Guid>> GetSowingActionIds(HashSet<Guid> actionIds, ConnectBase connect)
        {
            // Value starts as an empty set, so when no action matches, the result holds an empty
            // set rather than null.
            BusinessResult<HashSet<Guid>> businessResult = new BusinessResult<HashSet<Guid>>()
            {
                Value = new HashSet<Guid>()
            };

            using (var dataAccess = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, businessResult))
            {
                // Charge les actions de semis parmi les actions données
                String sqlQuery = @"
SELECT PV.Action.Id
FROM PV.Action INNER JOIN PV.Operation ON  (PV.Action.OperationId = PV.Operation.Id  AND PV.Action.DomainId = PV.Operation.DomainId)
WHERE PV.Operation.OperationKindId = @OperationKindId
AND PV.Action.Id IN (SELECT Id FROM @actionIds)                                      
AND PV.Action.DomainId = @DomainId;";

                using (var command = dataAccess.CreateSqlCommand(sqlQuery))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // The sowing kind's string value is converted to an integer with the invariant
                    // culture to match OperationKindId.
                    command.SetParam("@OperationKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(OperationKinds.Sowing), CultureInfo.InvariantCulture));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@actionIds", actionIds));
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Ids are added to a HashSet, so duplicate rows leave one entry each.
                            businessResult.Value.Add(reader.GetGuidValue("Id"));
                        }
                    }
                }

                // The session is completed only when reading recorded no failure in
                // businessResult.
                if (businessResult.IsSuccess)
                {
                    dataAccess.Complete();
                }
            }

            return businessResult;
        }
    }
}
