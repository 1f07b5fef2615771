/*
 * Reads domain-scoped reference lists (good practices, fertilizer application methods,
 * phenological stages, treatment origins, effluent treatments and harvest finalities) from
 * PV_System tables into lookup objects. Each public loader calls a private static builder that
 * starts from a SELECT filtered on @DomainId and appends optional clauses from the filter. The
 * loader then adds the matching parameters, reads every row inside a DataAccessSession and
 * completes the session only on success. Connect must be set before any loader runs. Every loader
 * except the effluent one records errors in the shared BR, while the effluent loader returns its
 * own result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action.Cuaderno;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Core.Action.Cuaderno
{
    public class LoadActionCuadernoListDal
    {
        /// <summary>
        /// Business result shared by every loader except LoadLookupEffluentTreatments; each session
        /// writes its errors here, and the loaders check IsSuccess before completing. Callers can
        /// swap it through BR to collect outcomes in their own object.
        /// </summary>
        private BusinessResult _br = new BusinessResult();
        public BusinessResult BR { get { return _br; } set
        {
            _br = value;
        } }
        /// <summary>
        /// Connection handed to every DataAccessSession; nothing here checks it, so it must be
        /// assigned before a loader is called.
        /// </summary>
        public Connect Connect { get; set; }

        /// <summary>
        /// Builds the good-practice SELECT. The Ids clause is added only when ids are present and
        /// LoadingLevel is WithReferenceAndIds, and the kind clause only when a kind other than
        /// None is set. A null filter yields the bare domain query, which returns every good
        /// practice of the domain.
        /// </summary>
        private static string LoadLookupGoodPracticeQuery(LookupGoodPracticeFilter filter)
        {
            var sb = new StringBuilder();
            sb.AppendLine(@"
            SELECT 
                Id,
                ShortName,
                GoodPracticeKindId
            FROM 
                PV_System.GoodPractice LIST
            WHERE 
                LIST.DomainId = @DomainId");
            
            if (filter != null)
            {
                // Both conditions are needed: ids with any other loading level, or
                // WithReferenceAndIds with no ids, leave the list unrestricted by id.
                if (filter.IdsToLoad?.Count > 0 && filter.LoadingLevel == LoadingLevel.WithReferenceAndIds)
                {
                    sb.AppendLine("AND LIST.Id IN (SELECT Id FROM @Ids)");
                }
            }

            if (filter != null)
            {
                // None means no kind restriction. This test must stay in step with the one in
                // LoadLookupGoodPractices that adds @GoodPracticeKindId, or the query would name a
                // parameter that is never supplied.
                if (filter.GoodPracticeKind != GoodPracticeKind.None)
                {
                    sb.AppendLine("AND LIST.GoodPracticeKindId = @GoodPracticeKindId");
                }
            }
            
            return sb.ToString();
        }
        
        /// <summary>
        /// Runs the good-practice query and maps each row to a LookupGoodPractice; returns an empty
        /// list when no row matches.
        /// </summary>
        public List<LookupGoodPractice> LoadLookupGoodPractices(LookupGoodPracticeFilter filter)
        {
            var lst = new List<LookupGoodPractice>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<LookupGoodPractice>>(Connect, BR))
            {
                using (var cmd = session.CreateSqlCommand(LoadLookupGoodPracticeQuery(filter)))
                {
                    // Supplies @DomainId for the DomainId filter that every variant of the query
                    // contains.
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                    // Ids are sent as an int table although rows are read with a short Id, so each
                    // id is cast to int to fill it.
                    if (filter?.IdsToLoad?.Count > 0)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@Ids", filter.IdsToLoad.Select(item => (int)item)));
                    }

                    if (filter != null)
                    {
                        if (filter.GoodPracticeKind != GoodPracticeKind.None)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@GoodPracticeKindId",
                                (short)filter.GoodPracticeKind));
                        }
                    }
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var item = new LookupGoodPractice();
                            item.Id = reader.GetValue<short>("Id");
                            item.ShortName = reader.GetStringValue("ShortName");
                            // The stored smallint kind id is cast straight to the enum, so a
                            // database value with no matching GoodPracticeKind member still yields
                            // an enum value carrying that number.
                            item.GoodPracticeKind = (GoodPracticeKind) reader.GetValue<short>("GoodPracticeKindId");
                            lst.Add(item);
                        }
                    }
                }

                // Complete is called only when no error was recorded, so a failed read leaves the
                // session uncompleted when the using block disposes it.
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            return lst;
        }

        /// <summary>
        /// Same shape as the good-practice builder without a kind filter: the domain restriction
        /// always applies, and the Ids restriction only for WithReferenceAndIds with at least one
        /// id. There is no ORDER BY, so rows come in no defined order.
        /// </summary>
        private static string LoadLookupFertilizerApplicationMethodQuery(LookupFertilizerApplicationMethodFilter filter)
        {
            var sb = new StringBuilder();
            sb.AppendLine(@"
            SELECT 
                Id,
                Name
            FROM 
                PV_System.FertilizerApplicationMethod LIST
            WHERE 
                LIST.DomainId = @DomainId");

            if (filter != null)
            {
                if (filter.IdsToLoad?.Count > 0 && filter.LoadingLevel == LoadingLevel.WithReferenceAndIds)
                {
                    sb.AppendLine("AND LIST.Id IN (SELECT Id FROM @Ids)");
                }
            }
            
            return sb.ToString();
        }
        
        /// <summary>
        /// Loads fertilizer application methods into Id/Name items, following the same parameter
        /// and completion steps as LoadLookupGoodPractices.
        /// </summary>
        public List<LookupFertilizerApplicationMethod> LoadLookupFertilizerApplicationMethods(LookupFertilizerApplicationMethodFilter filter)
        {
            var lst = new List<LookupFertilizerApplicationMethod>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<LookupGoodPractice>>(Connect, BR))
            {
                using (var cmd = session.CreateSqlCommand(LoadLookupFertilizerApplicationMethodQuery(filter)))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                    if (filter?.IdsToLoad?.Count > 0)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@Ids", filter.IdsToLoad.Select(item => (int)item)));
                    }

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var item = new LookupFertilizerApplicationMethod();
                            item.Id = reader.GetValue<short>("Id");
                            item.Name = reader.GetStringValue("Name");
                            lst.Add(item);
                        }
                    }
                }

                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            return lst;
        }
        
        /// <summary>
        /// Loads phenological stages in the order set by LoadLookupPhenologicalStagesQuery. The
        /// list is returned from inside the session block, so the session is disposed after
        /// Complete has run.
        /// </summary>
        public List<LookupPhenologicalStage> LoadLookupPhenologicalStages(LookupPhenologicalStageFilter filter)
        {
            var lst = new List<LookupPhenologicalStage>();
            
            using (var session = new DataAccessSession<SqlDataExceptionHandler<LookupPhenologicalStage>>(Connect, BR))
            {
                using (var cmd = session.CreateSqlCommand(LoadLookupPhenologicalStagesQuery(filter)))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                    if (filter?.IdsToLoad?.Count > 0)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@Ids", filter.IdsToLoad.Select(item => (int)item)));
                    }

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var item = new LookupPhenologicalStage();
                            item.Id = reader.GetValue<short>("Id");
                            item.Name = reader.GetStringValue("Name");
                            lst.Add(item);
                        }
                    }
                }

                if (BR.IsSuccess)
                {
                    session.Complete();
                }

                return lst;
            }
        }
        
        /// <summary>
        /// Same filter rules as the other builders, plus an ORDER BY on the numeric value of
        /// SIEXCode.
        /// </summary>
        private static string LoadLookupPhenologicalStagesQuery(LookupPhenologicalStageFilter filter)
        {
            var query = new StringBuilder();
            query.AppendLine(@"
            SELECT Id,
                Name
            FROM PV_System.PhenologicalStage ps
            WHERE ps.DomainId = @DomainId");

            if (filter != null)
            {
                if (filter.IdsToLoad?.Count > 0 && filter.LoadingLevel == LoadingLevel.WithReferenceAndIds)
                {
                    query.AppendLine("AND ps.Id IN (SELECT Id FROM @Ids)");
                }
            }

            // Converting to smallint sorts codes numerically, e.g. '2' before '10', where text
            // ordering would put '10' first. A SIEXCode that cannot convert makes the whole query
            // fail.
            query.AppendLine("ORDER BY CONVERT(smallint, ps.SIEXCode) ASC");
            return query.ToString();
        }

        /// <summary>
        /// Loads treatment origins as Id/Name items sorted by SIEXCode as stored, with the same
        /// parameter and BR handling as the other loaders.
        /// </summary>
        public List<LookupTreatmentOrigin> LoadLookupTreatmentOrigins(LookupTreatmentOriginFilter filter)
        {
            var lst = new List<LookupTreatmentOrigin>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<LookupTreatmentOrigin>>(Connect, BR))
            {
                using (var cmd = session.CreateSqlCommand(LoadLookupTreatmentOriginsQuery(filter)))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                    if (filter?.IdsToLoad?.Count > 0)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@Ids", filter.IdsToLoad.Select(item => (int)item)));
                    }

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var item = new LookupTreatmentOrigin();
                            item.Id = reader.GetValue<short>("Id");
                            item.Name = reader.GetStringValue("Name");
                            lst.Add(item);
                        }
                    }
                }

                if (BR.IsSuccess)
                {
                    session.Complete();
                }

                return lst;
            }
        }
        
        /// <summary>
        /// Unlike the other loaders, this one reports through a fresh BusinessResult whose Value
        /// holds the list, so BR is neither read nor changed. Callers check the returned IsSuccess.
        /// </summary>
        public BusinessResult<List<LookupEffluentTreatment>> LoadLookupEffluentTreatments(LookupEffluentTreatmentFilter filter)
        {
            var result = new BusinessResult<List<LookupEffluentTreatment>> { Value = new List<LookupEffluentTreatment>() };

            using (var session = new DataAccessSession<SqlDataExceptionHandler<LookupEffluentTreatment>>(Connect, result))
            {
                using (var cmd = session.CreateSqlCommand(LoadLookupEffluentTreatmentsQuery(filter)))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                    // Here @Ids is added under exactly the same condition the builder uses for the
                    // IN clause.
                    if (filter != null)
                    {
                        if (filter.IdsToLoad?.Count > 0 && filter.LoadingLevel == LoadingLevel.WithReferenceAndIds)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@Ids", filter.IdsToLoad.Select(item => (int)item)));
                        }
                    }

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var item = new LookupEffluentTreatment
                            {
                                Id = reader.GetValue<short>("Id"),
                                Name = reader.GetStringValue("Name")
                            };
                            result.Value.Add(item);
                        }
                    }
                }

                // Completion depends on the local result, not on BR.
                if (result.IsSuccess)
                {
                    session.Complete();
                }

                return result;
            }
        }

        /// <summary>
        /// Builds the effluent treatment query with the same domain and Ids rules as the others and
        /// no ordering.
        /// </summary>
        private static string LoadLookupEffluentTreatmentsQuery(LookupEffluentTreatmentFilter filter)
        {
            var query = new StringBuilder();
            query.AppendLine(@"
            SELECT 
                Id,
                Name
            FROM 
                PV_System.EffluentTreatment ET
            WHERE 
                ET.DomainId = @DomainId");

            if (filter != null)
            {
                if (filter.IdsToLoad?.Count > 0 && filter.LoadingLevel == LoadingLevel.WithReferenceAndIds)
                {
                    query.AppendLine("AND ET.Id IN (SELECT Id FROM @Ids)");
                }
            }

            return query.ToString();
        }
        
        private static string LoadLookupTreatmentOriginsQuery(LookupTreatmentOriginFilter filter)
        {
            var query = new StringBuilder();
            query.AppendLine(@"
            SELECT 
                Id,
                Name
            FROM 
                PV_System.TreatmentOrigin tto
            WHERE 
                tto.DomainId = @DomainId");

            if (filter != null)
            {
                if (filter.IdsToLoad?.Count > 0 && filter.LoadingLevel == LoadingLevel.WithReferenceAndIds)
                {
                    query.AppendLine("AND tto.Id IN (SELECT Id FROM @Ids)");
                }
            }

            query.AppendLine("ORDER BY tto.SIEXCode ASC");
            return query.ToString();
        }
        
        /// <summary>
        /// Unlike the other builders, this one dereferences filter without a null check, so a null
        /// filter throws here. At WithReferenceAndIds the IN clause is added even when no ids are
        /// given, and rows are ordered by Id.
        /// </summary>
        private static string LoadLookupHarvestFinalityQuery(LookupHarvestFinalityFilter filter)
        {
            var query = new StringBuilder();
            query.AppendLine(@"
            SELECT 
                HF.Id,
                HF.Name,
                HF.Code
            FROM 
                PV_System.HarvestFinality HF
            WHERE 
                HF.DomainId = @DomainId");
            if (filter.LoadingLevel == LoadingLevel.WithReferenceAndIds)
            {
                query.AppendLine("AND HF.Id IN (SELECT Id FROM @Ids)");
            }
            query.AppendLine("ORDER BY HF.Id");

            return query.ToString();
        }

        /// <summary>
        /// Requires a non-null filter, because both LoadLookupHarvestFinalityQuery and the
        /// LoadingLevel test read it. Returns Id, Name and Code for each harvest finality.
        /// </summary>
        public List<LookupHarvestFinality> LoadLookupHarvestFinalities(LookupHarvestFinalityFilter filter)
        {
            var lst = new List<LookupHarvestFinality>();
            
            using (var session = new DataAccessSession<SqlDataExceptionHandler<LookupGoodPractice>>(Connect, BR))
            {
                using (var cmd = session.CreateSqlCommand(LoadLookupHarvestFinalityQuery(filter)))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                    if (filter.LoadingLevel == LoadingLevel.WithReferenceAndIds)
                    {
                        // The parameter must exist whenever the builder wrote the IN clause, so a
                        // null IdsToLoad is replaced by a one-element list holding -1. An empty
                        // list passes an empty table, and IN over an empty table matches no row.
                        cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@Ids", filter.IdsToLoad == null? new List<int> { -1 } : filter.IdsToLoad.Select(item => (int)item)));
                    }

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var item = new LookupHarvestFinality();
                            item.Id = reader.GetValue<short>("Id");
                            item.Name = reader.GetStringValue("Name");
                            item.Code = reader.GetStringValue("Code");
                            lst.Add(item);
                        }
                    }
                }

                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            return lst;
        }
    }
}
