/*
 * Reads and writes leaf analyses in SQL Server. Each analysis has a header row in PV.LeafAnalysis
 * and optional per-element rows in PV.LeafAnalysis_AnalysisData, both filtered by the current
 * @DomainId. Loading builds headers with ReadLeafAnalysis; LoadElements then fills each header's
 * element and micronutrient groups in place through an id dictionary, using default units from
 * GetDefaultElementsUnitId where no unit is stored. Saving merges headers before element rows, and
 * the element merge keeps only rows that carry a value, a content class or a non-default unit.
 * Methods that open a DataAccessSession complete it only while the BusinessResult is still
 * successful.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using System.Data.Common;
using System.Runtime;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.Leaf;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using UnitUsages = Lanlavik.PV.Common.List.Unit.UnitUsageKinds;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.List;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List;
using static Lanlavik.PV.Common.DalTools.SqlQueryService;

namespace Lanlavik.PV.Core.Analysis.Leaf
{
    /// <summary>
    /// Stateless helpers; every method takes its connection and BusinessResult from the caller and
    /// reports failures through that result.
    /// </summary>
    public static class LeafAnalysisDalService
    {
        /// <summary>
        /// Returns the matching analyses with their element groups already filled. Header and
        /// element reads share one session, and the session is completed only if both left
        /// businessResult successful.
        /// </summary>
        public static List<LeafAnalysis> LoadLeafAnalysis(LeafAnalysisFilter filter, ConnectBase conn, BusinessResult businessResult)
        {
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, businessResult))
            {
                var query = """

                            SELECT PV.LeafAnalysis.Id,
                                PV.LeafAnalysis.FarmGroupId,
                                PV.LeafAnalysis.LaboratoryId,
                                PV.LeafAnalysis.AnalysisDate as AnalysisDate,
                                PV.LeafAnalysis.CollectDate as CollectDate,
                                PV.LeafAnalysis.Name as Name,
                                PV.LeafAnalysis.Number as Number,
                                PV.LeafAnalysis.Comment as Comment,
                                PV.LeafAnalysis.IsVisible as IsVisible
                            FROM PV.LeafAnalysis
                            """;

                // Parameters are collected alongside the SQL text so each appended condition
                // brings its own table-valued or scalar parameter.
                var sqlQueryParameters = new List<SqlParameter>();

                // The domain condition is always present, so the optional filters below can each
                // start with AND.
                query += " WHERE PV.LeafAnalysis.DomainId = @DomainId";
                sqlQueryParameters.Add(CreateDomainIdParameter());

                // A null Ids list means no id restriction; an empty list still adds the IN clause,
                // which matches no row, so the result is empty.
                if (filter.Ids != null)
                {
                    query += " AND PV.LeafAnalysis.Id IN (SELECT Id FROM @LeafAnalysesIds)";
                    sqlQueryParameters.Add(CreateGuidTableParameter("@LeafAnalysesIds", filter.Ids));
                }

                if (filter.DefaultFilterSettings != null)
                {
                    // Same null-versus-empty rule as Ids: null skips the farm group condition, an
                    // empty list filters out every analysis.
                    if (filter.DefaultFilterSettings.FarmGroupIds != null)
                    {
                        query += " AND PV.LeafAnalysis.FarmGroupId IN (SELECT id FROM @FarmGroupIdList)";
                        sqlQueryParameters.Add(
                            CreateGuidTableParameter("@FarmGroupIdList", filter.DefaultFilterSettings.FarmGroupIds));
                    }

                    // Only an explicit true hides invisible analyses; false leaves visible and
                    // hidden rows alike.
                    if (filter.DefaultFilterSettings?.DisplayOnlyVisibleInList == true)
                    {
                        query += " AND PV.LeafAnalysis.IsVisible = 1 ";
                    }
                }


                // Each reader row becomes one LeafAnalysis whose Elements and Micronutrients are
                // still null at this point.
                var queryResult = ExecuteReader(query, ReadLeafAnalysis, session.Connection, businessResult, sqlQueryParameters);

                // Mutates the objects already in queryResult, so the returned list carries the
                // element data without being rebuilt.
                LoadElements(queryResult, session.Connection, businessResult);


                if(businessResult.IsSuccess)
                {
                    session.Complete();
                }

                return queryResult;
            }
        }

        /// <summary>
        /// Maps one header row; only LaboratoryId may be absent, and the three text columns fall
        /// back to string.Empty.
        /// </summary>
        private static LeafAnalysis ReadLeafAnalysis(DataAccessReaderResult r)
        {
            var item = new LeafAnalysis();

            item.Description = new LeafAnalysisDescription();
            item.Id = r.GetValue<Guid>("Id");
            item.Description.FarmGroupId = r.GetValue<Guid>("FarmGroupId");
            item.Description.LaboratoryId = r.GetNullableValue<Guid>("LaboratoryId");
            item.Description.CollectDate = r.GetValue<DateTime>("CollectDate");
            item.Description.AnalysisDate = r.GetValue<DateTime>("AnalysisDate");
            item.Description.Name = r.GetValue("Name", string.Empty);
            item.Description.Number = r.GetValue("Number", string.Empty);
            item.Description.Comment = r.GetValue("Comment", string.Empty);
            item.Description.IsVisible = r.GetValue<bool>("IsVisible");
            return item;
        }

        /// <summary>
        /// Loads the per-element values for every analysis in the list and writes them into those
        /// same objects through ReadLeafAnalysisData.
        /// </summary>
        private static void LoadElements(List<LeafAnalysis> analysis, ConnectBase conn, BusinessResult br)
        {
            // The CROSS JOIN gives each analysis one row per requested element id even when
            // nothing is stored for it. The LEFT JOIN then leaves Value, UnitId and
            // ElementContentClassId null for those rows. The INNER JOIN drops any element id
            // absent from PV_System.AnalysisData.
            var query = """

                        SELECT
                            la.Id,
                            eids.id as AnalysisDataId,
                            laad.Value as Value,
                            laad.UnitId as UnitId,
                            ad.AnalysisDataKindId as AnalysisDataKindId,
                            laad.ElementContentClassId
                        FROM PV.LeafAnalysis la
                            CROSS JOIN @ElementIds eids
                            LEFT JOIN PV.LeafAnalysis_AnalysisData laad ON la.Id = laad.LeafAnalysisId and la.DomainId = laad.DomainId
                                AND laad.AnalysisDataId = eids.id
                            INNER JOIN PV_System.AnalysisData ad ON ad.Id = eids.Id
                        WHERE la.Id IN (select Id FROM @LeafAnalysisIds)
                            AND la.DomainId = @DomainId
                        ORDER BY la.Id, eids.Id;
                        """;

            
            var sqlQueryParameters = new List<SqlParameter>();
            // Element ids read back; each is either mapped to a field or skipped by the switch in
            // ReadLeafAnalysisData, which sets nothing for 12.
            var analysisData = new List<int> { 8, 9, 10, 11, 12, 13, 24, 27, 28, 29, 30, 31 };
            sqlQueryParameters.Add(
                CreateDomainIdParameter());
            sqlQueryParameters.Add(
                CreateGuidTableParameter("@LeafAnalysisIds", analysis.Select((item) => item.Id)));
            sqlQueryParameters.Add(
                CreateIntTableParameter("@ElementIds", analysisData));
            // Lookup from analysis id to its object so reader rows, which arrive per analysis and
            // element, can be attached in place; ToDictionary throws if the list holds the same Id
            // twice.
            var index = analysis.ToDictionary((item) => item.Id);

            // Resolved once per call and passed to every row, instead of being looked up again for
            // each element.
            var defaultElementsUnitId = GetDefaultElementsUnitId(conn, br);
            // The list ExecuteReader builds is discarded; the effect that matters is the mutation
            // done through index.
            ExecuteReader(
                query,
                r => ReadLeafAnalysisData(r, index, defaultElementsUnitId),
                conn,
                br,
                sqlQueryParameters);
        }


        /// <summary>
        /// Stores one element row on its analysis and returns that analysis, so the reader's result
        /// list holds the same object once per element row.
        /// </summary>
        private static LeafAnalysis ReadLeafAnalysisData(DataAccessReaderResult r, Dictionary<Guid, LeafAnalysis> analysis, List<Tuple<Guid, int>> defaultElementsUnitId)
        {
            var id = r.GetValue<Guid>("Id");
            
            var analysisDataId = r.GetValue<int>("AnalysisDataId");
            var value = GetNullableDecimalFromDataReader(r, "Value");
            // A stored unit wins; otherwise the default paired with id 10 in
            // GetDefaultElementsUnitId is used. That pair uses the parts-per-million unit, and
            // every Elements case takes its unit from here.
            var unitId = r.GetNullableValue<Guid>("UnitId").HasValue? r.GetValue<Guid>("UnitId"): defaultElementsUnitId.First((item)=>item.Item2 == 10).Item1;
            // Same rule for micronutrients, defaulting to the unit paired with id 31, the
            // milligram-per-kilogram one. Only the Micronutrients cases use unitIdM.
            var unitIdM = r.GetNullableValue<Guid>("UnitId").HasValue ? r.GetValue<Guid>("UnitId") : defaultElementsUnitId.First((item) => item.Item2 == 31).Item1;
            var elementContentClassId = r.GetNullableValue<int>("ElementContentClassId");

            // The row's Id always comes from @LeafAnalysisIds, which was built from this
            // dictionary's keys, so the lookup finds it.
            var item = analysis[id];
            // Both groups are created on the first row of each analysis, so an analysis with no
            // stored data still ends up with empty but non-null groups.
            if (item.Elements == null)
            {
                item.Elements = new LeafAnalysisElements();
            }

            if (item.Micronutrients == null)
            {
                item.Micronutrients = new LeafAnalysisMicronutrients();
            }
            // The value, resolved unit and content class go to the field named by the case; for
            // example a row with AnalysisDataId 9, Value 1.8 and no UnitId sets Potassium to 1.8
            // with the parts-per-million default unit.
            switch (analysisDataId)
            {
                case 10:
                    item.Elements.Calcium = value;
                    item.Elements.CalciumUnitId = unitId;
                    item.Elements.CalciumElementClassId = elementContentClassId;
                    break;
                case 11:
                    item.Elements.Magnesium = value;
                    item.Elements.MagnesiumUnitId = unitId;
                    item.Elements.MagnesiumElementClassId = elementContentClassId;
                    break;
                case 8:
                    item.Elements.Phosphorus = value;
                    item.Elements.PhosphorusUnitId = unitId;
                    item.Elements.PhosphorusElementClassId = elementContentClassId;
                    break;
                case 9:
                    item.Elements.Potassium = value;
                    item.Elements.PotassiumUnitId = unitId;
                    item.Elements.PotassiumElementClassId = elementContentClassId;
                    break;
                case 13:
                    item.Elements.Sulfur = value;
                    item.Elements.SulfurUnitId = unitId;
                    item.Elements.SulfurElementClassId = elementContentClassId;
                    break;
                case 24:
                    item.Elements.TotalNitrogen = value;
                    item.Elements.TotalNitrogenUnitId = unitId;
                    item.Elements.TotalNitrogenElementClassId = elementContentClassId;
                    break;
                case 31:
                    item.Micronutrients.Boron = value;
                    item.Micronutrients.BoronUnitId = unitIdM;
                    item.Micronutrients.BoronElementClassId = elementContentClassId;
                    break;
                case 29:
                    item.Micronutrients.Copper = value;
                    item.Micronutrients.CopperUnitId = unitIdM;
                    item.Micronutrients.CopperElementClassId = elementContentClassId;
                    break;
                case 30:
                    item.Micronutrients.Iron = value;
                    item.Micronutrients.IronUnitId = unitIdM;
                    item.Micronutrients.IronElementClassId = elementContentClassId;
                    break;
                case 28:
                    item.Micronutrients.Manganese = value;
                    item.Micronutrients.ManganeseUnitId = unitIdM;
                    item.Micronutrients.ManganeseElementClassId = elementContentClassId;
                    break;
                case 27:
                    item.Micronutrients.Zinc = value;
                    item.Micronutrients.ZincUnitId = unitIdM;
                    item.Micronutrients.ZincElementClassId = elementContentClassId;
                    break;
                
                // These ids are accepted without changing the analysis.
                case 12:
                    break;
                case 25:
                    break;
                case 26:
                    break;
            }

            return item;
        }


        /// <summary>
        /// Lightweight lookup list with no element data. It runs directly on conn without its own
        /// session and applies no session completion.
        /// </summary>
        public static List<LookupLeafAnalysis> Load(LookupLeafAnalysisFilter filter, ConnectBase conn, BusinessResult br)
        {
            var query = """

                        SELECT
                            PV.LeafAnalysis.Id,
                            PV.LeafAnalysis.FarmGroupId,
                            PV.LeafAnalysis.LaboratoryId,
                            PV.LeafAnalysis.AnalysisDate,
                            PV.LeafAnalysis.CollectDate,
                            PV.LeafAnalysis.Name,
                            PV.LeafAnalysis.Number,
                            PV.LeafAnalysis.IsVisible
                        FROM PV.LeafAnalysis
                        """;

            var sqlQueryParameters = new List<SqlParameter>();

            // The lookup query has no WHERE clause yet, so this line opens it with the domain
            // condition.
            query += "\r\nWHERE PV.LeafAnalysis.DomainId = @DomainId";
            sqlQueryParameters.Add(
                CreateDomainIdParameter());

            if (filter.Ids != null)
            {
                query += "\r\n    AND PV.LeafAnalysis.Id IN (SELECT Id FROM @Ids)";
                sqlQueryParameters.Add(
                    CreateGuidTableParameter("@Ids", filter.Ids));
            }

            if (filter.FarmGroupIds != null)
            {
                query += "\r\n    AND PV.LeafAnalysis.FarmGroupId IN (SELECT id FROM @FarmGroupIds)";
                sqlQueryParameters.Add(
                    CreateGuidTableParameter("@FarmGroupIds", filter.FarmGroupIds));
            }

            // ShowVisible false keeps only hidden rows and ShowHidden false keeps only visible
            // ones; with both false the two conditions contradict and no row is returned.
            if (!filter.ShowVisible)
            {
                query += "\r\n    AND PV.LeafAnalysis.IsVisible = 0";
            }

            if (!filter.ShowHidden)
            {
                query += "\r\n    AND PV.LeafAnalysis.IsVisible = 1";
            }
            // Matches against Name only, using the collation returned by GetCollate. The pattern
            // comes from CreateContainsStringParameter, and the text is passed as a parameter
            // rather than spliced into the SQL.
            if (filter.FilterValue != null)
            {
                query += FormattableString.Invariant($" \r\n    AND (PV.LeafAnalysis.Name LIKE @FilterValue {GetCollate()})");
                sqlQueryParameters.Add(CreateContainsStringParameter("@FilterValue", filter.FilterValue));
            }

            return ExecuteReader(query, ReadLookupLeafAnalysis, conn, br, sqlQueryParameters);
        }

        
        /// <summary>
        /// Same mapping as ReadLeafAnalysis minus Comment, which the lookup query does not select.
        /// </summary>
        private static LookupLeafAnalysis ReadLookupLeafAnalysis(DataAccessReaderResult r)
        {
            return new LookupLeafAnalysis
            {
                Id = r.GetValue<Guid>("Id"),
                FarmGroupId = r.GetValue<Guid>("FarmGroupId"),
                LaboratoryId = r.GetNullableValue<Guid>("LaboratoryId"),
                CollectDate = r.GetValue<DateTime>("CollectDate"),
                AnalysisDate = r.GetValue<DateTime>("AnalysisDate"),
                Name = r.GetValue("Name", string.Empty),
                Number = r.GetValue("Number", string.Empty),
                IsVisible = r.GetValue<bool>("IsVisible"),
            };
        }


        /// <summary>
        /// Analyses still referenced elsewhere are not removed: each gets a UsingError violation
        /// and is set invisible. The others lose their element rows and then their header, all in
        /// one session.
        /// </summary>
        public static void Delete(IEnumerable<Guid> ids, Lanlavik.Progiciel.Data.Connect conn, BusinessResult br)
        {
            // A null id list is rejected before any session is opened.
            ParameterHelper.CheckNullParameter(ids, nameof(ids));
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            {
                // Runs inside the session so the usage check and the deletes below see the same
                // connection.
                var usedAnalysisIds = LeafAnalysisRuleService.CheckLeafAnalyzesUsed(ids, session.Connection, br);
                foreach (var usedAnalysisId in usedAnalysisIds)
                {
                    // Violations are keyed by a throwaway LeafAnalysis carrying only the id, so
                    // callers can tell which requested ids were hidden rather than deleted.
                    br.EntitiesRef[new LeafAnalysis() {Id = usedAnalysisId}].Violations.Add(
                        Lanlavik.Data.BusinessErrorKindsPV.EntityRef.UsingError
                        , default(BusinessViolationLevel));
                }

                // Lazy filter; it is enumerated again for each consumer below, and both see the
                // same ids because usedAnalysisIds does not change.
                var unUsedFromIds = ids.Where((item)=>!usedAnalysisIds.Contains(item));
                // Element rows are removed before their headers, so no element row is left
                // pointing at a deleted analysis.
                DeleteAnalysisData(unUsedFromIds, session.Connection, br);

                // Two statements in one batch: unused analyses are deleted and used ones are
                // hidden. The ids in the request are split between the two.
                var query = """

                            DELETE LA FROM PV.LeafAnalysis LA WHERE LA.DomainId = @DomainId AND LA.Id IN (SELECT Id FROM @unUsedAnalysisIds)

                            UPDATE PV.LeafAnalysis SET IsVisible = 0 WHERE Id IN (SELECT Id FROM @usedAnalysisIds) and DomainId = @DomainId
                            """;

                var sqlQueryParameters = new List<SqlParameter>();
                sqlQueryParameters.Add(
                    CreateDomainIdParameter());
                sqlQueryParameters.Add(
                    CreateGuidTableParameter("@unUsedAnalysisIds", unUsedFromIds));
                sqlQueryParameters.Add(
                    CreateGuidTableParameter("@usedAnalysisIds", usedAnalysisIds));

                ExecuteNonQuery(query, session.Connection, br, (SyncConcept?)null,
                    sqlQueryParameters);
                // Completes only on success, so a failed check, delete or update in this batch
                // leaves the session uncompleted.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }


        /// <summary>
        /// Removes stored element rows for the given analyses in the current domain.
        /// </summary>
        private static void DeleteAnalysisData(IEnumerable<Guid> ids, ConnectBase conn, BusinessResult br)
        {
            var query = """

                        DELETE LAD
                        FROM PV.LeafAnalysis_AnalysisData LAD
                        WHERE LAD.DomainId = @DomainId
                        """;

            var sqlQueryParameters = new List<SqlParameter>();
            sqlQueryParameters.Add(
                CreateDomainIdParameter());

            // With ids null the IN condition is not added and every element row of the domain is
            // deleted; Delete always passes a non-null sequence.
            if (ids != null)
            {
                query += "\r\n    AND LAD.LeafAnalysisId IN (SELECT Id FROM @Ids)";
                sqlQueryParameters.Add(
                    CreateGuidTableParameter("@Ids", ids));
            }

            ExecuteNonQuery(query, conn, br, (SyncConcept?)null, sqlQueryParameters);
        }


        /// <summary>
        /// Saves headers, then element rows, in one session whose exception handler is the
        /// leaf-analysis specific one.
        /// </summary>
        public static void AddOrUpdate(IList<LeafAnalysis> analysis, ConnectBase conn, BusinessResult br)
        {
            using (var session = new DataAccessSession<SqlDataExceptionHandlerLeafAnalysis>(conn, br))
            {
                AddOrUpdateLeafAnalysis(analysis, session.Connection, br);
                // Returns without completing the session, so element rows are never written after
                // a failed header merge.
                if (!br.IsSuccess)
                {
                    return;
                }
                // Runs after the headers are in place, so element rows are merged only for
                // analyses that now exist.
                AddOrUpdateLeafAnalysisData(analysis, session.Connection, br);

                if(br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }


        /// <summary>
        /// Upserts the headers in a single MERGE fed by a table-valued parameter built from the
        /// list.
        /// </summary>
        private static void AddOrUpdateLeafAnalysis(
            IList<LeafAnalysis> analysis,
            ConnectBase conn,
            BusinessResult br
        )
        {
            // An Id that is unknown in the domain is inserted; a known Id has every editable
            // column overwritten, including IsVisible. Rows not in @leafAnalysis are left alone.
            var query = """

                        MERGE INTO PV.LeafAnalysis AS LA
                        USING
                        (
                            SELECT Id, FarmGroupId, LaboratoryId, AnalysisDate, CollectDate, Name, Number, Comment, IsVisible
                            FROM @leafAnalysis
                        ) AS SRC
                        ON LA.DomainId = @DomainId
                           AND LA.Id = SRC.Id
                        WHEN NOT MATCHED THEN 
                            INSERT (DomainId, Id, FarmGroupId, LaboratoryId, AnalysisDate, CollectDate, Name, Number, Comment, IsVisible)
                            VALUES (@DomainId, SRC.Id, SRC.FarmGroupId, SRC.LaboratoryId, SRC.AnalysisDate, SRC.CollectDate, SRC.Name, SRC.Number, SRC.Comment, SRC.IsVisible)
                        WHEN MATCHED THEN 
                            UPDATE SET
                                FarmGroupId = SRC.FarmGroupId,
                                LaboratoryId = SRC.LaboratoryId,
                                AnalysisDate = SRC.AnalysisDate,
                                CollectDate = SRC.CollectDate,
                                Name = SRC.Name,
                                Number = SRC.Number,
                                Comment = SRC.Comment,
                                IsVisible = SRC.IsVisible;
                        """;
            // Opens a nested session on the connection it was given and completes it independently
            // when br is still successful.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerLeafAnalysis>(conn, br))
            {
                using(var cmd = session.CreateSqlCommand(query))
                {
                    using (var leafAnalysisTable = LeafAnalysisTable.Create())
                    {
                        LeafAnalysisTable.Insert(leafAnalysisTable, analysis);
                        cmd.Parameters.Add(CreateDataTableParameter("@leafAnalysis", "PV.LeafAnalysisTableType", leafAnalysisTable));
                        cmd.Parameters.Add(CreateDomainIdParameter());
                        // Gives the session's exception handler the batch being written, before
                        // the command runs.
                        session.ExceptionHandler.Items = analysis;
                        cmd.ExecuteNonQuery();
                        if(br.IsSuccess)
                        {
                            session.Complete();
                        }
                    }
                }
            }
        }
        
        
        /// <summary>
        /// Upserts or removes element rows so the table holds a row only for elements that carry
        /// information beyond the defaults.
        /// </summary>
        private static void AddOrUpdateLeafAnalysisData(
            IList<LeafAnalysis> analysis,
            ConnectBase conn,
            BusinessResult br
        )
        {
            // @leafAnalysisData is a PV.LeafAnalysisDataTableType with the following columns:
            // LeafAnalysisId, AnalysisDataId, UnitId, Value, ElementContentClassId
            // @analysisData is a nList with the following columns:
            // Value1 -> DefaultUnitId, Value2 -> AnalysisDataId
            const string query =
                """

                MERGE INTO PV.LeafAnalysis_AnalysisData DST
                USING (
                    SELECT LeafAnalysisId,
                           AnalysisDataId,
                           UnitId,
                           Value,
                           ElementContentClassId,
                           IIF(UnitId = AD.Value1, 0, 1) AS DefaultUnitChanged,
                           IIF(Value IS NULL, 0, 1) AS HasValue,
                           IIF(ElementContentClassId IS NULL, 0, 1) AS HasElementContentClass
                    FROM @leafAnalysisData
                    LEFT JOIN @analysisData AS AD ON AD.Value2 = AnalysisDataId
                ) AS SRC
                ON DST.DomainId = @DomainId
                   AND DST.LeafAnalysisId = SRC.LeafAnalysisId
                   AND DST.AnalysisDataId = SRC.AnalysisDataId
                WHEN NOT MATCHED AND (SRC.HasValue = 1 OR SRC.DefaultUnitChanged = 1 OR SRC.HasElementContentClass = 1) THEN
                    INSERT (DomainId, LeafAnalysisId, AnalysisDataId, UnitId, Value, ElementContentClassId)
                    VALUES (@DomainId, SRC.LeafAnalysisId, SRC.AnalysisDataId, SRC.UnitId, SRC.Value, SRC.ElementContentClassId)
                WHEN MATCHED AND (SRC.HasValue = 1 OR SRC.DefaultUnitChanged = 1 OR SRC.HasElementContentClass = 1) THEN
                    UPDATE SET UnitId = SRC.UnitId,
                               Value = SRC.Value,
                               ElementContentClassId = SRC.ElementContentClassId
                WHEN MATCHED AND (SRC.HasValue = 0 AND SRC.DefaultUnitChanged = 0 AND SRC.HasElementContentClass = 0) THEN
                    DELETE;

                """;

            // One table-valued parameter carries the element rows of every analysis in the batch.
            using (var leafAnalysisData = LeafAnalysisDataTable.Create())
            {
                foreach (var item in analysis)
                {
                    // Rows are produced from each analysis's Elements and Micronutrients groups by
                    // LeafAnalysisDataTable.Insert.
                    LeafAnalysisDataTable.Insert(leafAnalysisData, item.Id, item.Elements, item.Micronutrients);
                }

                // Supplies the unit and id pairs the MERGE compares against to decide whether a
                // row's unit differs from the default.
                var defaultElementsUnitId = GetDefaultElementsUnitId(conn, br);

                // Worked case: a row with no value, no content class and the default unit scores 0
                // on all three flags. It is not inserted, and an existing stored row is deleted. A
                // row with a value, another unit or a class is inserted or updated. An element id
                // missing from @analysisData gets a null Value1, so its unit counts as changed.
                ExecuteNonQuery(query, conn, br
                    , CreateDataTableParameter("@leafAnalysisData", "PV.LeafAnalysisDataTableType", leafAnalysisData)
                    , CreateGuidTableParameter("@LeafAnalysisId", analysis.Select(item => item.Id))
                    , CreateNListParameter("@analysisData", defaultElementsUnitId)
                    , CreateDomainIdParameter());
            }
        }

        
        /// <summary>
        /// Returns (unit id, analysis data id) pairs: a parts-per-million unit for the element ids
        /// and a milligram-per-kilogram unit for the micronutrient ids.
        /// </summary>
        private static List<Tuple<Guid, int>> GetDefaultElementsUnitId(ConnectBase conn, BusinessResult br)
        {
            var filter = new LookupUnitFilter {LoadingLevel = LoadingLevel.DetailsLevel};
            // Errors from the unit load come back in a separate result and are merged into br
            // below.
            var list = new LoadListService().LoadUnits(filter, conn as Lanlavik.Progiciel.Data.Connect, out var businessResult);
            // Keeps referential units only, and then only those whose usage flags include the
            // short-analysis area module.
            list.RemoveAll((item)=>!item.IsReferential);
            list.RemoveAll((item) => (item.UnitUsages & UnitUsages.UsableInShortAnalysisAreaModule) != UnitUsages.UsableInShortAnalysisAreaModule);
            br.Merge(businessResult);
            // First throws if no filtered unit has these kind and conversion values, so every
            // caller depends on both units being present.
            var defaultUnitIdMilligramPerKilogram = list.First((item) => item.UnitKinds == UnitKinds.MilligramPerKilogram && item.Conversion == 1M).Id;
            var defaultUnitIdPartsPerMillion = list.First((item) => item.UnitKinds == UnitKinds.PartsPerMillion && item.Conversion == 10000M).Id;
            // The pairs cover the same ids as the switches in ReadLeafAnalysisData. Id 10 and id
            // 31 serve as the fallback keys used elsewhere.
            var defaultElementsUnitId = new List<Tuple<Guid, int>>
            {
                Tuple.Create(defaultUnitIdPartsPerMillion,10),//Calcium
                Tuple.Create(defaultUnitIdPartsPerMillion,11),//Magnesium
                Tuple.Create(defaultUnitIdPartsPerMillion,8),//Phosphorus
                Tuple.Create(defaultUnitIdPartsPerMillion,9),//Potassium
                Tuple.Create(defaultUnitIdPartsPerMillion, 13),//Sulfur
                Tuple.Create(defaultUnitIdPartsPerMillion,24),//TotalNitrogen

                Tuple.Create(defaultUnitIdMilligramPerKilogram,31),//Boron
                Tuple.Create(defaultUnitIdMilligramPerKilogram,29),//Copper
                Tuple.Create(defaultUnitIdMilligramPerKilogram,30),//Iron
                Tuple.Create(defaultUnitIdMilligramPerKilogram,28),//Manganese
                Tuple.Create(defaultUnitIdMilligramPerKilogram,27)//Zinc
            };
            return defaultElementsUnitId;
        }

        /// <summary>
        /// Returns the name, min and max range and a default unit for each listed element id, in
        /// one completed session.
        /// </summary>
        public static List<AnalysisData> LoadAnalysisDatas(ConnectBase connect, BusinessResult businessResult)
        {
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // Ranges are read for the listed element ids only, in the system domain from
                // CreateLanlavikDomainIdParameter, not the current one.
                var analysisDataSqlQuery = FormattableString.Invariant($"""

                      SELECT AD.Id as AnalysisDataId,
                          {GetResourceString()},
                          AD.NameResourceId as NameResourceId,
                          AD.MinValue as MinValue,
                          AD.MaxValue as MaxValue
                      FROM PV_System.AnalysisData AD
                      INNER JOIN @ElementsIds AS eids ON AD.Id = eids.id
                      WHERE AD.DomainId = @DomainId;
                      """);
                // Enum values are boxed into a list and cast back to int for the table parameter;
                // ids with no row in PV_System.AnalysisData are simply missing from the result.
                var analysisDataIds = new List<object>
                {
                    ElementsAnalysisDatas.Phosphorus,
                    ElementsAnalysisDatas.Potassium,
                    ElementsAnalysisDatas.Calcium,
                    ElementsAnalysisDatas.Magnesium,
                    ElementsAnalysisDatas.Boron,
                    ElementsAnalysisDatas.Sulfur,
                    ElementsAnalysisDatas.TotalNitrogen,
                    MicronutrientsAnalysisDatas.Boron,
                    MicronutrientsAnalysisDatas.Copper,
                    MicronutrientsAnalysisDatas.Iron,
                    MicronutrientsAnalysisDatas.Manganese,
                    MicronutrientsAnalysisDatas.Zinc
                };

                var sqlQueryParameters = new List<SqlParameter>();
                sqlQueryParameters.Add(CreateLanlavikDomainIdParameter());
                sqlQueryParameters.Add(CreateIntTableParameter("@ElementsIds",
                    analysisDataIds.Select(item => (int)item)));

                // Loaded before the query and shared by every row, so each row's default unit
                // comes from the same unit lookup.
                var defaultElementsUnitId = GetDefaultElementsUnitId(session.Connection, businessResult);

                // GetResourceString supplies the column ReadAnalysisData reads as Name.
                var analysisDatas = ExecuteReader(analysisDataSqlQuery, r => ReadAnalysisData(r, defaultElementsUnitId),
                    session.Connection, businessResult,
                    sqlQueryParameters);
                if(businessResult.IsSuccess)
                {
                    session.Complete();
                }
                return analysisDatas;
            }
        }

        /// <summary>
        /// Builds one AnalysisData and picks its default unit from the shared pairs.
        /// </summary>
        private static AnalysisData ReadAnalysisData(DataAccessReaderResult r, List<Tuple<Guid, int>> defaultElementsUnitId)
        {
            // The unit paired with id 10 is the parts-per-million one and the unit paired with id
            // 31 is the milligram-per-kilogram one. The two local names are used exactly as the
            // switch below assigns them.
            var defaultUnitIdMilligramPerKilogram = defaultElementsUnitId.First((item) => item.Item2 == 10).Item1;
            var defaultUnitIdPartsPerMillion = defaultElementsUnitId.First((item) => item.Item2 == 31).Item1;
            var data = new AnalysisData
            {
                Id = GetIntFromDataReader(r, "AnalysisDataId"),
                Name = GetStringFromDataReader(r, "Name"),
                MinValue = GetDecimalFromDataReader(r, "MinValue"),
                MaxValue = GetDecimalFromDataReader(r, "MaxValue")
            };
            // Ids in the Elements group take the unit from the id 10 pair and ids in the
            // Micronutrients group take the unit from the id 31 pair. Any other id keeps
            // DefaultUnitId at its default value.
            switch (data.Id)
            {
                case (int)ElementsAnalysisDatas.Phosphorus:
                case (int)ElementsAnalysisDatas.Potassium:
                case (int)ElementsAnalysisDatas.Calcium:
                case (int)ElementsAnalysisDatas.Magnesium:
                case (int)ElementsAnalysisDatas.Sulfur:
                case (int)ElementsAnalysisDatas.TotalNitrogen:
                    data.DefaultUnitId = defaultUnitIdMilligramPerKilogram;
                    break;
                case (int)MicronutrientsAnalysisDatas.Manganese:
                case (int)MicronutrientsAnalysisDatas.Zinc:
                case (int)MicronutrientsAnalysisDatas.Copper:
                case (int)MicronutrientsAnalysisDatas.Iron:
                case (int)MicronutrientsAnalysisDatas.Boron:
                    data.DefaultUnitId = defaultUnitIdPartsPerMillion;
                    break;
            }

            // MinValue and MaxValue are read as non-nullable decimals by GetDecimalFromDataReader.
            return data;
        }
    }
}
