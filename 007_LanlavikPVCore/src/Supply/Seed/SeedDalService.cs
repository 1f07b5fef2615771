/*
 * Reads and writes seeds stored as a PV.Seed row that shares its id with a PV.Supply row and
 * points at a PV.Variety/PV.Harvest variety. AddSeeds and UpdateSeeds work seed by seed, each with
 * its own TransactionScope and local connection. The supply part goes through SupplyDalService,
 * the seed part through the SQL written here, and AddSeeds also finds or creates the variety
 * first. LoadSeeds builds its SELECT in BuildLoadQuery, which branches to SyncQuery or
 * NoSyncQuery, binds the matching parameters in InitLoadParams and turns each row into a seed with
 * ReadSeed. DeleteSeeds hides seeds that other tables still reference and deletes the rest. The
 * public methods catch SqlException and turn it into violations in the returned BusinessResult
 * through the SqlDataExceptionHandler classes.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply.Seed;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using Lanlavik.Rights;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Common.Third.MergeFarmGroup;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Core.List;
using Lanlavik.Data.Internal;

namespace Lanlavik.PV.Core.Supply.Seed
{
    /// <summary>
    /// The SyncConcept passed below to UseContextInQuery and LockRecordWithSyncContext is a base
    /// member, and the constructor gives the base SyncConcept.Model. AddSeeds calls the inherited
    /// AddSupplies directly on this instance.
    /// </summary>
    public class SeedDalService : SupplyDalService
    {
        #region Constructors
        /// <summary>
        /// Constructor of class SeedDalService
        /// </summary>
        public SeedDalService() : base(SyncConcept.Model)
        {
        }
        #endregion

        #region Public
        /// <summary>
        /// Add specified Seeds in database 
        /// </summary>
        /// <param name="seeds">Seed list to add</param>
        /// <param name="seedFilter">Filter</param>
        ///  <param name="connect">Connect</param>
        ///  <param name="varietyId">Variety id if an association is made to the species Seed ==> Variety</param>
        /// <returns>Return object of class BusinessResult, can contains violation</returns>
        public BusinessResult AddSeeds(SeedCollection seeds, SeedFilter seedFilter, Connect connect, out Guid varietyId)
        {
            // Each seed is added in its own transaction scope on its own local connection. First
            // its PV.Supply row is written through AddSupplies. Next a variety is found, by
            // harvest name and species, then by variety code and species, or by VarietyHarvestId,
            // or else a new one is created. Last the PV.Seed row is inserted pointing at that
            // variety. Violations accumulate in br across seeds. The first seed that records one
            // or raises a SqlException stops the loop, after the scopes of the earlier seeds have
            // already been completed.
            ParameterHelper.CheckNullParameter(seeds, "seeds");
            ParameterHelper.CheckNullParameter(seedFilter, "seedFilter");
            SyncSqlQueryService.CheckSyncNullParameter(seedFilter.FilterInfoLevels == FilterInfoLevels.InfoSynchro);
            BusinessResult br = new BusinessResult();
            // Inserts only the seed part. The PV.Supply row with the same id is written earlier by
            // AddSupplies, and by the time this runs @VarietyId must hold an existing or newly
            // added variety.
            string query = @"INSERT INTO PV.Seed (SeedId, 
                                                    DomainId,
                                                    SeedOriginId, 
                                                    FarmGroupId,
                                                    VarietyId,
                                                    DoseSeedNumber,
                                                    PurchaseDoseSeedNumber)
                                            VALUES (@SeedId, 
                                                    @DomainId,
                                                    @SeedOriginId, 
                                                    @FarmGroupId,
                                                    @VarietyId,
                                                    @DoseSeedNumber,
                                                    @PurchaseDoseSeedNumber);";

            BusinessResult subResult;
            int seedOriginId;
            // Declared outside the try so the finally block can dispose the connection obtained
            // for the current seed. It is reassigned at the start of each iteration.
            Connect connectLocal = null;

            // An out parameter must be assigned on every return path, so it starts empty. After
            // the loop it holds the variety of the last seed that reached the insert, or
            // Guid.Empty if none did.
            varietyId = Guid.Empty;

            foreach (Common.Supply.Seed.Seed seed in (List<Common.Supply.Seed.Seed>)seeds)
            {
                try
                {
                    // A new scope per seed means a failing seed only withholds Complete from its
                    // own scope. How that scope relates to a surrounding transaction depends on
                    // the option DalHelper derives from connect.
                    using (TransactionScope transactionMain = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                    {
                        connectLocal = DalHelper.GetConnectLocal(connect);
                        SupplyCollection supplies = new SupplyCollection();
                        // The supply row goes first, alone in a one-item collection, so its
                        // violations can be checked before any variety or seed row is touched.
                        supplies.Add(seed);
                        subResult = AddSupplies(supplies, connectLocal);

                        br.Merge(subResult);

                        // br is cumulative, so this tests every violation recorded so far and not
                        // only those from AddSupplies. On any violation the else branch leaves the
                        // loop without completing this seed's scope.
                        if (!br.HasViolations())
                        {
                            Guid existedVarietyIdGuid = Guid.Empty;
                            // First lookup: a variety of the current domain whose harvest has the
                            // seed's VarietyName and botanical species, or whose id already equals
                            // seed.VarietyHarvestId.
                            var cropQuery = @"SELECT
                                                    VarietyId
                                                FROM
                                                    PV.Variety
                                                    INNER JOIN PV.Harvest ON PV.Variety.VarietyId = PV.Harvest.Id
                                                 WHERE
                                                    PV.Variety.DomainId = @DomainId
                                                    AND
                                                    (
                                                        (
                                                            PV.Harvest.Name = @Name
                                                            AND
                                                            PV.Harvest.BotanicalSpeciesId = @BotanicalSpeciesId
                                                        )
                                                        OR
                                                        PV.Variety.VarietyId = @VarietyId                                                                         
                                                    );";

                            try
                            {
                                using (SqlCommand cmdCropExist = connectLocal.CreateSqlCommand(cropQuery))
                                {
                                    cmdCropExist.Parameters.Clear();
                                    cmdCropExist.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    cmdCropExist.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", seed.VarietyName, false));
                                    // seed.BotanicalSpecies must be set, because its Id feeds both
                                    // lookups and the new variety.
                                    cmdCropExist.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", seed.BotanicalSpecies.Id));
                                    cmdCropExist.Parameters.Add(SqlQueryService.CreateGuidParameter("@VarietyId", seed.VarietyHarvestId));

                                    cmdCropExist.CommandTimeout = SqlQueryService.GetSqlCommandTimeOut(seedFilter);
                                    using (SqlDataReader reader = cmdCropExist.ExecuteReader())
                                    {
                                        // If several rows match, each read overwrites
                                        // existedVarietyIdGuid, so the id from the last row
                                        // returned wins. With no rows it stays Guid.Empty.
                                        while (reader.Read())
                                        {
                                            existedVarietyIdGuid = SqlQueryService.GetGuidFromDataReader(reader, "VarietyId");
                                        }
                                    }
                                }
                            }
                            catch (SqlException e)
                            {
                                // The variety handler records its violations in br. The rethrow
                                // then sends the same exception to the outer catch, where the seed
                                // handler analyses it too and the loop stops.
                                new SqlDataExceptionHandlerVariety().Analyze(e, br);

                                throw;
                            }

                            // The second lookup runs only when the first found nothing. It matches
                            // Variety.Code against seed.VarietyCode instead of the harvest name,
                            // and its join also requires harvest and variety to share a domain.
                            if (GuidHelper.IsNullOrEmpty(existedVarietyIdGuid))
                            {
                                cropQuery = @"SELECT
                                                        VarietyId
                                                    FROM
                                                        PV.Variety
                                                        INNER JOIN PV.Harvest ON (PV.Variety.VarietyId = PV.Harvest.Id AND PV.Variety.DomainId = PV.Harvest.DomainId)
                                                     WHERE
                                                        PV.Variety.DomainId = @DomainId
                                                        AND
                                                        (
                                                            (
                                                                PV.Variety.Code = @Code
                                                                AND
                                                                PV.Harvest.BotanicalSpeciesId = @BotanicalSpeciesId
                                                            )
                                                        OR
                                                        PV.Variety.VarietyId = @VarietyId                                                                         
                                                    ); ";
                                try
                                {
                                    using (SqlCommand cmdCropExist = connectLocal.CreateSqlCommand(cropQuery))
                                    {
                                        cmdCropExist.Parameters.Clear();
                                        cmdCropExist.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        cmdCropExist.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", seed.VarietyCode, false));
                                        cmdCropExist.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", seed.BotanicalSpecies.Id));
                                        cmdCropExist.Parameters.Add(SqlQueryService.CreateGuidParameter("@VarietyId", seed.VarietyHarvestId));
                                        cmdCropExist.CommandTimeout = SqlQueryService.GetSqlCommandTimeOut(seedFilter);
                                        using (SqlDataReader reader = cmdCropExist.ExecuteReader())
                                        {
                                            while (reader.Read())
                                            {
                                                existedVarietyIdGuid = SqlQueryService.GetGuidFromDataReader(reader, "VarietyId");
                                            }
                                        }
                                    }
                                }
                                catch (SqlException e)
                                {
                                    new SqlDataExceptionHandlerVariety().Analyze(e, br);

                                    throw;
                                }
                            }

                            // A found variety replaces the incoming VarietyHarvestId. The inserted
                            // PV.Seed row and the out varietyId therefore use the id of the
                            // matching variety row in this domain, whatever id the caller sent.
                            if (existedVarietyIdGuid != Guid.Empty)
                            {
                                seed.VarietyHarvestId = existedVarietyIdGuid;
                            }
                            else
                            {
                                //Create the new variety assign to this seed.
                                Variety variety = new Variety
                                {
                                    Id = Guid.NewGuid(),
                                    NationalId = seed.VarietyHarvestId,
                                    BotanicalSpeciesId = seed.BotanicalSpecies.Id,
                                    IsVisible = 1,
                                    Name = seed.VarietyName,
                                    Code = seed.SupplyDescription.Code,
                                    DefaultPACSpecificationId = !GuidHelper.IsNullOrEmpty(seed.VarietyHarvestId) ?
                                                                new CropDalService().GetPACSpecificationId(seed.VarietyHarvestId, Guid.Empty, true, connectLocal, br)
                                                                : null,
                                };

                                // The new variety gets a fresh Id and keeps the incoming
                                // VarietyHarvestId as NationalId. Its Code comes from the supply
                                // description. DefaultPACSpecificationId is looked up only when
                                // the incoming id is set, and that lookup can add violations to
                                // br, hence this check before AddVarieties.
                                if (!br.HasViolations())
                                {
                                    // Adds the single variety with a filter that names only its
                                    // botanical species and the caller's info level. Problems are
                                    // reported into br, which is tested right after.
                                    new CropDalService().AddVarieties(
                                                                      new VarietyCollection { variety },
                                                                      new VarietyFilter
                                                                      {
                                                                          CropId = Guid.Empty,
                                                                          BotanicalSpeciesId = variety.BotanicalSpeciesId,
                                                                          FilterInfoLevels = seedFilter.FilterInfoLevels
                                                                      },
                                                                      false,
                                                                      connectLocal,
                                                                      br);
                                }
                                if (!br.HasViolations())
                                {
                                    seed.VarietyHarvestId = variety.Id;
                                }
                                else
                                {
                                    // Returning here skips Complete on this seed's scope while the
                                    // finally block still disposes the connection. No later seed
                                    // is attempted.
                                    return br;
                                }
                            }

                            // At this point seed.VarietyHarvestId holds either the found or the
                            // newly created variety id.
                            using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
                            {
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SeedId", seed.Id));

                                seedOriginId = Convert.ToInt32(EnumHelperPV.StringValueOf(seed.SeedOrigin), System.Globalization.CultureInfo.InvariantCulture);

                                // The origin's string value is parsed as an integer, and 0 is
                                // written as NULL rather than as 0. ReadSeed turns a stored -1
                                // into 0 before converting back to the enum.
                                if (seedOriginId == 0)
                                {
                                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@SeedOriginId", null));
                                }
                                else
                                {
                                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@SeedOriginId", seedOriginId));
                                }
                                // A null FarmGroupId is stored as NULL, which the load filters
                                // select through their FarmGroupId IS NULL clauses.
                                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", seed.FarmGroupId));
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@VarietyId", seed.VarietyHarvestId));
                                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DoseSeedNumber", seed.DoseSeedNumber));
                                cmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@PurchaseDoseSeedNumber", seed.PurchaseDoseSeedNumber));

                                varietyId = seed.VarietyHarvestId;

                                // SyncSqlQueryService adds the current sync context for this
                                // class's SyncConcept to the insert. UpdateSeeds and DeleteSeeds
                                // make the same call on their write commands.
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                                // Uses the same filter-derived timeout as the two variety lookups.
                                cmd.CommandTimeout = SqlQueryService.GetSqlCommandTimeOut(seedFilter);
                                cmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            break;
                        }

                        // Only reached after a successful insert. The test is still on the
                        // cumulative br.
                        if (!br.HasViolations())
                            transactionMain.Complete();
                    } // Using End
                }
                catch (SqlException e)
                {
                    // Lands here: SqlExceptions from the supply insert, from either lookup after
                    // its rethrow, from the variety add or from the seed insert. The handler ties
                    // the violations to this seed. The scope was already disposed without
                    // Complete, and break leaves the remaining seeds unprocessed.
                    new SqlDataExceptionHandlerSeed().Analyze(e, seed, br);
                    break;
                }
                finally
                {
                    // Runs on every iteration, including break and return, so each seed's local
                    // connection is released. DalHelper receives both the local and the caller's
                    // connection.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            } // Foreach End
            return br;
        }

        /// <summary>
        /// Load all Seed in database.
        /// </summary>
        /// <param name="seedFilter">Filter object of Seed</param>
        /// <returns>Returns collection of Seed</returns>
        /// <exception cref="ArgumentNullException">If seedFilter parameter corresponds to null</exception>        
        public static BusinessResult<SeedCollection> LoadSeeds(SeedFilter seedFilter)
        {
            // Same as the overload below with no caller-supplied Connect.
            return LoadSeeds(seedFilter, null);
        }

        /// <summary>
        /// Load all Seed in database.
        /// </summary>
        /// <param name="seedFilter">Filter object of Seed</param>
        /// <param name="connect">Connect</param>
        /// <returns>Returns collection of Seed</returns>
        /// <exception cref="ArgumentNullException">If seedFilter parameter corresponds to null</exception>       
        public static BusinessResult<SeedCollection> LoadSeeds(SeedFilter seedFilter, Connect connect)
        {
            // Builds the SELECT with BuildLoadQuery and binds its parameters with InitLoadParams.
            // SqlQueryService.CompleteQuery then finishes the command, and ReadSeed turns each row
            // into a seed. Outside sync mode, with RespectThreshold set, more rows than the Seed
            // threshold replace the result with null plus a HasTooManyItems error. In sync mode
            // the threshold goes to SaveLastEntityId instead.
            ParameterHelper.CheckNullParameter(seedFilter, "seedFilter");
            var br = new BusinessResult<SeedCollection> { Value = null };
            // Stays 0 unless the threshold is read. With 0 and RespectThreshold off, the count
            // test below is skipped and every row is kept.
            int maxRecords = 0;
            LoadingMode originLoadingMode = LoadingMode.OnlyLoad;
            Connect connectLocal = null;

            // The loading mode is captured once, before any row is read. ReadSeed switches it to
            // OnlyLoad around each nested species load and writes this value back afterwards.
            if (SyncSqlQueryService.CurrentSyncContext != null)
            {
                originLoadingMode = SyncSqlQueryService.CurrentSyncContext.LoadingMode;
            }
            // Read once for the whole load. ReadSeed fills only the Id when this is SyncAction.D.
            SyncAction action = SyncSqlQueryService.GetSyncAction();

            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(
                                                    DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);
                    // Built on the local connection because BuildLoadQuery reads the user's
                    // function rights through it, and those rights decide the farm-group clauses.
                    string query = BuildLoadQuery(seedFilter, br, connectLocal);
                    using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
                    {
                        // The threshold is read only when it is used: in sync mode for
                        // SaveLastEntityId, or when the caller asks to respect it.
                        if (seedFilter.FilterInfoLevels == FilterInfoLevels.InfoSynchro || seedFilter.RespectThreshold)
                        {
                            maxRecords = ThresholdService.GetThresholdValue(ThresholdConcept.Seed, connectLocal, br);
                        }

                        // Bound after the text is built and before CompleteQuery. InitLoadParams
                        // must add exactly the table and value parameters that the chosen clauses
                        // reference.
                        InitLoadParams(seedFilter, cmd);
                        SqlQueryService.CompleteQuery(cmd, "PV.Seed", "SeedId", maxRecords, seedFilter);

                        // Set before reading, so a load with no matching rows returns an empty
                        // collection rather than null.
                        br.Value = new SeedCollection();
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Outside sync mode a row is kept while RespectThreshold is off or
                                // fewer than maxRecords seeds are held. In sync mode every row is
                                // kept. Example with RespectThreshold on and maxRecords 100: rows
                                // 1 to 100 are added, and on row 101 Count is 100, so the else
                                // branch discards the whole result.
                                if (seedFilter.FilterInfoLevels != FilterInfoLevels.InfoSynchro && (!seedFilter.RespectThreshold || br.Value.Count < maxRecords)
                                    || seedFilter.FilterInfoLevels == FilterInfoLevels.InfoSynchro)
                                {
                                    var seed = ReadSeed(seedFilter, br, originLoadingMode, action, reader);
                                    br.Value.Add(seed);
                                }
                                else
                                {
                                    if (seedFilter.FilterInfoLevels == FilterInfoLevels.InfoSynchro)
                                        break;
                                    // Partial results are never returned. Value becomes null and
                                    // an Error-level HasTooManyItems violation is added before
                                    // reading stops.
                                    br.Value = null;
                                    br.Violations.Add(BusinessErrorKindsPV.Rule.HasTooManyItems, BusinessViolationLevel.Error);
                                    break;
                                }
                            }

                            // In sync mode the loop never sets Value to null, so the collection,
                            // keyed by each seed's Id, and maxRecords can go to SaveLastEntityId.
                            if (seedFilter.FilterInfoLevels == FilterInfoLevels.InfoSynchro)
                            {
                                br.Value.SaveLastEntityId(VariableOrReadOnlyField => VariableOrReadOnlyField.Id, maxRecords);
                            }
                        } // using End
                    } // using End
                } // Try End
                catch (SqlException e)
                {
                    new SqlDataExceptionHandlerSeed().Analyze(e, br);
                    // On a SQL error the method returns br with no value, carrying the violations
                    // recorded by the handler.
                    br.Value = null;
                    return br;
                }
                finally
                {
                    // Disposes the local connection on every exit, including the early return from
                    // the catch block.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
                // The scope is completed only when br reports success. Otherwise it is disposed
                // without Complete.
                if (br.IsSuccess)
                {
                    transaction.Complete();
                }
            } // using End
            return br;
        }

        /// <summary>
        /// Maps the current reader row to a seed. Only Id is filled when syncAction is SyncAction.D
        /// or the filter sets OnlyLoadUsed. Otherwise every selected column is copied and the
        /// botanical species is loaded by a separate call for this row, with its violations merged
        /// into br. Column names must match the aliases in BuildLoadQuery, such as VarietyName for
        /// the harvest name.
        /// </summary>
        static Common.Supply.Seed.Seed ReadSeed(SeedFilter seedFilter,
                                                BusinessResult<SeedCollection> br,
                                                LoadingMode originLoadingMode,
                                                SyncAction syncAction,
                                                SqlDataReader reader)
        {
            var seed = new Common.Supply.Seed.Seed();
            seed.Id = SyncSqlQueryService.GetEntityId<Guid>(reader, "SeedId");

            if (syncAction != SyncAction.D && !seedFilter.OnlyLoadUsed)
            {
                var unitId = SqlQueryService.GetGuidFromDataReader(reader, "UnitId");
                seed.SupplyDescription.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                seed.SupplyDescription.Code = SqlQueryService.GetStringFromDataReader(reader, "Code");
                seed.SupplyDescription.UnitId = unitId;
                seed.SupplyDescription.ReferentialSupplyId = SqlQueryService.GetGuidFromDataReader(reader, "NationalSupplyId");
                seed.SupplyDescription.SupplyKindId = SqlQueryService.GetIntFromDataReader(reader, "SupplyKindId");
                seed.SupplyDescription.Comment = SqlQueryService.GetStringFromDataReader(reader, "Comment");
                seed.SupplyDescription.IsVisible = SqlQueryService.GetSmallIntFromDataReader(reader, "IsVisible");
                seed.SupplyDescription.IsLocked = SqlQueryService.GetSmallIntFromDataReader(reader, "IsLocked");
                seed.SupplyDescription.CodeII = SqlQueryService.GetStringFromDataReader(reader, "CodeII");
                seed.SupplyDescription.IsMainProduct = SqlQueryService.GetSmallIntFromDataReader(reader, "IsMainProduct");

                // A SeedOriginId of -1 becomes 0 before the enum is parsed. It then maps to the
                // origin whose string value is 0, the one AddSeeds and UpdateSeeds store as NULL.
                int origin = SqlQueryService.GetIntFromDataReader(reader, "SeedOriginId");

                if (origin == -1)
                {
                    origin = 0;
                }

                seed.SeedOrigin = EnumHelperPV.EnumValueOf<SeedOrigins>(origin.ToString(System.Globalization.CultureInfo.InvariantCulture));

                // An empty Guid read for FarmGroupId is turned into null, so callers get the same
                // null that AddSeeds and UpdateSeeds write as NULL.
                seed.FarmGroupId = SqlQueryService.GetGuidFromDataReader(reader, "FarmGroupId");
                if (seed.FarmGroupId == Guid.Empty)
                    seed.FarmGroupId = null;
                // VarietyId comes from PV.Seed, while VarietyName further down comes from the
                // joined PV.Harvest row.
                seed.VarietyHarvestId = SqlQueryService.GetGuidFromDataReader(reader, "VarietyId");
                seed.DoseSeedNumber = SqlQueryService.GetIntFromDataReader(reader, "DoseSeedNumber");
                seed.SupplyDescription.ImageId = SqlQueryService.GetGuidFromDataReader(reader, "ImageId");

                seed.VarietyName = SqlQueryService.GetStringFromDataReader(reader, "VarietyName");

                // The purchase fields are read with the nullable helpers, matching the nullable
                // parameter AddSeeds and UpdateSeeds use to write PurchaseDoseSeedNumber.
                seed.SupplyDescription.PurchaseUnitConversion = SqlQueryService.GetNullableDecimalFromDataReader(reader, "PurchaseUnitConversion");
                seed.SupplyDescription.PurchaseUnitId = SqlQueryService.GetNullableGuidFromDataReader(reader, "PurchaseUnitId");
                seed.PurchaseDoseSeedNumber = SqlQueryService.GetNullableIntFromDataReader(reader, "PurchaseDoseSeedNumber");

                // The species load below runs while the sync context is forced to OnlyLoad. The
                // mode LoadSeeds captured before the loop is written back right after.
                if (SyncSqlQueryService.CurrentSyncContext != null)
                {
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.OnlyLoad;
                }

                BusinessResult subResult;
                // One species lookup per row with no caller connection, using the row's
                // BotanicalSpeciesId and the filter's info level. Its violations arrive through
                // subResult.
                seed.BotanicalSpecies = new LoadListService().LoadBotanicalSpeciesFromBotanicalSpeciesId(new BotanicalSpeciesFilter
                {
                    BotanicalSpeciesId = SqlQueryService.GetIntFromDataReader(reader, "BotanicalSpeciesId"),
                    FilterInfoLevels = seedFilter.FilterInfoLevels
                }, null, out subResult);

                br.Merge(subResult);

                if (SyncSqlQueryService.CurrentSyncContext != null)
                {
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = originLoadingMode; //RESTORE
                }
            }
            return seed;
        }

        /// <summary>
        /// Binds the parameters for the text BuildLoadQuery produced and must follow the same
        /// branches. T-SQL rejects a variable the text uses but the command lacks, so this method
        /// and the query builders change together. Parameters are cleared first, so the command
        /// carries only what is added here.
        /// </summary>
        static void InitLoadParams(SeedFilter filter, SqlCommand cmd)
        {
            cmd.Parameters.Clear();
            // For the data kind tested here, @DomainId comes from a different SqlQueryService
            // helper than in all other cases. The same query text then filters on whichever domain
            // id that helper supplies.
            if (filter.DataKinds == DataKinds.LanlavikData)
            {
                cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
            }
            else
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            }

            // Outside sync mode the method returns early after these parameters. The single
            // @FarmGroupId at the end is therefore only added on the sync path.
            if (filter.FilterInfoLevels != FilterInfoLevels.InfoSynchro)
            {
                // @FarmGroupIds is bound only for a list with entries. NoSyncQuery likewise
                // references it only when the list's Count is above zero.
                if (filter.DefaultFilterSettings != null && filter.DefaultFilterSettings.FarmGroupIds.IsNotNullOrEmpty())
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.DefaultFilterSettings.FarmGroupIds));
                }
                // LoadByIds and LoadAllLight both bind filter.Ids as a Guid table. For those
                // levels the species and name filters are neither bound nor added to the query.
                if (filter.LoadingLevel == LoadingLevel.LoadByIds || filter.LoadingLevel == LoadingLevel.LoadAllLight)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SeedIds", (IEnumerable<Guid>)(filter).Ids));
                }
                else
                {
                    // Species and name parameters are considered only when BotanicalSpeciesIds is
                    // not null, as in NoSyncQuery. An empty species list binds no table, but a
                    // name filter is still bound in that case.
                    if (filter.SeedFilterSettings.BotanicalSpeciesIds != null)
                    {
                        if (filter.SeedFilterSettings.BotanicalSpeciesIds.Count > 0)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@botanicalSpeciesIds", filter.SeedFilterSettings.BotanicalSpeciesIds));
                        }
                        if (filter.SeedFilterSettings.NameFiltering.IsNotNullOrEmpty())
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@NameFiltering", filter.SeedFilterSettings.NameFiltering));
                        }

                    }
                }
                // Bound only for a set VarietyId, the same condition under which NoSyncQuery adds
                // its VarietyId clause.
                if(!GuidHelper.IsNullOrEmpty(filter.VarietyId))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FilterVarietyId", filter.VarietyId));
                }
                return;
            }
            else
            {
                // In sync mode the SyncFilter lists take the place of the default filter settings.
                // When SyncFilter is null nothing is bound here, and SyncQuery adds no WHERE
                // clause either.
                if (filter.SyncFilter != null)
                {
                    // Bound only for a list with entries. SyncQuery turns an empty list into
                    // FarmGroupId IS NULL, which needs no table.
                    if (filter.SyncFilter.FarmGroupIds.IsNotNullOrEmpty())
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.SyncFilter.FarmGroupIds));
                    }
                    if (filter.SyncFilter.IdsToLoad.IsNotNullOrEmpty())
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SeedIds", filter.SyncFilter.IdsToLoad));
                    }
                }
            }

            if (filter.OnlyLoadUsed)
            {
                // Needs DefaultFilterSettings with at least one farm group, and only the first id
                // is bound, as a single value.
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", filter.DefaultFilterSettings.FarmGroupIds[0]));
            }
        }

        /// <summary>
        /// Builds the load SELECT text in order: fixed columns and joins, then a WHERE part from
        /// NoSyncQuery or SyncQuery, then the clause LoadSupplyBaseService.GetOnlyUsedSupplies
        /// returns for the seed category, then a semicolon. The function rights are fetched first
        /// because NoSyncQuery picks its farm-group clauses from them, and GetFunctions reports
        /// into br.
        /// </summary>
        static string BuildLoadQuery(SeedFilter filter, BusinessResult br, Connect connect)
        {
            FunctionManager functionManager = ComputeRightDalService.GetFunctions(connect, br, false);

            // Inner joins mean a seed comes back only when its PV.Supply, PV.Variety and
            // PV.Harvest rows exist in the seed's own domain. The @SELECT, @FROM and @WHERE
            // markers are not T-SQL keywords. The text only runs after LoadSeeds passes the
            // command through SqlQueryService.CompleteQuery.
            string query = @"
                        @SELECT 
                            PV.Supply.Name,
                            PV.Supply.Code,
                            PV.Supply.UnitId,
                            PV.Supply.NationalSupplyId,
                            PV.Supply.SupplyKindId,
                            PV.Supply.Comment,
                            PV.Supply.IsVisible,
                            PV.Supply.IsLocked,
                            PV.Supply.CodeII,
                            PV.Supply.IsMainProduct,
                            PV.Seed.SeedId, 
                            PV.Seed.DomainId,
                            PV.Seed.SeedOriginId, 
                            PV.Seed.FarmGroupId as FarmGroupId,
                            PV.Seed.VarietyId,
                            PV.Seed.DoseSeedNumber,
                            PV.Harvest.Name AS VarietyName, 
                            PV.Harvest.BotanicalSpeciesId,
                            PV.Supply.ImageId,
                            PV.Supply.PurchaseUnitConversion,
                            PV.Supply.PurchaseUnitId,
                            PV.Seed.PurchaseDoseSeedNumber
                        @FROM
                            PV.Seed
                            INNER JOIN PV.Supply  ON (PV.Supply.Id = PV.Seed.SeedId AND PV.Supply.DomainId = PV.Seed.DomainId)
                            INNER JOIN PV.Variety ON (PV.Seed.VarietyId = PV.Variety.VarietyId AND PV.Variety.DomainId = PV.Seed.DomainId)
                            INNER JOIN PV.Harvest ON (PV.Variety.VarietyId = PV.Harvest.Id AND PV.Harvest.DomainId = PV.Seed.DomainId) ";

            if (filter.FilterInfoLevels != FilterInfoLevels.InfoSynchro)
            {
                query = NoSyncQuery(filter, functionManager, query);
            }
            else
            {
                query = SyncQuery(filter, query);
            }

            // Appended after the WHERE part. OnlyLoadUsed decides what GetOnlyUsedSupplies
            // returns.
            query += LoadSupplyBaseService.GetOnlyUsedSupplies(filter.OnlyLoadUsed, SupplyCategories.Seed);

            query += (";");
            return query;
        }

        static string SyncQuery(SeedFilter filter, string query)
        {
            if (filter.SyncFilter != null)
            {
                if (filter.SyncFilter.FarmGroupIds != null)
                {
                    if (filter.SyncFilter.FarmGroupIds.Count > 0)
                    {
                        query += @" @WHERE (PV.Seed.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) OR PV.Seed.FarmGroupId IS NULL) ";
                    }
                    else
                    {
                        query += @" @WHERE PV.Seed.FarmGroupId IS NULL ";
                    }
                }

                if (filter.SyncFilter.IdsToLoad != null && filter.SyncFilter.IdsToLoad.Count > 0)
                {
                    // The farm clause is written whenever FarmGroupIds is non-null, empty or not,
                    // so this is the test for whether @WHERE already exists.
                    if (filter.SyncFilter.FarmGroupIds != null)
                    {
                        query += " AND PV.Seed.SeedId IN (SELECT Id FROM @SeedIds) ";
                    }
                    else
                    {
                        query += " @WHERE PV.Seed.SeedId IN (SELECT Id FROM @SeedIds) ";
                    }
                }
            }
            return query;
        }

        /// <summary>
        /// Adds the non-sync WHERE clause. It always opens with the domain condition, so every
        /// later condition can start with AND. The farm-group part depends on MergeLevel and on
        /// whether rights functions 43 and 45 exist with a right other than NoAccess. The id part
        /// depends on LoadingLevel.
        /// </summary>
        static string NoSyncQuery(SeedFilter filter, FunctionManager functionManager, string query)
        {
            query += @" @WHERE PV.Seed.DomainId = @DomainId ";
            // HarvestId

            if (!GuidHelper.IsNullOrEmpty(filter.VarietyId))
            {
                query += @" AND PV.Seed.VarietyId = @FilterVarietyId ";
            }

            // Filtre sur les exploitations
            if (filter.DefaultFilterSettings != null)
            {
                // Limits the result to supplies with IsVisible 1, which also leaves out referenced
                // seeds that DeleteSeeds set to 0 instead of deleting.
                if (filter.DefaultFilterSettings.DisplayOnlyVisibleInList)
                {
                    query += @" AND PV.Supply.IsVisible = 1 ";
                }

                if (filter.DefaultFilterSettings.FarmGroupIds != null)
                {
                    if (filter.DefaultFilterSettings.FarmGroupIds.Count > 0)
                    {
                        // In Farm merge mode the rights are not consulted. Only seeds of the
                        // listed groups are returned, never those with a null group.
                        if (filter.MergeLevel == MergeLevel.Farm)
                        {
                            query += @" AND (PV.Seed.FarmGroupId IN (SELECT Id FROM @FarmGroupIds ))";
                        }
                        else if (functionManager.GetFunction("43") != null && functionManager.GetFunction("43").RightType != RightType.NoAccess)
                        {
                            // With function 43 granted, function 45 decides whether seeds with no
                            // farm group are added to those of the listed groups. Example: both
                            // granted and ids {G1} give AND (FarmGroupId IN (SELECT Id FROM
                            // @FarmGroupIds) OR FarmGroupId IS NULL).
                            if (functionManager.GetFunction("45") != null && functionManager.GetFunction("45").RightType != RightType.NoAccess)
                            {
                                query += @" AND (PV.Seed.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) OR PV.Seed.FarmGroupId IS NULL)";
                            }
                            else
                            {
                                query += @" AND (PV.Seed.FarmGroupId IN (SELECT Id FROM @FarmGroupIds ))";
                            }
                        }
                        else if (functionManager.GetFunction("45") != null && functionManager.GetFunction("45").RightType != RightType.NoAccess)
                        {
                            // Only function 45 granted: the listed groups are ignored and only
                            // seeds without a group remain. With neither granted, no farm clause
                            // is added at all.
                            query += @" AND PV.Seed.FarmGroupId IS NULL ";
                        }
                    }
                    else
                    {
                        // An empty list selects no group, so only function 45 matters here and
                        // adds the seeds without a group. Without it nothing restricts by farm
                        // group.
                        if (functionManager.GetFunction("45") != null && functionManager.GetFunction("45").RightType != RightType.NoAccess)
                        {
                            query += @" AND PV.Seed.FarmGroupId IS NULL ";
                        }
                    }
                }
                else
                {
                    // A null FarmGroupIds list is handled like an empty one.
                    if (functionManager.GetFunction("45") != null && functionManager.GetFunction("45").RightType != RightType.NoAccess)
                    {
                        query += @" AND PV.Seed.FarmGroupId IS NULL ";
                    }
                }
            }

            // LoadByIds and LoadAllLight restrict to @SeedIds. Other levels use the species and
            // name filters, which need SeedFilterSettings to be non-null.
            if (filter.LoadingLevel == LoadingLevel.LoadByIds || filter.LoadingLevel == LoadingLevel.LoadAllLight)
            {
                query += @" AND PV.Seed.SeedId IN (SELECT Id FROM @SeedIds) ";
            }
            else
            {
                // NameFiltering is applied only when BotanicalSpeciesIds is not null, matching
                // InitLoadParams.
                if (filter.SeedFilterSettings.BotanicalSpeciesIds != null)
                {
                    if (filter.SeedFilterSettings.BotanicalSpeciesIds.Count > 0)
                    {
                        query += @" AND PV.Harvest.BotanicalSpeciesId IN (SELECT id FROM @botanicalSpeciesIds) ";
                    }
                    if (filter.SeedFilterSettings.NameFiltering.IsNotNullOrEmpty())
                    {
                        query += @" AND PV.Supply.Name LIKE @NameFiltering ";
                    }
                }
            }


            return query;
        }

        /// <summary>
        /// Update specified Seeds in database
        /// </summary>
        /// <param name="seeds">Seed list to update</param>
        /// <param name="seedFilter">Filter</param>
        /// <param name="connect">Connect</param>
        /// <returns>Return object of class BusinessResult, can contains violation</returns>
        public BusinessResult UpdateSeeds(SeedCollection seeds, SeedFilter seedFilter, Connect connect)
        {
            // Updates each seed in its own scope and local connection. Unless MergeLevel is Farm,
            // it first clears Pmg on the seed's ActionSupply rows when the unit moves from the
            // seed-dose unit or a weight unit to a unit of neither kind. Outside sync mode it also
            // locks the affected actions. It then updates the PV.Seed row and, while br is
            // successful, the supply row through UpdateSupplies. A SqlException stops the loop
            // with the seed handler's violations in br.
            ParameterHelper.CheckNullParameter(seeds, "seeds");
            ParameterHelper.CheckNullParameter(seedFilter, "seedFilter");
            SyncSqlQueryService.CheckSyncNullParameter(seedFilter.FilterInfoLevels == FilterInfoLevels.InfoSynchro);
            BusinessResult br = new BusinessResult();
            BusinessResult subResult;
            int seedOriginId;
            string query; //Requête de modification des semences
            // Must run before UpdateSupplies, because it compares the unit still stored in
            // PV.Supply with the new one, and once the supply holds the new unit the change cannot
            // be seen. Example: stored unit of weight kind, new unit of another kind: Pmg becomes
            // NULL on every ActionSupply row of this supply. New unit also of weight kind: nothing
            // changes.
            string queryRemovePmg = @"-- s'il existe une semence avec cet identifiant mais une unité différente, c'est que l'unité à été modifiée
                                            IF EXISTS (
                                                SELECT PV.Supply.Id 
                                                FROM PV.Supply
                                                WHERE PV.Supply.Id = @supplyId
                                                AND PV.Supply.UnitId <> @newUnitId
                                                AND @newUnitId NOT IN (SELECT Id 
                                                                        FROM PV.Unit
                                                                        WHERE PV.Unit.Code = @seedUnitCode
                                                                        OR PV.Unit.UnitKindCode = @weightUnitKindCode)
                                                AND PV.Supply.DomainId = @DomainId
                                            )
                                            BEGIN
                                                -- et si l'unité de la semence en base est 'dose de semence' ou une unité de la famille 'masse'
                                                IF EXISTS (SELECT PV.Supply.Id 
                                                    FROM PV.Supply
                                                    INNER JOIN PV.Unit ON PV.Supply.UnitId = PV.Unit.Id
                                                    WHERE PV.Supply.Id = @supplyId
                                                    AND (
                                                            PV.Unit.Code = @seedUnitCode
                                                            OR 
                                                            PV.Unit.UnitKindCode = @weightUnitKindCode
                                                        )
                                                    AND PV.Supply.DomainId = @DomainId
                                                )
                                                BEGIN
                                                    -- alors il faut supprimer les PMG dans les interventions utilisant cette semence
                                                    UPDATE PV.ActionSupply
                                                    SET Pmg = NULL
                                                    WHERE PV.ActionSupply.SupplyId = @supplyId
                                                    AND PV.ActionSupply.DomainId = @DomainId
                                                END
                                            END;";

            // Same unit-change condition as queryRemovePmg, but it returns the ids of the actions
            // that use this supply so they can be locked. It runs after the Pmg update, which
            // leaves the columns it tests untouched.
            string queryGetActionsFromSupply = @"-- s'il existe une semence avec cet identifiant mais une unité différente, c'est que l'unité à été modifiée
                                          -- et si l'unité de la semence en base est 'dose de semence' ou une unité de la famille 'masse'
                                            
                                                SELECT
                                                        PV.ActionSupply.ActionId
                                                FROM
                                                        PV.ActionSupply
                                                        INNER JOIN PV.Supply ON PV.ActionSupply.SupplyId = PV.Supply.Id AND PV.ActionSupply.DomainId = PV.Supply.DomainId
                                                        INNER JOIN PV.Unit ON PV.Supply.UnitId = PV.Unit.Id
                                                WHERE
                                                        PV.ActionSupply.SupplyId = @supplyId
                                                        AND
                                                        PV.Supply.UnitId <> @newUnitId
                                                        AND
                                                            @newUnitId NOT IN (SELECT Id 
                                                                                FROM PV.Unit
                                                                                WHERE PV.Unit.Code = @seedUnitCode
                                                                                OR PV.Unit.UnitKindCode = @weightUnitKindCode)
                                                        AND (
                                                                PV.Unit.Code = @seedUnitCode
                                                                OR 
                                                                PV.Unit.UnitKindCode = @weightUnitKindCode
                                                        )
                                                        AND
                                                        PV.ActionSupply.DomainId = @DomainId ; ";

            // Only PV.Seed columns. Name, code, unit and the other supply fields are written
            // afterwards by UpdateSupplies.
            query = @"UPDATE PV.Seed
                                        SET 
                                            SeedOriginId = @SeedOriginId,
                                            FarmGroupId = @FarmGroupId,
                                            VarietyId = @VarietyId,
                                            DoseSeedNumber = @DoseSeedNumber,
                                            PurchaseDoseSeedNumber = @PurchaseDoseSeedNumber
                                        WHERE SeedId = @SeedId AND DomainId = @DomainId";

            SupplyDalService supplyDalService = new SupplyDalService();
            Connect connectLocal = null;
            List<Guid> actionsId = new List<Guid>();

            foreach (Common.Supply.Seed.Seed seed in seeds)
            {
                using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    try
                    {
                        connectLocal = DalHelper.GetConnectLocal(connect);


                        if (seedFilter.MergeLevel != MergeLevel.Farm)//Suppression des pmg à l'update que si on est pas en mode process par ferme
                        {
                            using (SqlCommand cmdRemovePmg = connectLocal.CreateSqlCommand(queryRemovePmg))
                            {
                                cmdRemovePmg.Parameters.Clear();
                                cmdRemovePmg.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                cmdRemovePmg.Parameters.Add(SqlQueryService.CreateGuidParameter("@supplyId", seed.Id));
                                cmdRemovePmg.Parameters.Add(SqlQueryService.CreateGuidParameter("@newUnitId", seed.SupplyDescription.UnitId));
                                cmdRemovePmg.Parameters.Add(SqlQueryService.CreateStringParameter("@weightUnitKindCode", EnumHelperPV.StringValueOf(UnitKinds.Weight), false));
                                cmdRemovePmg.Parameters.Add(SqlQueryService.CreateStringParameter("@seedUnitCode", EnumHelperPV.StringValueOf(UnitCodes.SeedDose), false));

                                cmdRemovePmg.ExecuteNonQuery();
                            }
                            if (seedFilter.FilterInfoLevels != FilterInfoLevels.InfoSynchro)
                            {
                                try
                                {
                                    using (SqlCommand cmdSelectActions = connectLocal.CreateSqlCommand(queryGetActionsFromSupply))
                                    {
                                        cmdSelectActions.Parameters.Clear();
                                        cmdSelectActions.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        cmdSelectActions.Parameters.Add(SqlQueryService.CreateGuidParameter("@supplyId", seed.Id));
                                        cmdSelectActions.Parameters.Add(SqlQueryService.CreateGuidParameter("@newUnitId", seed.SupplyDescription.UnitId));
                                        cmdSelectActions.Parameters.Add(SqlQueryService.CreateStringParameter("@weightUnitKindCode", EnumHelperPV.StringValueOf(UnitKinds.Weight), false));
                                        cmdSelectActions.Parameters.Add(SqlQueryService.CreateStringParameter("@seedUnitCode", EnumHelperPV.StringValueOf(UnitCodes.SeedDose), false));
                                        using (SqlDataReader dataReader = cmdSelectActions.ExecuteReader())
                                        {
                                            while (dataReader.Read())
                                            {
                                                Guid actionId = SqlQueryService.GetGuidFromDataReader(dataReader, "ActionId");

                                                if (actionId != Guid.Empty)
                                                {
                                                    actionsId.Add(actionId);
                                                }
                                            }
                                        }
                                    }

                                    // Each affected PV.Action row is locked through the sync
                                    // context by its Id, with any problem recorded in br.
                                    foreach (Guid idAction in actionsId)
                                    {
                                        SyncSqlQueryService.LockRecordWithSyncContext(
                                            SyncConcept,
                                            "PV.Action",
                                            new List<TableKeyColumn> {
                                                new TableKeyColumn {
                                                    Name = "Id",
                                                    Value = idAction.ToString()
                                                }
                                            },
                                            connectLocal,
                                            br);
                                    }
                                }
                                catch (SqlException e)
                                {
                                    // break leaves the using block without Complete, so this
                                    // seed's Pmg change is not committed by this scope, and the
                                    // remaining seeds are skipped.
                                    new SqlDataExceptionHandlerSeed().Analyze(e, seed, br);
                                    break;
                                }
                            }
                        }
                        try
                        {
                            using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
                            {
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SeedId", seed.Id));

                                seedOriginId = Convert.ToInt32(EnumHelperPV.StringValueOf(seed.SeedOrigin), System.Globalization.CultureInfo.InvariantCulture);

                                // Same origin mapping as AddSeeds: an origin whose string value
                                // parses to 0 is stored as NULL, and any other value as that
                                // integer.
                                if (seedOriginId == 0)
                                {
                                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@SeedOriginId", null));
                                }
                                else
                                {
                                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@SeedOriginId", Convert.ToInt32(EnumHelperPV.StringValueOf(seed.SeedOrigin), System.Globalization.CultureInfo.InvariantCulture)));
                                }

                                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", seed.FarmGroupId));
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@VarietyId", seed.VarietyHarvestId));
                                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DoseSeedNumber", seed.DoseSeedNumber));
                                cmd.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@PurchaseDoseSeedNumber", seed.PurchaseDoseSeedNumber));

                                SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                                // The update outcome is gathered in its own result and then
                                // merged, so br also keeps the violations of earlier seeds.
                                BusinessResult subBr = new BusinessResult();
                                SqlQueryService.ExecuteUpdateQuery(cmd, subBr);
                                br.Merge(subBr);
                            }
                        }
                        catch (SqlException e)
                        {
                            new SqlDataExceptionHandlerSeed().Analyze(e, seed, br);
                            break;
                        }

                        // The supply row is updated only while br is successful. It uses the same
                        // local connection, InfoMainEntity and the filter's MergeLevel.
                        if (br.IsSuccess)
                        {
                            subResult = supplyDalService.UpdateSupplies(new SupplyCollection { seed },
                                                                        SupplyInfoLevels.InfoMainEntity,
                                                                        seedFilter.MergeLevel,
                                                                        connectLocal);
                            br.Merge(subResult);
                        }
                    } // try end
                    catch (SqlException e)
                    {
                        // Catches SqlExceptions raised outside the inner try blocks, such as from
                        // the Pmg update, and returns at once. The finally block still disposes
                        // the connection.
                        new SqlDataExceptionHandlerSeed().Analyze(e, br);
                        return br;
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                    }
                    // Completes only when br, cumulative across seeds, is successful.
                    if (br.IsSuccess)
                    {
                        transactionScope.Complete();
                    }
                } // using end
            } // foreach end

            return br;
        }

        /// <summary>
        /// Delete specified Seeds in database
        /// </summary>
        /// <param name="seedIds">Seed id to delete</param>
        /// <param name="deleteScope">DeleteScope</param>
        /// <param name="seedFilter">Filter</param>
        /// <param name="connect">Connect</param>
        /// <returns>Return object of class BusinessResult, can contains violation</returns>
        public BusinessResult DeleteSeeds(List<Guid> seedIds, DeleteScope deleteScope, SeedFilter seedFilter, Connect connect = null)
        {
            // With DeleteScope.Complete, seeds referenced by action supplies, item supply entries
            // or harvest invoice line destinations are kept. Each gets an Info-level UsingError,
            // is locked through the sync context and has its supply hidden with IsVisible 0. The
            // other ids are deleted from PV.Seed and then through DeleteSupplies. With any other
            // scope no usage check runs. Example: ids {A, B, C} with B on an action line give a
            // UsingError for B, B hidden, A and C deleted.
            ParameterHelper.CheckNullParameter(seedIds, "seedIds");
            ParameterHelper.CheckNullParameter(seedFilter, "seedFilter");
            SyncSqlQueryService.CheckSyncNullParameter(seedFilter.FilterInfoLevels == FilterInfoLevels.InfoSynchro);
            BusinessResult br = new BusinessResult();

            string queryDeleteSeeds = @"
DELETE PV.Seed 
FROM PV.Seed 
WHERE PV.Seed.SeedId IN (SELECT Id FROM @unusedSeedIds) 
AND DomainId = @DomainId;";

            // UNION returns each referenced id once, even when it appears in several of the three
            // tables.
            string queryUsedSeedsByActions = @" 
SELECT SupplyId
FROM PV.ActionSupply
WHERE PV.ActionSupply.SupplyId IN (SELECT id FROM @seedIds)
    AND DomainId = @DomainId 

UNION

-- Vérification de la non utilisation dans les lignes de factures
SELECT PV.ItemSupplyEntry.SupplyId
FROM PV.ItemSupplyEntry
WHERE PV.ItemSupplyEntry.SupplyId IN (SELECT id FROM @seedIds)
    AND PV.ItemSupplyEntry.DomainId = @DomainId

UNION

SELECT PV.HarvestInvoiceLineDestination.SupplyId
FROM PV.HarvestInvoiceLineDestination
WHERE PV.HarvestInvoiceLineDestination.DomainId = @DomainId
    AND PV.HarvestInvoiceLineDestination.SupplyId IN (SELECT Id FROM @seedIds)

;";



            List<Guid> seedsUsed = new List<Guid>();

            List<Guid> idsToDelete = new List<Guid>();

            SupplyDalService supplyDalService = new SupplyDalService();

            Connect connectLocal = null;
            // An empty id list returns an empty result before any connection or transaction is
            // opened.
            if (!seedIds.Any())
                return br;
            try
            {
                if (deleteScope == DeleteScope.Complete)
                {
                    using (TransactionScope transactionScop1 = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                    {
                        connectLocal = DalHelper.GetConnectLocal(connect);
                        using (SqlCommand cmdUsedSeedsByActions = connectLocal.CreateSqlCommand(queryUsedSeedsByActions))
                        {
                            cmdUsedSeedsByActions.Parameters.Clear();
                            cmdUsedSeedsByActions.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmdUsedSeedsByActions.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@seedIds", seedIds));
                            using (SqlDataReader dataReader = cmdUsedSeedsByActions.ExecuteReader())
                            {
                                while (dataReader.Read())
                                {
                                    Common.Supply.Seed.Seed seed = new Common.Supply.Seed.Seed();
                                    seed.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "SupplyId");
                                    // The violation is Info level and keyed by a seed that carries
                                    // only the returned Id. The commit test at the end of the
                                    // method ignores it.
                                    br.EntitiesRef[seed].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Info);
                                    if (!seedsUsed.Contains(seed.Id))
                                    {
                                        seedsUsed.Add(seed.Id);
                                    }
                                }
                            }
                        }
                        // This scope only reads, so it is completed before the lock-and-hide scope
                        // starts.
                        transactionScop1.Complete();
                    }

                    if (seedsUsed.Count > 0)
                    {
                        using (TransactionScope transactionScop1 = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                        {
                            // The local connection is released and obtained again for each new
                            // scope, and the delete scope below does the same.
                            DalHelper.DisposeConnectLocal(connectLocal, connect);
                            connectLocal = DalHelper.GetConnectLocal(connect);

                            foreach (Guid idValue in seedsUsed)
                            {
                                BusinessResult subBr = new BusinessResult();
                                SyncSqlQueryService.LockRecordWithSyncContext(
                                    SyncConcept,
                                    "PV.Seed",
                                    new List<TableKeyColumn> {
                                        new TableKeyColumn {
                                            Name = "SeedId",
                                            Value = idValue.ToString()
                                        }
                                    },
                                    connectLocal,
                                    subBr);
                                // A failed lock stops the whole delete. Its violations are merged,
                                // this scope is left without Complete and no seed is deleted.
                                if (subBr.HasViolations())
                                {
                                    br.Merge(subBr);
                                    return br;
                                }
                            }


                            // Referenced seeds are hidden instead of deleted, which drops them
                            // from loads that set DisplayOnlyVisibleInList.
                            using (SqlCommand cmdUsedSeedsByActions = connectLocal.CreateSqlCommand(@"UPDATE PV.Supply
                                                                                            SET PV.Supply.IsVisible = 0
                                                                                            WHERE PV.Supply.Id IN (SELECT id FROM @usedSeeds)
                                                                                            AND DomainId = @DomainId;"))
                            {
                                cmdUsedSeedsByActions.Parameters.Clear();
                                cmdUsedSeedsByActions.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@usedSeeds", seedsUsed));
                                cmdUsedSeedsByActions.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                cmdUsedSeedsByActions.ExecuteNonQuery();
                            }
                            transactionScop1.Complete();
                        }
                    }
                }

                // Except also drops duplicate ids. Outside DeleteScope.Complete seedsUsed is
                // empty, so every distinct requested id is deleted.
                idsToDelete = seedIds.Except(seedsUsed).ToList();

                if (idsToDelete.Count > 0)
                {
                    using (TransactionScope transactionScop2 = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                    {
                        DalHelper.DisposeConnectLocal(connectLocal, connect);
                        connectLocal = DalHelper.GetConnectLocal(connect);

                        // Seed rows are deleted before the supply rows, both in the same scope and
                        // on the same local connection.
                        using (SqlCommand cmd = connectLocal.CreateSqlCommand(queryDeleteSeeds))
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedSeedIds", idsToDelete));

                            SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                            cmd.ExecuteNonQuery();
                        }

                        BusinessResult subResult = supplyDalService.DeleteSupplies(idsToDelete, connectLocal);

                        br.Merge(subResult);

                        // The commit ignores the Info-level UsingError entries from the usage
                        // check. Any other violation, for instance from DeleteSupplies, leaves the
                        // scope uncompleted, so neither the seed nor the supply deletions are
                        // committed by it.
                        if (br.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) != null && br.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                        {
                            transactionScop2.Complete();
                        }
                    }
                }
            }
            catch (SqlException e)
            {
                // SQL errors are recorded in br and not rethrown, and br is returned with whatever
                // the handler added.
                new SqlDataExceptionHandlerSeed().Analyze(e, br);
            }
            finally
            {
                // Releases whichever local connection is current after the scopes above, on
                // success and on failure.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
            return br;
        }
        #endregion
    }
}
