/*
 * Removes crop varieties and keeps the records that hang off them in step: seeds, aspects,
 * harvests and image lookups. DeleteVarieties runs inside one transaction scope. It checks which
 * ids are still in use, hides those ids instead of deleting them, then deletes the seeds, the
 * variety rows, the aspects and the harvests that belong to the unused ids. Every step adds its
 * violations to the shared BusinessResult, and that result decides whether the scope is completed.
 * Harvests are matched to varieties by the same Guid: the update helper copies variety.Id into
 * harvest.Id, and the delete step passes variety ids to DeleteHarvests.
 */
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Supply.Seed;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.IC.Common.Linq;

namespace Lanlavik.PV.Core.List.Crop
{
    public partial class CropDalService
    {
        #region Var
        /// <summary>
        /// Writes each variety's editable columns back to PV.Variety, one UPDATE per variety,
        /// limited to the current domain. A variety whose row is missing or in another domain
        /// matches no row and is skipped silently.
        /// </summary>
        private static void UpdateVarietyData(Connect localConnect, IEnumerable<Variety> existingVarieties)
        {
            var query = @"UPDATE PV.Variety
                                                SET PV.Variety.NationalVarietyId = @NationalVarietyId,
                                                    PV.Variety.Code = @Code,
                                                    PV.Variety.DefaultPACSpecificationId = @DefaultPACSpecificationId,
                                                    PV.Variety.IsVisible = @IsVisible,
                                                    PV.Variety.SiexCode = @SiexCode
                                                WHERE PV.Variety.DomainId = @DomainId AND PV.Variety.VarietyId = @VarietyId;";

            foreach (var variety in existingVarieties)
            {
                // Each iteration creates and disposes its own command, so no parameter values
                // carry over from one variety to the next.
                using (SqlCommand cmd = localConnect.CreateSqlCommand(query))
                {
                    cmd.Parameters.Clear();
                    // A null NationalId and Guid.Empty are both stored as SQL NULL. This also
                    // writes null back into the caller's Variety object, so the caller sees the
                    // normalised value afterwards.
                    if (GuidHelper.IsNullOrEmpty(variety.NationalId))
                    {
                        variety.NationalId = null;
                    }
                    cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalVarietyId", variety.NationalId));
                    cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@DefaultPACSpecificationId", variety.DefaultPACSpecificationId));
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", variety.Code));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)variety.IsVisible));
                    // When CuadernoInfo is null, the ?. operator passes a null SiexCode, so the
                    // column is cleared and no exception is thrown.
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@SiexCode", variety.CuadernoInfo?.SiexCode));
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@VarietyId", variety.Id));

                    // Attaches the variety sync context to the command before it runs, so the
                    // change is tracked under VarietySyncConcept.
                    SyncSqlQueryService.UseContextInQuery(VarietySyncConcept, cmd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Passes a variety's hidden state on to its seeds. Only varieties with IsVisible == 0 are
        /// handled: a variety becoming visible again never un-hides its seeds. Changed seeds are
        /// collected and saved in one UpdateSeeds call, and the outcome is merged into
        /// businessResult.
        /// </summary>
        private static void UpdateSeedFromVariety(BusinessResult businessResult, Connect localConnect, IEnumerable<Variety> existingVarieties)
        {
            var fm = ComputeRightDalService.GetFunctions(localConnect, businessResult);
            var customerKind = FunctionManagerServerHelper.GetSolutionCustomerKind();
            // The work runs only if businessResult is still successful and the customer holds the
            // creation right for its kind. An Lxp customer needs right "43" and a Pv customer
            // needs right "45". Any other customer kind skips the whole seed update.
            if (businessResult.IsSuccess && ((customerKind == CustomerKind.Lxp && FunctionManagerServerHelper.IsRightTypeCreation(fm, "43")) || (customerKind == CustomerKind.Pv && FunctionManagerServerHelper.IsRightTypeCreation(fm, "45"))))
            {
                var seedsToUpdate = new SeedCollection();
                // Quand la variété passe à non visible, passer la spécification à non visible
                var seedFilterOptions = new SeedFilter { SeedFilterSettings = new SeedFilterSettings(), DefaultFilterSettings = new DefaultFilterSettings() };
                // A single filter object is reused, and its VarietyId is overwritten on each pass,
                // so each LoadSeeds call returns only that variety's seeds.
                foreach (var variety in existingVarieties.Where(item => item.IsVisible == 0))
                {
                    seedFilterOptions.VarietyId = variety.Id;
                    var result = SeedDalService.LoadSeeds(seedFilterOptions, localConnect);
                    // If loading seeds fails, that variety's seeds are skipped, and the failed
                    // result is not merged into businessResult.
                    if (result.IsSuccess)
                    {
                        foreach (var seed in result.Value)
                        {
                            // Only seeds whose visibility differs are queued. For example, a
                            // variety with 3 seeds, 1 of them already hidden, adds 2 seeds to the
                            // update.
                            if (seed.SupplyDescription.IsVisible != variety.IsVisible)
                            {
                                seed.SupplyDescription.IsVisible = variety.IsVisible;
                                seedsToUpdate.Add(seed);
                            }
                        }
                    }
                }

                if (seedsToUpdate.Any())
                {
                    // Clears the variety restriction left over from the last loop pass before the
                    // filter is used for the batch update.
                    seedFilterOptions.VarietyId = Guid.Empty;
                    businessResult.Merge(new SeedDalService().UpdateSeeds(seedsToUpdate, seedFilterOptions, localConnect));
                }
            }
        }

        /// <summary>
        /// Rebuilds one harvest description per variety, using the variety's name and visibility,
        /// and saves them through HarvestDalService.UpdateHarvests.
        /// </summary>
        private static void UpdateHarvestFromVariety(VarietyFilter varietyFilter, BusinessResult businessResult, Connect localConnect,
                                                     IEnumerable<Variety> existingVarieties)
        {
            LookupHarvestFilter filter = new LookupHarvestFilter();
            filter.LoadingLevel = LoadingLevel.Full;
            // Harvests are loaded by variety ids, because a variety and its harvest share the same
            // Guid.
            filter.IdsToLoad = new HashSet<Guid>(existingVarieties.Select(item => item.Id));
            // Full loading is requested because the existing HarvestKind is needed below.
            List<LookupHarvest> results = HarvestDalService.Load(filter, localConnect, businessResult);

            if (businessResult.IsSuccess)
            {
                var harvests = new HarvestCollection();

                Common.Harvest.Harvest harvest = null;
                foreach (var variety in existingVarieties)
                {
                    harvest = new Common.Harvest.Harvest();
                    harvest.Id = variety.Id;
                    harvest.HarvestDescription.Name = variety.Name;
                    harvest.HarvestDescription.IsVisible = variety.IsVisible;
                    // The existing HarvestKind is kept because the rebuilt harvest starts empty.
                    // First throws if no harvest was loaded for a variety's id, so every variety
                    // passed in must already have a harvest.
                    harvest.HarvestDescription.HarvestKind = results.First(item => item.Id == harvest.Id).HarvestKind;
                    harvests.Add(harvest);
                }

                if (harvests.Any())
                {
                    // Only the description info level is updated. The caller's FilterInfoLevels
                    // are passed through unchanged.
                    var harFilter = new HarvestFilter
                    {
                        InfoLevels = HarvestInfoLevels.Description,
                        FilterInfoLevels = varietyFilter.FilterInfoLevels
                    };
                    BusinessResult result = HarvestDalService.UpdateHarvests(harvests, harFilter, localConnect);
                    businessResult.Merge(result);
                }
            }
        }

        /// <summary>
        /// A variety that is still in use is hidden (IsVisible = 0) and flagged with UsingError. An
        /// unused variety is deleted together with its seeds, its aspect and its harvest.
        /// UsingError alone does not stop the transaction from committing, so used and unused ids
        /// can be mixed in one call.
        /// </summary>
        public void DeleteVarieties(IEnumerable<Guid> varietyIds, VarietyFilter varietyFilter, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(varietyIds, "varietyIds");
            ParameterHelper.CheckNullParameter(varietyFilter, "varietyFilter");

            // sync check
            SyncSqlQueryService.CheckSyncNullParameter(varietyFilter.FilterInfoLevels == FilterInfoLevels.SupplyDescriptionSeed );

            SqlCommand cmd;
            List<Guid> usedIds = new List<Guid>();
            Connect localConnect = null;

            // An empty id list returns before any transaction or connection is opened.
            if (!varietyIds.Any())
            {
                return;
            }

            // The scope option comes from the caller's connect, so the work can join an outer
            // transaction. Leaving the block without scope.Complete() rolls back everything done
            // inside it.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    // Gets a connection to work with. The finally block hands it back through
                    // DisposeConnectLocal.
                    localConnect = DalHelper.GetConnectLocal(connect);

                    // Check if using variety
                    var varietyChecker = new IsVarietyUsedChecker()
                    {
                        Connect = localConnect,
                        BR = businessResult
                    };
                    varietyChecker.IdsToCheck = varietyIds;
                    // varietyChecker.Result maps each checked id to true when the variety is still
                    // referenced elsewhere.
                    varietyChecker.Execute();

                    // If the check itself failed, the method returns without completing the scope.
                    // Nothing has been written yet, and the finally block still releases the
                    // connection.
                    if (!businessResult.IsSuccess)
                    {
                        return;
                    }

                    // Set à false
                    foreach (KeyValuePair<Guid, bool> pair in varietyChecker.Result)
                    {
                        if (pair.Value)
                        {
                            // A Variety holding only an Id is enough to key the entity reference
                            // that the UsingError violation is attached to.
                            Variety v = new Variety();
                            v.Id = pair.Key;
                            businessResult.EntitiesRef[v].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError);
                            usedIds.Add(v.Id);
                        }
                    }

                    // Change stock to false
                    if (usedIds.Count > 0)
                    {
                        // Used varieties stay in the database but are hidden, scoped to the
                        // current domain and tagged with the sync context.
                        using (cmd = localConnect.CreateSqlCommand(@"UPDATE PV.Variety
                                                        SET PV.Variety.IsVisible = 0
                                                        WHERE PV.Variety.VarietyId IN (SELECT id FROM @usedVarieties)
                                                        AND PV.Variety.DomainId = @DomainId;"))
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@usedVarieties", usedIds));
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            SyncSqlQueryService.UseContextInQuery(VarietySyncConcept, cmd);
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // Delete unused
                    List<Guid> unusedIds = varietyIds.Except(usedIds).ToList();
                    if (unusedIds.Count > 0)
                    {
                        // Suppression des semis associés à la variété
                        var seedIdsToDelete = new List<Guid>();
                        // Reads the ids of seeds that point at the varieties about to be deleted.
                        // Those seeds are deleted first because they reference the variety rows.
                        using (cmd = localConnect.CreateSqlCommand(@"SELECT SeedId
                                                                                    FROM PV.Seed
                                                                                    WHERE PV.Seed.VarietyId in (SELECT id FROM @unusedVarietieIds)
                                                                                    AND DomainId = @DomainId;"))
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedVarietieIds", unusedIds));
                            using (var reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    seedIdsToDelete.Add(SqlQueryService.GetGuidFromDataReader(reader, "SeedId"));
                                }
                            }
                        }
                        if (seedIdsToDelete.Count > 0)
                        {
                            SeedFilter seedFilter = new SeedFilter
                            {
                                FilterInfoLevels = varietyFilter.FilterInfoLevels
                            };
                            // Seeds are deleted at the Supply scope, and their violations join the
                            // shared result.
                            BusinessResult seedBusinessResult = new SeedDalService().DeleteSeeds(seedIdsToDelete, DeleteScope.Supply, seedFilter, localConnect);
                            businessResult.Merge(seedBusinessResult);
                        }

                        // Récupération aspect à supprimer
                        // Ne pas mettre le test developer.checkaspects, car les aspects peuvent etre à false d'un coup si le filtre est à true 
                        IEnumerable<Guid> aspectIds = GetAspectIdsForVarieties(unusedIds, localConnect);

                        // Delete varieties
                        string query = @"DELETE PV.Variety 
                                                    FROM PV.Variety 
                                                    WHERE PV.Variety.VarietyId IN (SELECT Id FROM @unusedVarieties) 
                                                    AND DomainId = @DomainId;";

                        using (cmd = localConnect.CreateSqlCommand(query))
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedVarieties", unusedIds));
                            SyncSqlQueryService.UseContextInQuery(VarietySyncConcept, cmd);
                            cmd.ExecuteNonQuery();
                        }

                        // Delete aspects
                        if (aspectIds != null && aspectIds.Any() && businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                        {
                            var aspectResult = new BusinessResult();
                            AspectDalService.DeleteAspects(aspectIds.ToList(), localConnect, aspectResult);
                            businessResult.Merge(aspectResult);
                        }
                    }

                    // Harvests are deleted by the same ids as the varieties. This runs even when
                    // unusedIds is empty, in which case it is given an empty list.
                    BusinessResult hbr = new HarvestDalService().DeleteHarvests(unusedIds, true, new HarvestFilter { FilterInfoLevels = varietyFilter.FilterInfoLevels }, localConnect);
                    businessResult.Merge(hbr);

                    //Validation
                    if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) != null && businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                    {
                        scope.Complete();
                    }
                }
                catch (SqlException ex)
                {
                    // SQL errors are turned into violations on businessResult instead of being
                    // rethrown. The scope is left uncompleted, so the transaction rolls back.
                    new SqlDataExceptionHandlerVariety().Analyze(ex, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }
        }

        /// <summary>
        /// Returns the aspect id of each given variety in the current domain. Null and Guid.Empty
        /// values are left out, so the list can be shorter than the input. It takes its own local
        /// connect from the caller's connect and releases it afterwards.
        /// </summary>
        public List<Guid> GetAspectIdsForVarieties(List<Guid> varietyIds, Connect connect)
        {
            List<Guid> aspectIds;
            const string query = @"SELECT PV.Variety.AspectId FROM PV.Variety
                                    WHERE PV.Variety.VarietyId IN (SELECT Id FROM @varietyIds)
                                                    AND DomainId = @DomainId;";

            Connect localConnect = DalHelper.GetConnectLocal(connect);
            try
            {
                using (SqlCommand cmd = localConnect.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@varietyIds", varietyIds));

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        aspectIds = new List<Guid>();
                        while (reader.Read())
                        {
                            aspectIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "AspectId"));
                        }
                    }
                }
            }
            finally
            {
                DalHelper.DisposeConnectLocal(localConnect, connect);
            }
            // Varieties without an aspect are dropped here. For example, 3 varieties of which 1
            // has no aspect give 2 ids.
            return aspectIds.Where(guid => !GuidHelper.IsNullOrEmpty(guid)).ToList();
        }
        #endregion Var

        #region Crop
        /// <summary>
        /// Returns (harvest id, image id) pairs. Referential harvests are looked up in the Lanlavik
        /// domain, and all others in the current domain. Ids that are not found are simply missing
        /// from the result, so the list can be shorter than the input.
        /// </summary>
        public static List<Tuple<Guid, Guid>> GetImageIds(IEnumerable<Guid> harvestIds, bool isReferential, Data.ConnectBase connect, BusinessResult br)
        {
            string query = @"
SELECT PV.Harvest.Id, PV.Harvest.ImageId
FROM PV.Harvest
WHERE PV.Harvest.Id IN (SELECT id FROM @HarvestIds) AND PV.Harvest.DomainId = @DomainId
";

            List<Tuple<Guid, Guid>> crops = new List<Tuple<Guid, Guid>>();
            using (DataAccessSession<SqlDataExceptionHandlerVariety> session = new DataAccessSession<SqlDataExceptionHandlerVariety>(connect, br))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    // Referential harvests are looked up under the Lanlavik domain id, and all
                    // others under the current domain id.
                    command.SetParam("@DomainId", isReferential ? SqlQueryService.GetLanlavikDomainId() : SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestIds", harvestIds));
                    using (DataAccessReaderResult r = command.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            // Column 0 is the harvest id and column 1 is the image id, matching
                            // the SELECT order.
                            crops.Add(Tuple.Create(r.GetGuid(0), r.GetGuid(1)));
                        }
                    }

                    // Completes the session only after all rows have been read.
                    session.Complete();
                }
            }

            return crops;
        }

        /// <summary>
        /// Convenience wrapper around GetImageIds for one harvest, using a null connect.
        /// </summary>
        public Guid GetImageId(Guid harvestId, bool isReferential, BusinessResult businessResult)
        {
            // Indexing [0] throws ArgumentOutOfRangeException when the harvest is not found,
            // because GetImageIds then returns an empty list.
            return GetImageIds(harvestId.Yield(), isReferential, null, businessResult)[0].Item2;
        }
        #endregion Crop
    }
}
