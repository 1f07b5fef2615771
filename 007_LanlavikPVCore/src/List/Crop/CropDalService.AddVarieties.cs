/*
 * Inserts varieties into the database, each with a matching field-crop harvest, an aspect and
 * optionally a seed, and provides helpers for PAC specification lookup, variety id switching and
 * crop residue updates. AddVarieties loops over the varieties; each one gets a harvest built from
 * its botanical species and a unit chosen by ComputeHarvestUnitId, then its own transaction scope.
 * In that scope the harvest is either reused, when a matching harvest already exists, or created,
 * and then the aspect, the PV.Variety row and the seed are written. The returned map pairs each
 * reused harvest id with the id the caller supplied, and the same shared BusinessResult collects
 * violations across all varieties. UpdateResidues expands each residue into per-element rows
 * through GetResiduesToSave, converts their values and writes them in one data access session.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Supply.Seed;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Transactions;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>Provides services for manipulate data on DB</summary>
    public partial class CropDalService
    {
#region [Methods]

#region Variety

        /// <summary>
        /// Returns a map from the id of an already existing harvest to the id the caller gave the
        /// variety, with an entry only for varieties whose harvest already existed. Null entries in
        /// the collection are skipped. A variety is skipped with no violation when no unit can be
        /// computed for it. Each other variety commits in its own transaction scope only if
        /// businessResult holds no violation at the end of that variety.
        /// </summary>
        public Dictionary<Guid, Guid> AddVarieties(VarietyCollection varieties, VarietyFilter varietyFilter, bool addSeed, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(varieties, nameof(varieties));
            ParameterHelper.CheckNullParameter(varietyFilter, nameof(varietyFilter));
            SyncSqlQueryService.CheckSyncNullParameter(varietyFilter.FilterInfoLevels == FilterInfoLevels.SyncLoad);


            // The column list and the VALUES list are split into pieces so that an optional
            // DefaultPACSpecificationId column and its value can be inserted into both before the
            // closing parenthesis.
            string sqlQueryHarvestDescription = @"INSERT INTO PV.Variety (VarietyId, DomainId, NationalVarietyId, AspectId, Code, IsVisible, SiexCode";
            string sqlQueryHarvestDescriptionSecond = @")
                                                    VALUES (@VarietyId, @DomainId, @NationalVarietyId, @AspectId, @Code, @IsVisible, @SiexCode";
            string sqlQueryEnd = @");";

            // Used when the variety's harvest already exists: it sets IsCustom to 0 on that
            // existing harvest instead of inserting a new one.
            string sqlQueryForUpdateReferentialHarvest = @"UPDATE PV.Harvest SET IsCustom = 0 WHERE PV.Harvest.Id = @Id AND DomainId = @DomainId";

            /** When we need to create a variety, we need to create a harvest as well **/
            LoadListService loadListService = new LoadListService();
            // Reassigned several times per variety, first for the species lookup and then inside
            // the transaction scope, and released through DalHelper.DisposeConnectLocal on every
            // branch.
            Connect connectLocal = null;
            Dictionary<Guid, Guid> verietiesIds = new Dictionary<Guid, Guid>();
            // When the caller passes null, violations are gathered in a local result the caller
            // never sees, and only the returned map reports the outcome.
            businessResult ??= new BusinessResult();
            try
            {
                var aspectDalService = new AspectDalService();
                foreach (Variety variety in varieties)
                {
                    if (variety != null)
                    {
                        // This connection serves only the botanical species lookup and the unit
                        // computation; it is released before the transaction scope is opened.
                        connectLocal = connect.GetConnectLocal();

                        // The harvest reuses the variety's id, so the variety and its harvest
                        // share one key unless a unicity match replaces it below.
                        Lanlavik.PV.Common.Harvest.Harvest harvest = new Lanlavik.PV.Common.Harvest.Harvest { Id = variety.Id };
                        harvest.HarvestDescription.BotanicalSpeciesId = variety.BotanicalSpeciesId;
                        harvest.HarvestDescription.IsCustom = 0;
                        harvest.HarvestDescription.IsVisible = 1;
                        harvest.HarvestDescription.Name = variety.Name;
                        harvest.HarvestDescription.HarvestKind = HarvestKinds.FieldCrop;
                        // The lookup writes its violations into a separate result, so a failed
                        // lookup can be merged into businessResult (see the else branch) without
                        // the harvest being built any further.
                        BotanicalSpecies botanicalSpecies = loadListService.LoadBotanicalSpeciesFromBotanicalSpeciesId(new BotanicalSpeciesFilter { BotanicalSpeciesId = variety.BotanicalSpeciesId, FilterInfoLevels = varietyFilter.FilterInfoLevels }, connectLocal, out BusinessResult businessResultTemp);

                        if (!businessResultTemp.HasViolations())
                        {
                            harvest.HarvestDescription.ImageId = botanicalSpecies.ImageId;
                            // An empty Guid means no unit could be found for this species or crop;
                            // the check two steps below then skips the variety entirely.
                            harvest.HarvestDescription.UnitId = ComputeHarvestUnitId(varietyFilter, botanicalSpecies, harvest, connectLocal, businessResult);
                            SetDefaultVegetalProduct(botanicalSpecies, harvest);
                            if (!harvest.HarvestDescription.UnitId.IsNullOrEmpty())
                            {
                                /* Open connection/Open Transaction */
                                DalHelper.DisposeConnectLocal(connectLocal, connect);

                                // Each variety gets its own scope, so a variety that fails rolls
                                // back its own harvest, aspect, variety and seed rows but leaves
                                // earlier committed varieties in place.
                                using (var currentScope = TransactionScopeHelper.GetNewTransactionScope(connect.GetTransactionScopeOption()))
                                {
                                    #region Creation Variety Harvest
                                    // A fresh connection is opened here, inside the scope, so that
                                    // every write for this variety runs within the transaction.
                                    connectLocal = connect.GetConnectLocal();
                                    HarvestRuleService harvestRuleService = new HarvestRuleService();

                                    // Ids listed in NoCheckedHarvestIds bypass the unicity check,
                                    // so their harvest is always created as new in the else branch
                                    // below (unless an earlier violation in businessResult is
                                    // already present).
                                    bool isSwitched = varietyFilter.NoCheckedHarvestIds?.Contains(variety.Id) == true;
                                    if (!isSwitched)
                                    {
                                        harvestRuleService.CheckHarvestUnicity(harvest, true, connectLocal, businessResult);
                                    }

                                    // A unicity violation means a harvest matching this one
                                    // already exists; the first EntitiesRef entry holds that
                                    // harvest's id, which is then used in place of the supplied
                                    // one.
                                    if (businessResult.AllViolations(BusinessErrorKindsPV.EntityRef.Unicity).IsNotNullOrEmpty())
                                    {
                                        // Keys are the existing harvest ids, so if two varieties
                                        // in the same call matched the same existing harvest,
                                        // Dictionary.Add would throw ArgumentException, which the
                                        // SqlException handlers do not catch.
                                        verietiesIds.Add((Guid)businessResult.EntitiesRef[0].IdEntity[nameof(Variety.Id)], variety.Id);
                                        variety.Id = (Guid)businessResult.EntitiesRef[0].IdEntity[nameof(Variety.Id)];

                                        try
                                        {
                                            // The matched existing harvest is turned into a
                                            // non-custom (referential) one, and the variety row is
                                            // locked under the variety sync concept before the
                                            // update runs.
                                            using (SqlCommand command = connectLocal.CreateSqlCommand(sqlQueryForUpdateReferentialHarvest))
                                            {
                                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", variety.Id));

                                                /* Lock record and context parameters */
                                                SyncSqlQueryService.LockRecordWithSyncContext(VarietySyncConcept, "PV.Variety",
                                                    new List<TableKeyColumn>() { new TableKeyColumn { Name = "VarietyId", Value = variety.Id.ToString() } },
                                                    connectLocal, businessResult);

                                                SyncSqlQueryService.UseContextInQuery(CropSyncConcept, command);
                                                command.ExecuteNonQuery();
                                            }
                                        }
                                        catch (SqlException sqlException)
                                        {
                                            new SqlDataExceptionHandlerVariety().Analyze(sqlException, variety, businessResult);
                                            // Leaves the foreach loop: the scope is disposed
                                            // without Complete, so this variety's writes roll back
                                            // and the remaining varieties are not processed.
                                            break;
                                        }
                                        // Cleared so that the next variety's unicity check does
                                        // not read this variety's EntitiesRef[0].
                                        businessResult.EntitiesRef.Clear();
                                    }
                                    else
                                    {
                                        /* Create Variety Harvest */
                                        HarvestCollection harvests = new HarvestCollection { harvest };
                                        // No match was found, so the harvest built above is
                                        // inserted with the variety's id.
                                        HarvestDalService.AddHarvests(harvests, new HarvestFilter { FilterInfoLevels = varietyFilter.FilterInfoLevels }, connectLocal, businessResult);
                                    }
                                    #endregion

                                    #region Creation Variety
                                    try
                                    {
                                        // The aspect is written in every case except a sync load
                                        // where the variety already has an aspect and the sync
                                        // filter exists with LoadAspect false. Example: SyncLoad
                                        // with an aspect and LoadAspect false skips the aspect
                                        // insert, but the variety row still references
                                        // variety.Aspect.Id.
                                        if (varietyFilter.FilterInfoLevels != FilterInfoLevels.SyncLoad || variety.Aspect == null || varietyFilter.SyncFilter == null || varietyFilter.SyncFilter.LoadAspect)
                                        {
                                            /** Create variety's aspect **/
                                            if (variety.Aspect == null)
                                            {
                                                // A variety with no aspect receives a generated
                                                // point aspect with a new id, which the insert below
                                                // then uses as its AspectId.
                                                variety.Aspect = AspectRule.GetRandomAspect(Guid.NewGuid(), Lanlavik.IC.Core.Geometries.GeometryType.Point);
                                            }

                                            BusinessResult resultTemp = aspectDalService.AddAspects(new AspectCollection { variety.Aspect }, connectLocal);
                                            businessResult.Merge(resultTemp);
                                        }

                                        // Example: with a DefaultPACSpecificationId the query ends
                                        // "... SiexCode , DefaultPACSpecificationId ) VALUES (...
                                        // @SiexCode , @DefaultPACSpecificationId );", keeping the
                                        // column and value counts equal; without one, both
                                        // optional pieces are left out.
                                        string query = sqlQueryHarvestDescription;
                                        if (variety.DefaultPACSpecificationId != null)
                                        {
                                            query += " , DefaultPACSpecificationId ";
                                        }

                                        query += sqlQueryHarvestDescriptionSecond;
                                        if (variety.DefaultPACSpecificationId != null)
                                        {
                                            query += " , @DefaultPACSpecificationId ";
                                        }

                                        query += sqlQueryEnd;

                                        using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                                        {
                                            command.Parameters.Clear();
                                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@VarietyId", variety.Id));
                                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                            // An empty national id is turned into null so that the
                                            // nullable parameter writes NULL instead of an empty
                                            // Guid.
                                            if (variety.NationalId.IsNullOrEmpty())
                                            {
                                                variety.NationalId = null;
                                            }

                                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalVarietyId", variety.NationalId));
                                            if (variety.DefaultPACSpecificationId != null)
                                            {
                                                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@DefaultPACSpecificationId", variety.DefaultPACSpecificationId));
                                            }

                                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", variety.Aspect.Id));
                                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", variety.Code));
                                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", (int)variety.IsVisible));
                                            // The null-conditional chain sends null as the SiEX
                                            // code when CuadernoInfo is missing.
                                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@SiexCode", variety?.CuadernoInfo?.SiexCode));

                                            SyncSqlQueryService.UseContextInQuery(VarietySyncConcept, command);

                                            command.ExecuteNonQuery();
                                        }
                                    }
                                    catch (SqlException sqlException)
                                    {
                                        new SqlDataExceptionHandlerVariety().Analyze(sqlException, variety, businessResult);
                                        // Same as in the harvest update: this exits the whole
                                        // loop, and this variety's transaction rolls back.
                                        break;
                                    }
                                    #endregion

                                    if (addSeed)
                                    {
                                        #region Creation Seed
                                        /** Create seed if user can do it **/
                                        if (varietyFilter.FarmGroupId == null)
                                        {
                                            // The looked-up farm group is stored on the filter, so
                                            // later varieties in the same call reuse it without
                                            // querying again.
                                            varietyFilter.FarmGroupId = new FarmDalService().GetFarmGroupId(connectLocal, businessResult);
                                        }

                                        // A failure while loading rights returns at once: the
                                        // scope is left without Complete, so this variety rolls
                                        // back and the ids collected so far are returned.
                                        FunctionManager functionManager = ComputeRightDalService.GetFunctions(connectLocal, businessResult, false);
                                        if (!businessResult.IsSuccess)
                                        {
                                            return verietiesIds;
                                        }

                                        // A seed is created only when right "92" is granted for
                                        // creation, together with either right "43" for creation
                                        // with a known farm group or right "45" for creation.
                                        if ((varietyFilter.FarmGroupId != null && FunctionManagerServerHelper.HasRight(functionManager, "43", RightKind.Right_Create))
                                            || FunctionManagerServerHelper.HasRight(functionManager, "45", RightKind.Right_Create))
                                        {
                                            if (FunctionManagerServerHelper.HasRight(functionManager, "92", RightKind.Right_Create))
                                            {
                                                // The seed takes its name from the variety, points
                                                // to the variety id through VarietyHarvestId, and
                                                // copies unit, image and supply kind from the
                                                // botanical species.
                                                Lanlavik.PV.Common.Supply.Seed.Seed seed = new Lanlavik.PV.Common.Supply.Seed.Seed
                                                {
                                                    Id = Guid.NewGuid(),
                                                    SupplyDescription =
                                                {
                                                    Name = variety.Name,
                                                },
                                                    VarietyHarvestId = variety.Id,
                                                    BotanicalSpecies = botanicalSpecies,
                                                };
                                                seed.SupplyDescription.UnitId = botanicalSpecies.UnitId;
                                                seed.SupplyDescription.IsVisible = 1;
                                                seed.SupplyDescription.ImageId = botanicalSpecies.ImageId;
                                                seed.SupplyDescription.SupplyKindId = botanicalSpecies.SupplyKindId;

                                                // With MonoUser the seed belongs to the farm group.
                                                // With MultiUser it belongs to the farm group only
                                                // if right "43" is granted, otherwise to none. If
                                                // both flags are set, the MultiUser branch runs last
                                                // and decides.
                                                CustomerKind solutionCustomerKind = FunctionManagerServerHelper.GetSolutionCustomerKind();
                                                if (solutionCustomerKind.HasFlag(CustomerKind.MonoUser))
                                                {
                                                    seed.FarmGroupId = varietyFilter.FarmGroupId;
                                                }
                                                if (solutionCustomerKind.HasFlag(CustomerKind.MultiUser))
                                                {
                                                    if (FunctionManagerServerHelper.HasRight(functionManager, "43", RightKind.Right_Create))
                                                    {
                                                        seed.FarmGroupId = varietyFilter.FarmGroupId;
                                                    }
                                                    else
                                                    {
                                                        seed.FarmGroupId = null;
                                                    }
                                                }

                                                SeedRuleService seedRuleService = new SeedRuleService();
                                                SeedCollection seeds = new SeedCollection { seed };

                                                // Seed unicity violations are not merged into
                                                // businessResult, so a seed that already exists is
                                                // skipped without blocking the variety's commit.
                                                BusinessResult result = seedRuleService.CheckSeedUnicity(seeds, false, connectLocal);
                                                if (!result.HasViolations())
                                                {
                                                    SeedDalService seedDalService = new SeedDalService();
                                                    SeedFilter seedFilter = new SeedFilter { FilterInfoLevels = varietyFilter.FilterInfoLevels };

                                                    businessResult.Merge(seedDalService.AddSeeds(seeds, seedFilter, connectLocal, out _));
                                                }
                                            }
                                        }
                                        #endregion
                                    }

                                    /* Close connection/Close Transaction */
                                    DalHelper.DisposeConnectLocal(connectLocal, connect);

                                    // businessResult accumulates over the whole loop, so a
                                    // violation recorded for an earlier variety also keeps this
                                    // variety's scope from being completed.
                                    if (!businessResult.HasViolations())
                                    {
                                        currentScope.Complete();
                                    }
                                }
                            }
                            else
                            {
                                // No unit was found: the lookup connection is released and the
                                // variety is skipped without any violation being recorded.
                                DalHelper.DisposeConnectLocal(connectLocal, connect);
                            }
                        }
                        else
                        {
                            // The species lookup failed: its violations become part of the shared
                            // result and the variety is skipped.
                            DalHelper.DisposeConnectLocal(connectLocal, connect);
                            businessResult.Merge(businessResultTemp);
                        }
                    }
                }
            }
            catch (SqlException sqlException)
            {
                // SQL errors raised outside the per-step handlers, such as during the species
                // lookup or rights loading, end processing here, and the ids gathered so far are
                // still returned.
                new SqlDataExceptionHandlerVariety().Analyze(sqlException, businessResult);
            }
            return verietiesIds;
        }


        /// <summary>Set default VegetalProduct for a Harvest with infos from BotanicalSpecies and correct type of Harvest</summary>
        /// <param name="botanicalSpecies"> Entity Bontanical Specie to get default VegetalProduct</param>
        /// <param name="harvest">Entity Harvest to set default VegetalProduct</param>
        public static void SetDefaultVegetalProduct(BotanicalSpecies botanicalSpecies, Lanlavik.PV.Common.Harvest.Harvest harvest)
        {
            // Any existing CuadernoInfo on the harvest is replaced, so the species' default
            // vegetal product is the only Cuaderno data it keeps.
            harvest.CuadernoInfo = new HarvestCuadernoInfo();
            harvest.CuadernoInfo.VegetalProductId = botanicalSpecies.CuadernoInfo.DefaultVegetalProductId;
        }

        /// <summary>
        /// Picks the harvest unit in priority order and returns Guid.Empty when neither the crop
        /// nor the filter supplies one.
        /// </summary>
        private Guid ComputeHarvestUnitId(VarietyFilter varietyFilter, BotanicalSpecies botanicalSpecies, Lanlavik.PV.Common.Harvest.Harvest harvest, Connect connectLocal, BusinessResult businessResult)
        {
            Guid unitId = Guid.Empty;
            // During a referential data load the species unit is used directly and no crops are
            // read.
            if (SyncSqlQueryService.CurrentSyncContext != null && SyncSqlQueryService.CurrentSyncContext.LoadingMode == LoadingMode.ReferentialData)
            {
                unitId = botanicalSpecies.UnitId;
            }
            else if (!varietyFilter.CropId.IsNullOrEmpty())
            {
                // With a crop id, that crop's yield unit wins when exactly one crop is loaded.
                // Otherwise CropUnitId from the filter is used, and if that is empty too the
                // result stays Guid.Empty.
                CropCollection crops = LoadCrops(new CropFilter { CropId = varietyFilter.CropId.GetValueOrDefault(), LoadingLevel = LoadingLevel.Extended, DisplayOnlyVisibleInList = false }, connectLocal, businessResult);
                if (crops != null && crops.Count == 1)
                {
                    unitId = crops[0].CropDescription.YieldUnitId;
                }
                else if (!varietyFilter.CropUnitId.IsNullOrEmpty())
                {
                    unitId = varietyFilter.CropUnitId.GetValueOrDefault();
                }
            }
            else
            {
                // Without a crop id, the yearly crops of the same botanical species are searched
                // for a yield unit.
                IEnumerable<Lanlavik.PV.Common.List.Crop.Crop> remainingCrops = LoadCrops(new CropFilter { LoadingLevel = LoadingLevel.Minimal, DataKinds = DataKinds.Yearly, CropInfoLevels = CropInfoLevels.Label }, connectLocal, businessResult).Where(item => item.CropDescription.BotanicalSpecies.Id == harvest.HarvestDescription.BotanicalSpeciesId);
                // Ordering by name makes the choice repeatable. Example: crops "Wheat B" and
                // "Wheat A" of this species give the yield unit of "Wheat A"; with no crops at
                // all, the species unit is used.
                Lanlavik.PV.Common.List.Crop.Crop firstRemainingCrop = remainingCrops.OrderBy(item => item.CropDescription.Name).FirstOrDefault();
                if (firstRemainingCrop != null)
                {
                    unitId = firstRemainingCrop.CropDescription.YieldUnitId;
                }
                else
                {
                    unitId = botanicalSpecies.UnitId;
                }
            }
            return unitId;
        }

        /// <summary>
        /// Rewrites the variety references in the tables listed below by passing the id pairs to
        /// SwitchEntityIds for yearly data. The pairs are used in whatever orientation the caller
        /// supplies.
        /// </summary>
        public void SwitchVarieties(Dictionary<Guid, Guid> oldAndNewIds, BusinessResult businessResult)
        {
            CommonRuleService commonRuleService = new CommonRuleService();
            var tablesAndColumns = new Dictionary<string, string>();
            businessResult ??= new BusinessResult();
            // Each entry maps a table to the column that holds the variety id; only these three
            // tables are rewritten.
            tablesAndColumns.Add("PV.Plot", "VarietyId");
            tablesAndColumns.Add("PV.Seed", "VarietyId");
            tablesAndColumns.Add("PV.FertiPlot", "VarietyId");
            commonRuleService.SwitchEntityIds(tablesAndColumns, oldAndNewIds, DataKinds.Yearly, null, businessResult);
        }

        /// <summary>
        /// Reads the default PAC specification id from a variety or, failing that, from a PAC crop.
        /// It returns null when neither id is given, no row is found, the column is NULL, or a SQL
        /// error occurs.
        /// </summary>
        public Guid? GetPACSpecificationId(Guid? varietyId, Guid? cropPacId, bool isReferential, Connect connection, BusinessResult businessResult)
        {
            businessResult ??= new BusinessResult();
            Guid? defaultPACSpecificationId = null;
            string query;
            Connect connectLocal = null;
            // A variety id takes precedence; cropPacId is read only when varietyId is null.
            if (varietyId.HasValue)
            {
                query = @"SELECT PV.Variety.DefaultPACSpecificationId FROM PV.Variety WHERE PV.Variety.VarietyId = @Id AND PV.Variety.DomainId = @DomainId";
            }
            else if (cropPacId.HasValue)
            {
                query = @"SELECT PV.PACCrop.DefaultPACSpecificationId FROM PV.PACCrop WHERE PV.PACCrop.Id = @Id AND PV.PACCrop.DomainId = @DomainId";
            }
            else
            {
                // Neither id was given, so null is returned without opening a connection or a
                // scope.
                return defaultPACSpecificationId;
            }

            // The scope is completed only after the scalar read succeeds, and the finally block
            // releases the connection on both the success and the error paths.
            using (TransactionScope currentScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {
                connectLocal = connection.GetConnectLocal();
                try
                {
                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        if (varietyId.HasValue)
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", varietyId.Value));
                            // Referential varieties are looked up in the Lanlavik domain, others in
                            // the current domain. PAC crops always use the Lanlavik domain.
                            if (isReferential)
                            {
                                // Referential varieties are read from the Lanlavik domain; other
                                // varieties are read from the current domain.
                                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                            }
                            else
                            {
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            }
                        }
                        else
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", cropPacId.Value));
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                        }

                        // ExecuteScalar returns null when no row matches and DBNull.Value when the
                        // column is NULL; both leave the result null.
                        object queryResult = command.ExecuteScalar();
                        if (queryResult != null && queryResult != DBNull.Value)
                        {
                            defaultPACSpecificationId = (Guid)queryResult;
                        }
                    }
                    currentScope.Complete();
                }
                catch (SqlException sqlException)
                {
                    new SqlDataExceptionHandlerVariety().Analyze(sqlException, businessResult);
                    // The error is recorded in businessResult and null is returned; the finally
                    // block still disposes the connection.
                    return default;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connection);
                }
            }
            return defaultPACSpecificationId;
        }
