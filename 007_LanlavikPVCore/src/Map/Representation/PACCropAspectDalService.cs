/*
 * Reads, copies, adds and updates the links between PAC crops and map aspects stored in
 * PV.PACCrop_Aspect. Each entry point opens its own DataAccessSession and calls Complete only when
 * its BusinessResult reports success. DuplicatePACCropAspects reads the links of one domain,
 * clones each linked aspect through AspectDalService and inserts links to the clones under the
 * current domain. LoadPACCropAspect builds a filtered select and rewrites the sync change-tracking
 * text so both key columns are matched. In sync mode it can also swap bare aspect ids for fully
 * loaded aspects. Add writes aspects before link rows, while update only writes aspects.
 */
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Sync;
using Microsoft.Data.SqlClient;
using Lanlavik.Diagnostics;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Representation
{
    public static class PACCropAspectDalService
    {
        /// <summary>
        /// Passed to UseContextInQuery when link rows are added and to the AspectDalService
        /// constructor when aspects are updated.
        /// </summary>
        public static SyncConcept SyncConcept => SyncConcept.PACCropAspect;

        /// <summary>
        /// Reads the links of the domain given by GetLanlavikDomainId and clones each linked
        /// aspect. It then inserts one link per row under GetCurrentDomainId, all on the one
        /// session built from connect.
        /// </summary>
        internal static BusinessResult DuplicatePACCropAspects(Connect connect)
        {
            BusinessResult result = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<PACCropAspect>> session = new DataAccessSession<SqlDataExceptionHandler<PACCropAspect>>(connect, result))
            {
                try
                {
                    AspectDalService aspectDalService = new AspectDalService();
                    // Every later duplicate call and the insert use session.Connection, so all of
                    // them run inside this same session.
                    List<CropAspect>  cropAspects = LoadAspects(session, SqlQueryService.GetLanlavikDomainId());
                    foreach (CropAspect cropAspect in cropAspects) 
                    {
                        //Duplication aspect
                        System.Guid aspectId = System.Guid.NewGuid(),surfaceId = System.Guid.NewGuid(), labelId = System.Guid.NewGuid();
                        // Each row gets three fresh Guids: one for the cloned aspect and two
                        // passed on for surface duplication. The surface, point and line parts are
                        // then copied from the old aspect id to the new one.
                        aspectDalService.DuplicateAspect(aspectId,session.Connection as Connect);
                        aspectDalService.DuplicateSurfaceAspect(cropAspect.AspectId, aspectId, surfaceId, labelId, session.Connection as Connect);
                        aspectDalService.DuplicatePointAspect(cropAspect.AspectId,aspectId,session.Connection as Connect);
                        aspectDalService.DuplicateLineAspect(cropAspect.AspectId,aspectId,session.Connection as Connect);
                        // Swapping in the new id means Insert writes the clone while keeping the
                        // crop. For example, a row (crop C, aspect A) is inserted as (C, A') in
                        // the current domain.
                        cropAspect.AspectId = aspectId;
                    }
                    // Runs after the loop, so a SqlException in any duplicate call skips every
                    // insert.
                    Insert(session, cropAspects, SqlQueryService.GetCurrentDomainId());
                }
                catch(SqlException exception)
                {
                    // Only SqlException is caught and handed to Analyze with result. Any other
                    // exception leaves the using block without reaching Complete.
                    SqlExceptionHandler.Analyze(exception,result);
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Holds one link row. AspectId is settable because duplication replaces it with the
        /// clone's id.
        /// </summary>
        private class CropAspect
        {
            public System.Guid CropId { get; set; }
            public System.Guid AspectId { get; set; }
            public CropAspect(System.Guid cropId,System.Guid aspectId)
            {
                CropId = cropId;
                AspectId = aspectId;
            }
        }

        /// <summary>
        /// The int domainId is formatted into the text with the invariant culture. The method
        /// returns an empty list when no row matches.
        /// </summary>
        private static List<CropAspect> LoadAspects(DataAccessSession<SqlDataExceptionHandler<PACCropAspect>> session,int domainId)
        {
            List<CropAspect> aspects = new List<CropAspect>();
            string query = string.Format(CultureInfo.InvariantCulture, @"SELECT
    PV.PACCrop_Aspect.PACCropId,
    PV.PACCrop_Aspect.AspectId
FROM
    PV.PACCrop_Aspect
WHERE
    PV.PACCrop_Aspect.DomainId = {0}", domainId);
            using (DataAccessCommand command = session.CreateSqlCommand(query))
            {
                using (DataAccessReaderResult dataReader = command.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        // Columns are read by ordinal, so reordering the SELECT would swap crop
                        // and aspect ids.
                        aspects.Add(new CropAspect(dataReader.GetGuid(0),dataReader.GetGuid(1)));
                    }
                }
            }
            return aspects;
        }

        /// <summary>
        /// One command serves every row. The domain is fixed in the text, and the parameters are
        /// cleared and set again before each ExecuteNonQuery, one row per call. An empty sequence
        /// executes nothing.
        /// </summary>
        private static void Insert(DataAccessSession<SqlDataExceptionHandler<PACCropAspect>> session,IEnumerable<CropAspect> aspects,int domainId)
        {
            string query = string.Format(CultureInfo.InvariantCulture, @"INSERT INTO PV.PACCrop_Aspect 
    (AspectId, PACCropId, DomainId)
VALUES 
    (@AspectId, @PACCropId, {0})", domainId);
            using (DataAccessCommand command = session.CreateSqlCommand(query))
            {
                foreach (var aspect in aspects)
                {
                    command.ClearParams();
                    command.SetParam("@PACCropId", aspect.CropId);
                    command.SetParam("@AspectId", aspect.AspectId);
                    command.ExecuteNonQuery();
                }
            }
        }

        public static BusinessResult<PACCropAspectCollection> LoadPACCropAspect(FilterBase filter)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.OnlyForSynchronizationAspect);
            BusinessResult<PACCropAspectCollection> result = new BusinessResult<PACCropAspectCollection>();
            PACCropAspectCollection pACCropAspectCollection = null;
            PACCropAspect pACCropAspect = null;
            // Read once before the loop. For Delete, rows carry only PACCropId and Aspect stays
            // null, so the later aspect load skips them.
            SyncAction action = SyncSqlQueryService.GetSyncAction();
            using (DataAccessSession<SqlDataExceptionHandler<PACCropAspect>> session = new DataAccessSession<SqlDataExceptionHandler<PACCropAspect>>(null, result))
            {
                // The @-prefixed keywords are kept as written, and the text always passes through
                // CompleteCommand before it executes.
                string query = @" @SELECT PV.PACCrop_Aspect.PACCropId,
                                                                    PV.PACCrop_Aspect.AspectId
                                                            @FROM PV.PACCrop_Aspect";
                if (filter.FilterInfoLevels != FilterInfoLevels.OnlyForSynchronizationAspect)
                {
                    // Added under the same condition that makes CompleteCommand add the DomainId
                    // parameter, which keeps text and parameters in step.
                    query += " @WHERE PV.PACCrop_Aspect.DomainId = @DomainId";
                }
                using (DataAccessCommand pACCropAspectCommand = session.CreateSqlCommand(query))
                {
                    //CompleteCommand
                    CompleteCommand(pACCropAspectCommand, filter);
                    using (DataAccessReaderResult dataReader = pACCropAspectCommand.ExecuteReader())
                    {
                        // When no row matches, the collection is empty rather than null.
                        pACCropAspectCollection = new PACCropAspectCollection();
                        while (dataReader.Read())
                        {
                            pACCropAspect = new PACCropAspect();
                            pACCropAspect.PACCropId = dataReader.GetGuidValue("PACCropId");
                            if (action != SyncAction.Delete)
                            {
                                pACCropAspect.Aspect = new Aspect();
                                pACCropAspect.Aspect.Id = dataReader.GetGuidValue("AspectId");
                            }
                            pACCropAspectCollection.Add(pACCropAspect);
                        }
                    }
                    if (filter.FilterInfoLevels == FilterInfoLevels.OnlyForSynchronizationAspect)
                    {
                        // Aspects are loaded only when the sync filter asks for them and there are
                        // links. Merging carries any violations into result, which then decides
                        // whether Complete runs.
                        if (filter.SyncFilter.LoadAspect && !EnumerableHelper.IsNullOrEmpty(pACCropAspectCollection))
                        {
                            result.Merge(LoadAspects(pACCropAspectCollection, session.Connection as Connect));
                        }

                    }
                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
                // Set after the command block, so the collection is returned even when result is
                // not a success.
                result.Value = pACCropAspectCollection;
            }
            return result;
        }

        /// <summary>
        /// Gathers the non-empty aspect ids and loads them in one call. Each placeholder Aspect
        /// whose id is found is replaced by the loaded aspect, and ids not found keep their bare
        /// placeholder. Value stays null when the load reports violations or returns nothing.
        /// </summary>
        private  static BusinessResult<PACCropAspectCollection> LoadAspects(PACCropAspectCollection pACCropAspects,Connect connect)
        {
            BusinessResult<PACCropAspectCollection> result = new BusinessResult<PACCropAspectCollection>();
            List<System.Guid> aspectIds = pACCropAspects.Where(item => item.Aspect != null && item.Aspect.Id != System.Guid.Empty).Select(item=> item.Aspect.Id).ToList();
            if (aspectIds != null && aspectIds.Any())
            {
                BusinessResult businessResult = new BusinessResult();
                AspectCollection  aspects = new AspectDalService().LoadAspects(connect,aspectIds,businessResult);
                result.Merge(businessResult);
                if (!businessResult.HasViolations() && aspects != null && aspects.Any())
                {
                    foreach (var item in pACCropAspects)
                    {
                        if (item.Aspect != null && item.Aspect.Id != System.Guid.Empty)
                        {
                            // A linear search per link. Several links sharing one aspect id all
                            // get the same loaded instance.
                            Aspect aspect = aspects.FirstOrDefault(asp => asp.Id == item.Aspect.Id);
                            if (aspect != null)
                            {
                                item.Aspect = aspect;
                            }
                        }
                    }
                    result.Value = pACCropAspects;
                }
            }

            return result;
        }

        /// <summary>
        /// Clearing first leaves only the DomainId parameter, when added, and whatever
        /// CompleteQuery adds. The two replacements run only when their text is present, so queries
        /// without change tracking stay unchanged.
        /// </summary>
        private static void CompleteCommand(DataAccessCommand pACCropAspectCommand, FilterBase filter)
        {
            pACCropAspectCommand.Parameters.Clear();
            if (filter.FilterInfoLevels != FilterInfoLevels.OnlyForSynchronizationAspect)
            {
                pACCropAspectCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            }
            //filter
            SqlQueryService.CompleteQuery(pACCropAspectCommand, "PV.PACCrop_Aspect", "AspectId", filter);
            //SYNC
            if (pACCropAspectCommand.CommandText.Contains("CT.AspectId as CHANGE_ID"))
            {
                // The single CHANGE_ID column is split into aspect and crop change columns, so
                // both parts of the link key are returned.
                pACCropAspectCommand.CommandText = pACCropAspectCommand.CommandText.Replace("CT.AspectId as CHANGE_ID",
                    "CT.AspectId as CHANGE_AspectID , CT.PACCropId as CHANGE_PACCropID ");
            }
            if (pACCropAspectCommand.CommandText.Contains("CT.AspectId = PV.PACCrop_Aspect.AspectId"))
            {
                // Joining on AspectId alone would match every crop sharing that aspect. With the
                // extra condition, a change to (C, A) matches only the link (C, A).
                pACCropAspectCommand.CommandText = pACCropAspectCommand.CommandText.Replace(
                    "CT.AspectId = PV.PACCrop_Aspect.AspectId", "CT.AspectId = PV.PACCrop_Aspect.AspectId AND CT.PACCropId = PV.PACCrop_Aspect.PACCropId ");
            }
        }

        /// <summary>
        /// Aspects are added first, then one link row per non-null item under the current domain.
        /// The link loop runs whatever the aspect add returned; only Complete depends on the merged
        /// result.
        /// </summary>
        public static BusinessResult AddPACCropAspects(PACCropAspectCollection pACCropAspects, FilterBase pACCropAspectFilter)
        {
            ParameterHelper.CheckNullParameter(pACCropAspects, "PACCropApects");
            SyncSqlQueryService.CheckSyncNullParameter(pACCropAspectFilter.FilterInfoLevels == FilterInfoLevels.OnlyForSynchronizationAspect);

            BusinessResult result = new BusinessResult();
            BusinessResult internalResult;

            using (DataAccessSession<SqlDataExceptionHandler<PACCropAspect>> session = new DataAccessSession<SqlDataExceptionHandler<PACCropAspect>>(null, result))
            {
                const string pACCropAspectInsertCommandText = @"INSERT INTO PV.PACCrop_Aspect
                                                                    (
                                                                        PACCropId, 
                                                                        AspectId,
                                                                        DomainId
                                                                    )
                                                                    VALUES
                                                                    (
                                                                        @Id,
                                                                        @AspectId,
                                                                        @DomainId
                                                                    );";
                AspectDalService aspectDalService = new AspectDalService();
                AspectCollection aspects = new AspectCollection(pACCropAspects.Select(item => item.Aspect));
                //Ajout Aspect
                internalResult = aspectDalService.AddAspects(aspects, session.Connection as Connect);
                result.Merge(internalResult);
                //Ajout PACCropAspect
                foreach (PACCropAspect item in pACCropAspects)
                {
                    // Null entries are skipped here but are still passed along in the aspect
                    // collection built above.
                    if (item != null)
                    {
                        // A new command is created for each row, with the sync context applied
                        // before execution.
                        using (DataAccessCommand pACCropAspectInsertCommand = session.CreateSqlCommand(pACCropAspectInsertCommandText))
                        {
                            pACCropAspectInsertCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            pACCropAspectInsertCommand.SetParam("@Id", item.PACCropId);
                            pACCropAspectInsertCommand.SetParam("@AspectId", item.Aspect.Id);
                            //utilisation du context de synchro dans la requête
                            SyncSqlQueryService.UseContextInQuery(SyncConcept, pACCropAspectInsertCommand);
                            pACCropAspectInsertCommand.ExecuteNonQuery();
                        }
                    }
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Only the aspects are written. The link rows are left unchanged, and the filter is used
        /// only for the sync null check.
        /// </summary>
        public static BusinessResult UpdatePACCropAspects(PACCropAspectCollection pACCropAspects, FilterBase pACCropAspectFilter)
        {
            ParameterHelper.CheckNullParameter(pACCropAspects, "PACCropAspects");
            SyncSqlQueryService.CheckSyncNullParameter(pACCropAspectFilter.FilterInfoLevels == FilterInfoLevels.OnlyForSynchronizationAspect);

            BusinessResult result = new BusinessResult();
            AspectCollection aspects = new AspectCollection(pACCropAspects.Select(item => item.Aspect));

            //Mise à jour Aspect
            AspectDalService aspectDalService = new AspectDalService(SyncConcept);
            // result is passed in, so any violations are written straight into the value this
            // method returns.
            aspectDalService.UpdateAspects(false, aspects, null, result);

            return result;
        }
    }
}
