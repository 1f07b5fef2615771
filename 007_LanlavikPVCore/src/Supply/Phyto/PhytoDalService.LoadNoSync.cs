/*
 * Reads phyto rows (PV.Phyto records joined to their PV.Supply record within the current domain)
 * into Phyto objects, and reports errors through BusinessResult objects instead of throwing.
 * LoadNoSync runs one filtered, threshold-limited query and then hands the collection to the
 * usage, supply-info and composition loaders in turn. Each loader merges its own result into the
 * shared one and does nothing when the collection is null or its info level is absent.
 * GetAddedOrUpdatedSync follows a similar path for synchronisation inside a DataAccessSession,
 * loading the same four supply details and compositions for whatever it reads, and passes the
 * loaded ids with the threshold to SaveLastEntityId. LoadPhytoNames and GetUsedPhytoIds are single
 * queries returning names or ids.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Loader;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Sync;

#endregion

namespace Lanlavik.PV.Core.Supply.Phyto
{
    public partial class PhytoDalService : SupplyDalService
    {
        /// <summary>
        /// Returns the Name of every supply that has a phyto row in the current domain. The list is
        /// empty when there are none, and Value is null when the query raises a SqlException.
        /// </summary>
        public static BusinessResult<List<string>> LoadPhytoNames()
        {
            BusinessResult<List<string>> businessResult = new BusinessResult<List<string>>{Value = null};

            string query;

            using(Connect connect = new Connect())
            {
                // Open Connexion
                connect.Open();

                // Phyto and Supply rows are matched on both id and DomainId, and only rows of the
                // current domain are kept.
                query = @"
                    SELECT PV.Supply.Name
                    FROM PV.Phyto
                    INNER JOIN PV.Supply ON (PV.Phyto.PhytoId = PV.Supply.Id AND PV.Phyto.DomainId = PV.Supply.DomainId)
                    WHERE PV.Supply.DomainId = @DomainId ";

                // Only the command and the reading are guarded here; a SqlException thrown by Open
                // above reaches the caller.
                try
                {
                    using(SqlCommand cmd = connect.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        using(SqlDataReader reader = cmd.ExecuteReader())
                        {
                            // The list is created only once the reader is open, so Value stays
                            // null until the query has actually run.
                            businessResult.Value = new List<string>();
                            while(reader.Read())
                            {
                                businessResult.Value.Add(SqlQueryService.GetStringFromDataReader(reader, "Name"));
                            }
                        }
                    }
                }
                catch(SqlException exception)
                {
                    SqlDataExceptionHandlerPhyto exceptionHandler = new SqlDataExceptionHandlerPhyto();
                    exceptionHandler.Analyze(exception, businessResult);
                    // The result carrying the SQL error is returned without a value.
                    businessResult.Value = null;
                    return businessResult;
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Loads the products matching the filter, then adds usages, supply details and
        /// compositions according to the requested info levels. Returns null when the threshold
        /// lookup reports violations; the violations are then recorded only in the result built
        /// here. When the main query throws a SqlException, that result is returned without a
        /// value.
        /// </summary>
        public BusinessResult<PhytoCollection> LoadNoSync(PhytoFilter phytoFilter)
        {
            BusinessResult<PhytoCollection> phytosBusinessResult = new BusinessResult<PhytoCollection> { Value = null };
            int thresholdValue = 0;
            // This is a copy of the filter's flags, so the widening below affects only this method
            // and the loaders it calls, not phytoFilter.PhytoInfoLevels.
            PhytoInfoLevels phytoInfoLevels = phytoFilter.PhytoInfoLevels;

            // Requesting compositions also turns on Supplies in the levels passed to the loaders.
            if (phytoInfoLevels.HasFlag(PhytoInfoLevels.Compositions))
            {
                phytoInfoLevels |= PhytoInfoLevels.Supplies;
            }

            using(Connect connect = new Connect())
            {
                // The query text depends on the filter and is built before the connection opens;
                // PrepareLoadNoSyncCmdParams supplies its parameters.
                string query = BuildLoadQuery(phytoFilter);

                connect.Open();

                try
                {
                    using(SqlCommand cmd = connect.CreateSqlCommand(query))
                    {
                        PrepareLoadNoSyncCmdParams(phytoFilter, cmd);

                        // A threshold from the caller takes precedence over the stored one. A
                        // first load of everything (empty LastLoadedId and LoadingType.All)
                        // multiplies Value by BlockValue and adds one, so Value 3 with BlockValue
                        // 50 gives 151. Any other load uses Value as it is, here 3.
                        if(phytoFilter.InputThreshold != null)
                        {
                            if(phytoFilter.LastLoadedId == Guid.Empty && phytoFilter.LoadingType == LoadingType.All)
                            {
                                thresholdValue = phytoFilter.InputThreshold.Value * phytoFilter.InputThreshold.BlockValue + 1;
                            }
                            else
                            {
                                thresholdValue = phytoFilter.InputThreshold.Value;
                            }
                        }
                        else if(phytoFilter.RespectThreshold)
                        {
                            // With no input threshold, the stored Phyto threshold is read only
                            // when RespectThreshold is set; otherwise thresholdValue stays 0. The
                            // lookup uses this open connection and its own result, which is merged
                            // before violations are checked.
                            BusinessResult thresholdBusinessResult = new BusinessResult();
                            thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.Phyto, connect, thresholdBusinessResult);
                            phytosBusinessResult.Merge(thresholdBusinessResult);
                            if (phytosBusinessResult.HasViolations())
                            {
                                // Returning here disposes the command and the connection through
                                // the using blocks.
                                return null;
                            }
                        }

                        // Runs after every parameter and the threshold are settled and before
                        // ExecuteReader, and receives the PV.Phyto table, its PhytoId key, the
                        // threshold and the filter.
                        SqlQueryService.CompleteQuery(cmd, "PV.Phyto", "PhytoId", thresholdValue, phytoFilter);

                        using(SqlDataReader reader = cmd.ExecuteReader())
                        {
                            // Value becomes an empty collection before the threshold check. If
                            // CheckThreshold fails, the result therefore carries an empty
                            // collection rather than null, and the usage and info loaders skip it
                            // because its Count is 0.
                            phytosBusinessResult.Value = new PhytoCollection();
                            // CheckThreshold gets the reader before any row is read. Rows are
                            // consumed only if the result, including anything merged earlier, is
                            // still successful.
                            phytosBusinessResult.Merge(ThresholdService.CheckThreshold(reader, phytoFilter));
                            if(phytosBusinessResult.IsSuccess)
                            {
                                while(reader.Read())
                                {
                                    Common.Supply.Phyto.Phyto phyto = new Common.Supply.Phyto.Phyto();
                                    // PhytoId, Name and UnitId are read for every row whatever the
                                    // info levels; nothing else besides the General block below is
                                    // filled from this query.
                                    phyto.Id = SqlQueryService.GetGuidFromDataReader(reader, "PhytoId");
                                    phyto.SupplyDescription.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                                    phyto.SupplyDescription.UnitId = SqlQueryService.GetGuidFromDataReader(reader, "UnitId");
                                    
                                    // The General level adds the descriptive columns. The seed and
                                    // bio treatment flags are read as small integers and the other
                                    // fields as nullable values or strings.
                                    if((phytoInfoLevels & PhytoInfoLevels.General) == PhytoInfoLevels.General)
                                    {
                                        phyto.PhytoDescription.IsAvailableForSeedTreatment = SqlQueryService.GetSmallIntFromDataReader(reader, "IsForSeedTreatment");
                                        phyto.PhytoDescription.IsAvailableForBioTreatment = SqlQueryService.GetSmallIntFromDataReader(reader, "IsForBioTreatment");
                                        phyto.PhytoDescription.LastDateForUse = SqlQueryService.GetNullableDateFromDataReader(reader, "LastDateForUse");
                                        phyto.PhytoDescription.OutdoorReentryDelay = SqlQueryService.GetNullableIntFromDataReader(reader, "OutdoorReentryDelay");
                                        phyto.PhytoDescription.IndoorReentryDelay = SqlQueryService.GetNullableIntFromDataReader(reader, "IndoorReentryDelay");
                                        phyto.PhytoDescription.Url = SqlQueryService.GetStringFromDataReader(reader, "Url");
                                        phyto.PhytoDescription.IsParallelImport = SqlQueryService.GetNullableBoolFromDataReader(reader, "IsParallelImport");
                                        phyto.PhytoDescription.IsCommonName = SqlQueryService.GetNullableBoolFromDataReader(reader, "IsCommonName");
                                        phyto.PhytoDescription.DelayAfterApplication = SqlQueryService.GetNullableIntFromDataReader(reader, "DelayAfterApplication");
                                    }
                                    phytosBusinessResult.Value.Add(phyto);
                                }
                            }
                        }
                    }
                    }
                catch(SqlException exception)
                {
                    // A SqlException from the command or the reader leaves the handler's entries
                    // on the result and drops any partly filled collection. The return also skips
                    // the three follow-up loaders below.
                    SqlDataExceptionHandlerPhyto exceptionHandler = new SqlDataExceptionHandlerPhyto();
                    exceptionHandler.Analyze(exception, phytosBusinessResult);
                    phytosBusinessResult.Value = null;
                    return phytosBusinessResult;
                }

                // The follow-up loaders run in this order on the same result. Usages and infos
                // skip a null or empty collection but do not check IsSuccess; compositions run
                // only while the result is successful and reuse this connection.
                LoadUsagesNoSync(phytoFilter, phytosBusinessResult, phytoInfoLevels);

                LoadInfosNoSync(phytosBusinessResult, phytoInfoLevels);

                // The composition filter reads SupplyDescription.IsLocked and ReferentialSupplyId,
                // which the row loop above does not set.
                LoadCompositionsNoSync(phytoFilter, phytosBusinessResult, phytoInfoLevels, connect);
            }

            return phytosBusinessResult;
        }

        /// <summary>
        /// Turns four phyto info levels into supply info levels, loads those supplies for all
        /// loaded phyto ids in one call and dispatches them by id. ReferentialComplement maps to
        /// ReferentialComplement, DosageUnit to Unit, Quotations to SupplyQuotation and RgiGroups
        /// to RgiGroup, so DosageUnit | RgiGroups requests Unit | RgiGroup. Other flags add nothing
        /// here, and when none of the four is set no supplies are loaded.
        /// </summary>
        private static void LoadInfosNoSync(BusinessResult<PhytoCollection> phytosBusinessResult, PhytoInfoLevels phytoInfoLevels)
        {
            if(phytosBusinessResult.Value != null && phytoInfoLevels != 0 && phytosBusinessResult.Value.Count > 0)
            {
                SupplyInfoLevels supplyInfoLevels = 0;

                if((phytoInfoLevels & PhytoInfoLevels.ReferentialComplement) == PhytoInfoLevels.ReferentialComplement)
                {
                    supplyInfoLevels |= SupplyInfoLevels.ReferentialComplement;
                }

                if((phytoInfoLevels & PhytoInfoLevels.DosageUnit) == PhytoInfoLevels.DosageUnit)
                {
                    supplyInfoLevels |= SupplyInfoLevels.Unit;
                }

                if((phytoInfoLevels & PhytoInfoLevels.Quotations) == PhytoInfoLevels.Quotations)
                {
                    supplyInfoLevels |= SupplyInfoLevels.SupplyQuotation;
                }

                if((phytoInfoLevels & PhytoInfoLevels.RgiGroups) == PhytoInfoLevels.RgiGroups)
                {
                    supplyInfoLevels |= SupplyInfoLevels.RgiGroup;
                }

                if(supplyInfoLevels != 0)
                {
                    BusinessResult<SupplyCollection> supplyBusinessResult = LoadSupplies(phytosBusinessResult.Value.Select(item => item.Id).ToList(), supplyInfoLevels);
                    // Supply errors are merged, but they do not stop the dispatch of whatever
                    // value came back.
                    phytosBusinessResult.Merge(supplyBusinessResult);

                    if(supplyBusinessResult.Value != null)
                    {
                        // ToDictionary throws if two returned supplies share an Id. Dispatch
                        // receives the original phyto levels, not the translated supply levels.
                        Dispatch(phytosBusinessResult.Value, supplyBusinessResult.Value.ToDictionary(item => item.Id), phytoInfoLevels);
                    }
                }
            }
        }

        /// <summary>
        /// Loads compositions one phyto at a time through LoadPhytoCompositions on the caller's
        /// connection. Each filter takes the phyto's lock state (any non-zero IsLocked counts as
        /// locked), its ReferentialSupplyId as NationalSupplyId, its UnitId, and the caller's
        /// UnitConversionMode.
        /// </summary>
        private static void LoadCompositionsNoSync(PhytoFilter phytoFilter, BusinessResult<PhytoCollection> phytosBusinessResult, PhytoInfoLevels phytoInfoLevels, Connect connect)
        {
            if(phytosBusinessResult.IsSuccess && phytosBusinessResult.Value != null && phytoInfoLevels.HasFlag(PhytoInfoLevels.Compositions))
            {
                foreach(Common.Supply.Phyto.Phyto phyto in phytosBusinessResult.Value)
                {
                    BusinessResult<PhytoCompositionCollection> phytoCompBusinessResult = LoadPhytoCompositions(
                        phyto,
                        new PhytoCompositionFilter
                        {
                            IsLocked = phyto.SupplyDescription.IsLocked != 0,
                            NationalSupplyId = phyto.SupplyDescription.ReferentialSupplyId,
                            UnitId = phyto.SupplyDescription.UnitId,
                            UnitConversionMode = phytoFilter.UnitConversionMode
                        },
                        connect);
                    phytosBusinessResult.Merge(phytoCompBusinessResult);

                    // A composition is assigned only if the merged result is still successful. The
                    // loop does not stop on a failure, so later phytos are still loaded.
                    if(phytosBusinessResult.IsSuccess)
                    {
                        phyto.PhytoCompositions = phytoCompBusinessResult.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the uses of all loaded phytos in a single LoadPhytoUses call, groups them by
        /// PhytoId into one PhytoUseCollection per phyto and dispatches them. It runs only for a
        /// non-empty collection with the Uses level set.
        /// </summary>
        private void LoadUsagesNoSync(PhytoFilter phytoFilter, BusinessResult<PhytoCollection> phytosBusinessResult, PhytoInfoLevels phytoInfoLevels)
        {
            if(phytosBusinessResult.Value != null && phytosBusinessResult.Value.Count > 0 && (phytoInfoLevels & PhytoInfoLevels.Uses) == PhytoInfoLevels.Uses)
            {
                PhytoUseFilter usageFilter = new PhytoUseFilter();
                usageFilter.PhytoIds = phytosBusinessResult.Value.Select(item => item.Id).ToList();
                usageFilter.UnitConversionMode = phytoFilter.UnitConversionMode;

                BusinessResult<PhytoUseCollection> phytoUsesBusinessResult = LoadPhytoUses(usageFilter);
                phytosBusinessResult.Merge(phytoUsesBusinessResult);

                Dispatch(phytosBusinessResult.Value,
                    phytoUsesBusinessResult.Value.GroupBy(item => item.PhytoId).ToDictionary(group => group.Key, group => new PhytoUseCollection(group)));

                // Phytos that received no uses get an empty collection, so after this step every
                // phyto has a non-null PhytoUses.
                foreach(Common.Supply.Phyto.Phyto item in phytosBusinessResult.Value.Where(item => item.PhytoUses == null))
                {
                    item.PhytoUses = new PhytoUseCollection();
                }
            }
        }

        /// <summary>
        /// Adds both domain parameters on every call, then the filter parameters that match the
        /// LoadingLevel.
        /// </summary>
        private static void PrepareLoadNoSyncCmdParams(PhytoFilter phytoFilter, SqlCommand cmd)
        {
            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

            // Basic and Full load by explicit ids through a @Ids table parameter; any other level
            // filters by kind and name instead.
            if(phytoFilter.LoadingLevel == LoadingLevel.Basic || phytoFilter.LoadingLevel == LoadingLevel.Full)
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", phytoFilter.Ids));
            }
            else
            {
                // NameFiltering is looked at only when PhytoKinds is not null, since its check
                // sits inside this block. An empty kinds list adds no @SupplyKindIds parameter.
                if (phytoFilter.PhytoFilterSettings.PhytoKinds != null)
                {
                    if (phytoFilter.PhytoFilterSettings.PhytoKinds.Count > 0)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@SupplyKindIds", phytoFilter.PhytoFilterSettings.PhytoKinds));
                    }

                    if (phytoFilter.PhytoFilterSettings.NameFiltering.IsNotNullOrEmpty())
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@NameFiltering", phytoFilter.PhytoFilterSettings.NameFiltering));
                    }
                }
            }

            // Name, NationalSupplyId and NationalSupplyIds apply at every loading level, and each
            // is added only when it holds a value. A null or Guid.Empty NationalSupplyId, or an
            // empty id list, adds nothing.
            if(!string.IsNullOrEmpty(phytoFilter.Name))
            {
                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", phytoFilter.Name, false));
            }

            if(phytoFilter.NationalSupplyId.HasValue && !GuidHelper.IsEqual(phytoFilter.NationalSupplyId, Guid.Empty))
            {
                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NationalSupplyId", phytoFilter.NationalSupplyId));
            }

            if(phytoFilter.NationalSupplyIds != null && phytoFilter.NationalSupplyIds.Count > 0)
            {
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@NationalSupplyIds", phytoFilter.NationalSupplyIds));
            }
        }

        public static List<Guid> GetUsedPhytoIds(Guid farmGroupId, Connect conn, BusinessResult br)
        {
            string commandTextPhyto = @"
SELECT
    PV.Phyto.PhytoId
FROM PV.Phyto
    INNER JOIN PV.Supply ON PV.Phyto.PhytoId = PV.Supply.Id AND PV.Phyto.DomainId = PV.Supply.DomainId
";
            commandTextPhyto += LoadSupplyBaseService.GetOnlyUsedSupplies(true, SupplyCategories.Phyto);

            List<Guid> usedPhytoIds = new List<Guid>();

            using(DataAccessSession<SqlDataExceptionHandlerPhyto> session = new DataAccessSession<SqlDataExceptionHandlerPhyto>(conn, br))
            {
                using(DataAccessCommand cmd = session.CreateSqlCommand(commandTextPhyto))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupId));

                    using(DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while(reader.Read())
                        {
                            usedPhytoIds.Add(reader.GetValue<Guid>("PhytoId"));
                        }
                    }

                    // The session is completed only when br reports success, but the ids read are
                    // returned either way.
                    if(br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return usedPhytoIds;
        }

        /// <summary>
        /// Loads phytos for synchronisation with every descriptive column, then their supply
        /// details and compositions, reporting into br instead of throwing. The list is returned
        /// even when br holds errors, so callers must check br.
        /// </summary>
        public static List<Common.Supply.Phyto.Phyto> GetAddedOrUpdatedSync(SyncFilter filter, Connect conn, BusinessResult br)
        {
            // Parameters are gathered here and attached only once the command exists.
            List<SqlParameter> parameters = new List<SqlParameter>();
            
            string commandText = @"
@SELECT
    PV.Phyto.PhytoId,
    PV.Supply.Name,
    PV.Supply.UnitId,
    PV.Phyto.IsForSeedTreatment,
    PV.Phyto.IsForBioTreatment,
    PV.Phyto.LastDateForUse,
    PV.Phyto.OutdoorReentryDelay,
    PV.Phyto.IndoorReentryDelay,
    PV.Phyto.Url,
    PV.Supply.IsLocked,
    PV.Supply.NationalSupplyId,
    PR.IsParallelImport,
    PR.IsCommonName,
    PV.Phyto.DelayAfterApplication
@FROM PV.Phyto
    INNER JOIN PV.Supply ON PV.Phyto.PhytoId = PV.Supply.Id AND PV.Phyto.DomainId = PV.Supply.DomainId
    LEFT OUTER JOIN PV.PhytoReto PR ON PR.PhytoId = PV.Supply.Id AND PR.DomainId = PV.Supply.DomainId
@WHERE
    PV.Phyto.DomainId = @DomainId";

            parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
            
            // With ids to load, the query is limited to them through a @Ids table; otherwise every
            // phyto of the domain is a candidate.
            if(filter.HaveIdsToLoad)
            {
                commandText += @"
    AND PV.Phyto.PhytoId IN (SELECT Id FROM @Ids)";
                
                parameters.Add(SqlQueryService.CreateTableParameter("@Ids", filter.IdsToLoad));
            }

            // Rows come back ordered by PhytoId, the same key passed to SaveLastEntityId below.
            commandText += @"
@ORDER BY PV.Phyto.PhytoId";

            List<Common.Supply.Phyto.Phyto> phytos = new List<Common.Supply.Phyto.Phyto>();

            using(DataAccessSession<SqlDataExceptionHandlerPhyto> session = new DataAccessSession<SqlDataExceptionHandlerPhyto>(conn, br))
            {
                using(DataAccessCommand cmd = session.CreateSqlCommand(commandText))
                {
                    // The stored Phyto threshold is read on every call, on the session's
                    // connection, and any lookup error goes straight into br.
                    int threshold = ThresholdService.GetThresholdValue(ThresholdConcept.Phyto, session.Connection, br);

                    foreach(SqlParameter sqlParameter in parameters)
                    {
                        cmd.Parameters.Add(sqlParameter);
                    }

                    // CompleteQuery is called here without a filter.
                    SqlQueryService.CompleteQuery(cmd, "PV.Phyto", "PhytoId", threshold);

                    using(DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while(reader.Read())
                        {
                            Common.Supply.Phyto.Phyto phyto = new Common.Supply.Phyto.Phyto();
                            // The id is read through SyncSqlQueryService.GetEntityId; the other
                            // columns use the same readers as the General block of LoadNoSync.
                            phyto.Id = SyncSqlQueryService.GetEntityId<Guid>(reader, "PhytoId");
                            phyto.SupplyDescription.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                            phyto.SupplyDescription.UnitId = SqlQueryService.GetGuidFromDataReader(reader, "UnitId");
                            phyto.PhytoDescription.IsAvailableForSeedTreatment = SqlQueryService.GetSmallIntFromDataReader(reader, "IsForSeedTreatment");
                            phyto.PhytoDescription.IsAvailableForBioTreatment = SqlQueryService.GetSmallIntFromDataReader(reader, "IsForBioTreatment");
                            phyto.PhytoDescription.LastDateForUse = SqlQueryService.GetNullableDateFromDataReader(reader, "LastDateForUse");
                            phyto.PhytoDescription.OutdoorReentryDelay = SqlQueryService.GetNullableIntFromDataReader(reader, "OutdoorReentryDelay");
                            phyto.PhytoDescription.IndoorReentryDelay = SqlQueryService.GetNullableIntFromDataReader(reader, "IndoorReentryDelay");
                            phyto.PhytoDescription.Url = SqlQueryService.GetStringFromDataReader(reader, "Url");
                            phyto.PhytoDescription.IsParallelImport = SqlQueryService.GetNullableBoolFromDataReader(reader, "IsParallelImport");
                            phyto.PhytoDescription.IsCommonName = SqlQueryService.GetNullableBoolFromDataReader(reader, "IsCommonName");
                            phyto.PhytoDescription.DelayAfterApplication = SqlQueryService.GetNullableIntFromDataReader(reader, "DelayAfterApplication");
                            phytos.Add(phyto);
                        }
                    }
                    
                    // Runs after all rows are read, with the list in PhytoId order and the
                    // threshold used for the query.
                    SyncSqlQueryService.SaveLastEntityId(phytos, item => item.Id, threshold);

                    if(br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            if(phytos.Count > 0)
            {
                // Always requests all four supply details, which correspond one to one to the four
                // phyto levels given to Dispatch below, as in the mapping of LoadInfosNoSync.
                SupplyInfoLevels supplyInfoLevels = SupplyInfoLevels.ReferentialComplement | SupplyInfoLevels.Unit | SupplyInfoLevels.SupplyQuotation | SupplyInfoLevels.RgiGroup;

                BusinessResult<SupplyCollection> supplyBusinessResult = LoadSupplies(phytos.Select(item => item.Id).ToList(), supplyInfoLevels);
                br.Merge(supplyBusinessResult);

                if(supplyBusinessResult.Value != null)
                {
                    Dispatch(phytos, supplyBusinessResult.Value.ToDictionary(item => item.Id), PhytoInfoLevels.ReferentialComplement | PhytoInfoLevels.DosageUnit | PhytoInfoLevels.Quotations | PhytoInfoLevels.RgiGroups);
                }
            }

            if(br.IsSuccess)
            {
                // Compositions are loaded only if nothing has failed so far. Each filter uses no
                // national supply id, Absolute conversion and a null connection, whereas
                // LoadNoSync passes its own connection.
                foreach (Common.Supply.Phyto.Phyto phyto in phytos)
                {
                    short IsLocked = phyto.SupplyDescription.IsLocked;
                    PhytoCompositionFilter compositionFilter = new PhytoCompositionFilter 
                    {
                        IsLocked = IsLocked != 0,
                        NationalSupplyId = default(Guid?),
                        UnitId = phyto.SupplyDescription.UnitId,
                        UnitConversionMode = UnitConversionMode.Absolute
                    };
                    BusinessResult<PhytoCompositionCollection> compositionBusinessResult = LoadPhytoCompositions(phyto, compositionFilter, null);
                    br.Merge(compositionBusinessResult);
                    // As in LoadCompositionsNoSync, a composition is kept only while br is
                    // successful, and the loop carries on after a failure.
                    if (br.IsSuccess)
                    {
                        phyto.PhytoCompositions = compositionBusinessResult.Value;
                    }
                }
            }

            return phytos;
        }
    }
}