#endregion


        /// <summary>
        /// Returns true when the crop's current unit has a different UnitKindCode from the new
        /// unit. The new unit may be in the current domain or the Lanlavik domain. A crop or unit
        /// that is not found also counts as changed.
        /// </summary>
        public static bool IsUnitKindChanged(Guid cropId, Guid newUnitId, ConnectBase connect, BusinessResult br)
        {
            // The crop's own unit row is returned only when its UnitKindCode equals that of the
            // new unit, looked up in either domain. An empty result therefore means a different
            // kind or a missing crop or unit.
            var units = SqlQueryService.ExecuteReader<Guid>(@"
SELECT PV.Unit.Id
FROM PV.Unit
   INNER JOIN PV.Crop ON PV.Crop.UnitId = PV.Unit.Id
WHERE 
   PV.Crop.DomainId = @DomainId
   AND PV.Crop.CropId = @CropId
   AND PV.Unit.UnitKindCode = (
   SELECT PV.Unit.UnitKindCode
   FROM PV.Unit
   WHERE 
      PV.Unit.DomainId IN (@DomainId, @LanlavikDomainId)
      AND PV.Unit.Id = @UnitId
   )
;", "Id", connect, br,
            SqlQueryService.CreateDomainIdParameter("@DomainId"), SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"),
            SqlQueryService.CreateGuidParameter("@CropId", cropId), SqlQueryService.CreateGuidParameter("@UnitId", newUnitId));
            // Example: the crop's unit is a mass unit and the new unit is a volume unit, so no row
            // comes back and the method returns true.
            return !units.Any();
        }

        /// <summary>
        /// Writes one residue value per residue kind and element for the crop, converting each
        /// value with unitConv before saving. The session is completed only while br reports
        /// success.
        /// </summary>
        public static void UpdateResidues(Guid cropId, Guid yieldUnitId, IEnumerable<Residues> residues, Guid residuesYieldUnitId, Dictionary<Guid, decimal> unitConv, ConnectBase connect, BusinessResult br)
        {
            // A null or empty residue collection returns at once, without opening a session.
            if (residues.IsNullOrEmpty())
            {
                return;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandler<Residues>>(connect, br))
            {
                // Each expanded row is written with its own command. The rows are new objects, so
                // the conversion below does not change the caller's Residues.
                foreach (var residuesToSave in GetResiduesToSave(residues))
                {
                    using (var command = session.CreateSqlCommand(UpdateResidueQuery))
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", cropId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@CropResidueId", residuesToSave.CropResidueId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiElementId", residuesToSave.FertiElementId));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        if (residuesToSave.ResiduesValue != null)
                        {
                            // Stubble values are converted with the factor of the residues yield
                            // unit, and all other values with the crop's yield unit. Example: 50
                            // with a factor of 10 is saved as 5. A unit missing from unitConv
                            // makes the indexer throw KeyNotFoundException.
                            if (residuesToSave.CropResidueId == CropResidues.Stubble.GetNumericValue())
                            {
                                residuesToSave.ResiduesValue = residuesToSave.ResiduesValue / unitConv[residuesYieldUnitId];
                            }
                            else
                            {
                                residuesToSave.ResiduesValue = residuesToSave.ResiduesValue / unitConv[yieldUnitId];
                            }
                        }

                        command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Residue", residuesToSave.ResiduesValue));
                        command.ExecuteNonQuery();
                    }
                }

                // Violations raised by any of the updates keep the session from completing.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Expands each residue into one row per element it carries. MainProduct gives a nitrogen
        /// row from ResiduesValue plus stubble rows for N, P and K, and ExportSurface gives N, P
        /// and K rows. Any other residue kind adds nothing.
        /// </summary>
        private static List<ResidusToSave> GetResiduesToSave(IEnumerable<Residues> residues)
        {
            List<ResidusToSave> residuesToSave = new List<ResidusToSave>();
            // The element order fixes the order of the rows. Example: one MainProduct residue
            // yields (MainProduct, N), (Stubble, N), (Stubble, P), (Stubble, K).
            List<FertiElements> fertiElements = new List<FertiElements> { FertiElements.Nitrogen, FertiElements.Phosphorus, FertiElements.Potassium };
            foreach (Residues residue in residues)
            {
                foreach (FertiElements fertiElement in fertiElements)
                {
                    // Only nitrogen is saved from ResiduesValue of the main product; phosphorus
                    // and potassium have no main product row.
                    if (fertiElement == FertiElements.Nitrogen && residue.CropResidueId == CropResidues.MainProduct.GetNumericValue())
                    {
                        residuesToSave.Add(new ResidusToSave { CropResidueId = residue.CropResidueId, FertiElementId = int.Parse(fertiElement.StringValueOf(), CultureInfo.InvariantCulture), ResiduesValue = residue.ResiduesValue });
                    }

                    // ExportSurface rows take the MainProduct export values for the current
                    // element, and null is saved when that value is missing.
                    if (residue.CropResidueId == CropResidues.ExportSurface.GetNumericValue())
                    {
                        decimal? exportValue = null;
                        switch (fertiElement)
                        {
                            case FertiElements.Nitrogen:
                                exportValue = residue.MainProductNExportValue;
                                break;
                            case FertiElements.Phosphorus:
                                exportValue = residue.MainProductPExportValue;
                                break;
                            case FertiElements.Potassium:
                                exportValue = residue.MainProductKExportValue;
                                break;
                        }

                        residuesToSave.Add(new ResidusToSave { CropResidueId = residue.CropResidueId, FertiElementId = int.Parse(fertiElement.StringValueOf(), CultureInfo.InvariantCulture), ResiduesValue = exportValue });
                    }

                    // A MainProduct residue also carries the stubble export values, so these rows
                    // are saved under the Stubble residue id, not MainProduct.
                    if (residue.CropResidueId == CropResidues.MainProduct.GetNumericValue())
                    {
                        decimal? exportValue = null;
                        switch (fertiElement)
                        {
                            case FertiElements.Nitrogen:
                                exportValue = residue.ResiduesNExportValue;
                                break;
                            case FertiElements.Phosphorus:
                                exportValue = residue.ResiduesPExportValue;
                                break;
                            case FertiElements.Potassium:
                                exportValue = residue.ResiduesKExportValue;
                                break;
                        }

                        // The element id is the numeric string value of the enum member, parsed
                        // with the invariant culture so that the result does not depend on the
                        // server's locale.
                        residuesToSave.Add(new ResidusToSave { CropResidueId = CropResidues.Stubble.GetNumericValue(), FertiElementId = int.Parse(fertiElement.StringValueOf(), CultureInfo.InvariantCulture), ResiduesValue = exportValue });
                    }
                }
            }

            return residuesToSave;
        }

#endregion

#region [Internal class]

        /// <summary>
        /// One row to update: a residue kind, an element and its value.
        /// </summary>
        private class ResidusToSave
        {
            public int CropResidueId { get; set; }

            public int FertiElementId { get; set; }

            /// <summary>
            /// Null when the source residue has no value for this element. UpdateResidues skips the
            /// conversion for null values and writes them as they are.
            /// </summary>
            public decimal? ResiduesValue { get; set; }
        }

#endregion
    }
}
