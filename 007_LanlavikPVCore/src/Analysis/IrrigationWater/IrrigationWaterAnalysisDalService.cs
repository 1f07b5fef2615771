/*
 * Reads, saves and removes irrigation water analyses in the PV schema, always restricted to the
 * current domain. Loading runs in two passes: a header query fills the description of each
 * analysis, then a second query adds its element measurements to those same objects, with a
 * default unit wherever no value is stored. Saving merges the headers first and then the element
 * rows, which are inserted, updated or deleted depending on whether a value is present. Deleting
 * hides analyses that are still in use and removes the rest, together with their element rows.
 * Each public entry point except the lookup load opens a session and completes it only when the
 * business result is still a success.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.IrrigationWater;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using UnitUsages = Lanlavik.PV.Common.List.Unit.UnitUsageKinds;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.List;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Core.Analysis.IrrigationWater
{
    /// <summary>
    /// Service permettant d'accéder aux données depuis la source.
    /// </summary>
    public static class IrrigationWaterAnalysisDalService
    {

        #region Load

        /// <summary>
        /// Returns the analyses matching the filter, with their elements filled. A null Ids or
        /// FarmGroupIds adds no condition, while a non-null but empty list makes the IN clause
        /// match nothing, so no rows come back. A null DefaultFilterSettings behaves as if
        /// visibility filtering were off. LoadElements runs on the same session connection before
        /// the session is completed, so headers and elements are read in one unit of work.
        /// </summary>
        public static List<IrrigationWaterAnalysis> LoadIrrigationWaterAnalysis(IrrigationWaterAnalysisFilter filter, ConnectBase conn, BusinessResult businessResult)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> s = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, businessResult))
            {
                string cmd = @"
SELECT IWA.Id,
    IWA.FarmGroupId,
    IWA.LaboratoryId,
    IWA.IrrigationKindId,
    IWA.AnalysisDate as AnalysisDate,
    IWA.CollectDate as CollectDate,
    IWA.Name as Name,
    IWA.Number as Number,
    IWA.Comment as Comment,
    IWA.IsVisible as IsVisible,
    IWA.WaterOrigin as WaterOrigin,
    IWA.PotassiumExpressionId as PotassiumExpressionId
FROM PV.IrrigationWaterAnalysis AS IWA";
                var parameters = new List<SqlParameter>();

                // The domain condition is always present, so each optional filter below can start
                // with AND.
                cmd += @"
WHERE IWA.DomainId = @DomainId";

                parameters.Add(SqlQueryService.CreateDomainIdParameter());

                if (filter.Ids != null)
                {
                    cmd += @"
    AND IWA.Id IN (SELECT Id FROM @IrrigationWaterAnalysis)";
                    parameters.Add(SqlQueryService.CreateGuidTableParameter("@IrrigationWaterAnalysis", filter.Ids));
                }

                if (filter.DefaultFilterSettings?.FarmGroupIds != null)
                {
                    cmd += @"
    AND IWA.FarmGroupId IN (SELECT id FROM @FarmGroupIdList)";
                    parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIdList", filter.DefaultFilterSettings.FarmGroupIds));
                }
                // The null-conditional with "?? false" means the visibility filter applies only
                // when the settings exist and the flag is explicitly true.
                if (filter.DefaultFilterSettings?.DisplayOnlyVisibleInList ?? false)
                {
                    cmd += " AND IWA.IsVisible = 1 ";
                }

                var soilAnalysis = SqlQueryService.ExecuteReader(cmd,
                                                                 ReadIrrigationWaterAnalysis,
                                                                 s.Connection,
                                                                 businessResult,
                                                                 parameters);

                // This mutates the objects already in the list rather than returning new ones. The
                // returned list is therefore complete only after this call.
                LoadElements(soilAnalysis, s.Connection, businessResult);

                if (businessResult.IsSuccess)
                {
                    s.Complete();
                }

                return soilAnalysis;
            }
        }


        /// <summary>
        /// Maps one header row. Description and Elements are created here so that LoadElements can
        /// later set element values on a non-null Elements.
        /// </summary>
        private static IrrigationWaterAnalysis ReadIrrigationWaterAnalysis(DataAccessReaderResult r)
        {
            IrrigationWaterAnalysis irrigationWaterAnalysis = new IrrigationWaterAnalysis();
            irrigationWaterAnalysis.Description = new IrrigationWaterAnalysisDescription();
            irrigationWaterAnalysis.Elements = new IrrigationWaterAnalysisElements();

            irrigationWaterAnalysis.Id = r.GetValue<Guid>("Id");
            irrigationWaterAnalysis.Description.FarmGroupId = r.GetValue<Guid>("FarmGroupId");
            // LaboratoryId and IrrigationKindId are optional columns and stay null when the row
            // has none. Text columns fall back to an empty string instead of null.
            irrigationWaterAnalysis.Description.LaboratoryId = r.GetNullableValue<Guid>("LaboratoryId");
            irrigationWaterAnalysis.Description.IrrigationKindId = r.GetNullableValue<int>("IrrigationKindId");
            irrigationWaterAnalysis.Description.CollectDate = r.GetValue<DateTime>("CollectDate");
            irrigationWaterAnalysis.Description.AnalysisDate = r.GetValue<DateTime>("AnalysisDate");
            irrigationWaterAnalysis.Description.Name = r.GetValue<string>("Name", String.Empty);
            irrigationWaterAnalysis.Description.Number = r.GetValue<string>("Number", String.Empty);
            irrigationWaterAnalysis.Description.Comment = r.GetValue<string>("Comment", String.Empty);
            irrigationWaterAnalysis.Description.IsVisible = r.GetValue<bool>("IsVisible");

            irrigationWaterAnalysis.Elements.WaterOrigin = r.GetValue<string>("WaterOrigin", String.Empty);

            // The nullable id is turned into text before the enum lookup. When the column is null,
            // the text passed is empty.
            irrigationWaterAnalysis.Elements.PotassiumExpression = EnumHelperPV.EnumValueOf<PotassiumExpression>(r.GetNullableValue<int>("PotassiumExpressionId").ToString());

            return irrigationWaterAnalysis;
        }

        /// <summary>
        /// Fills the element values of every analysis in the list. It sends the element ids paired
        /// with their default unit as a table parameter. It cross joins that table with the
        /// analyses and left joins the stored data. This yields exactly one row per analysis per
        /// element, even when nothing is stored. For example, 3 analyses and 12 element ids give 36
        /// rows. A missing stored value comes back as a null Value with the default unit.
        /// </summary>
        private static void LoadElements(List<IrrigationWaterAnalysis> analysis, ConnectBase conn, BusinessResult br)
        {
            string cmdElement = @"
SELECT
    IWA.Id,
    adu.Value2 as AnalysisDataId,
    IWAAD.Value as Value,
    isnull(IWAAD.UnitId, adu.Value1) AS UnitId
FROM PV.IrrigationWaterAnalysis IWA
    CROSS JOIN @AnalysisData adu
    LEFT JOIN PV.IrrigationWaterAnalysis_AnalysisData IWAAD ON IWA.Id = IWAAD.IrrigationWaterAnalysisId
        AND IWA.DomainId = IWAAD.DomainId
        AND IWAAD.AnalysisDataId = adu.Value2
WHERE IWA.Id IN (select Id FROM @IrrigationWaterAnalysisIds)
    AND IWA.DomainId = @DomainId
ORDER BY IWA.Id, adu.Value2;";

            List<SqlParameter> param = new List<SqlParameter>();

            // These are the element ids read and written for irrigation water. Each must also have
            // a case in ReadIrrigationWaterAnalysisData, or reading throws NotSupportedException.
            // Each must be returned by LoadAnalysisDatas, or the dictionary lookup below throws
            // KeyNotFoundException.
            List<Int32> indexIds = new List<Int32>()
            {
                (Int32)ElementsAnalysisDatas.EchPhosphorus,
                (Int32)ElementsAnalysisDatas.EchPotassium,
                (Int32)ElementsAnalysisDatas.EchCalcium,
                (Int32)ElementsAnalysisDatas.EchSodium,
                (Int32)ElementsAnalysisDatas.EchChlorides,
                (Int32)ElementsAnalysisDatas.EchTotalNitrogen,
                (Int32)ElementsAnalysisDatas.EchBicarbonates,
                (Int32)ElementsAnalysisDatas.EchpH,
                (Int32)ElementsAnalysisDatas.EchMagnesium,
                (Int32)ElementsAnalysisDatas.EchElectricalConductivity,
                (Int32)MicronutrientsAnalysisDatas.Bore,
                (Int32)ElementsAnalysisDatas.EchSodiumAbsorptionRatio
            };

            // Keyed by element id so that each id can get its default unit. ToDictionary throws if
            // the same id is returned twice.
            var analysisData = LoadAnalysisDatas(conn, br).ToDictionary(item => item.Id);

            param.Add(SqlQueryService.CreateDomainIdParameter());
            param.Add(SqlQueryService.CreateGuidTableParameter("@IrrigationWaterAnalysisIds", analysis.Select(item => item.Id)));
            // Each tuple becomes (Value1 = default unit id, Value2 = element id). The SQL relies
            // on this order: it joins on adu.Value2 and uses adu.Value1 in the ISNULL unit
            // fallback.
            param.Add(SqlQueryService.CreateNListParameter("@AnalysisData", indexIds.Select(item => Tuple.Create(analysisData[item].DefaultUnitId, item))));

            // Used to route each element row to its analysis object. Duplicate ids in the input
            // list make ToDictionary throw ArgumentException.
            var index = analysis.ToDictionary(item => item.Id);

            // The list built by ExecuteReader is not kept. The useful effect is that the reader
            // callback writes into the indexed objects.
            SqlQueryService.ExecuteReader(cmdElement,
                                          r => ReadIrrigationWaterAnalysisData(r, index),
                                          conn,
                                          br,
                                          param);
        }

        /// <summary>
        /// Handles one (analysis, element) row. It looks up the analysis by id and stores the value
        /// and unit in the property that matches the element id. The value may be null when the
        /// left join found no stored row. The unit is then the default one supplied by
        /// LoadElements.
        /// </summary>
        private static IrrigationWaterAnalysis ReadIrrigationWaterAnalysisData(DataAccessReaderResult r, Dictionary<Guid, IrrigationWaterAnalysis> analysis)
        {
            Guid id = r.GetValue<Guid>("Id");
            Int32 analysisDataId = r.GetValue<Int32>("AnalysisDataId");
            Decimal? value = SqlQueryService.GetNullableDecimalFromDataReader(r, "Value");
            Guid unitId = r.GetValue<Guid>("UnitId");

            IrrigationWaterAnalysis irrigationWaterAnalysis = analysis[id];
            // Headers read by ReadIrrigationWaterAnalysis already have Elements set. This guard
            // only matters for objects that were built some other way.
            if (irrigationWaterAnalysis.Elements == null)
            {
                irrigationWaterAnalysis.Elements = new IrrigationWaterAnalysisElements();
            }

            switch (analysisDataId)
            {
                case (Int32)ElementsAnalysisDatas.EchCalcium:
                    irrigationWaterAnalysis.Elements.Calcium = value;
                    irrigationWaterAnalysis.Elements.CalciumUnitId = unitId;
                    break;
                case (Int32)ElementsAnalysisDatas.EchBicarbonates:
                    irrigationWaterAnalysis.Elements.Bicarbonate = value;
                    irrigationWaterAnalysis.Elements.BicarbonateUnitId = unitId;
                    break;
                case (Int32)ElementsAnalysisDatas.EchPhosphorus:
                    irrigationWaterAnalysis.Elements.Phosphorus = value;
                    irrigationWaterAnalysis.Elements.PhosphorusUnitId = unitId;
                    break;
                case (Int32)ElementsAnalysisDatas.EchPotassium:
                    irrigationWaterAnalysis.Elements.Potassium = value;
                    irrigationWaterAnalysis.Elements.PotassiumUnitId = unitId;
                    break;
                case (Int32)ElementsAnalysisDatas.EchTotalNitrogen:
                    irrigationWaterAnalysis.Elements.TotalNitrogen = value;
                    irrigationWaterAnalysis.Elements.TotalNitrogenUnitId = unitId;
                    break;
                case (Int32)ElementsAnalysisDatas.EchChlorides:
                    irrigationWaterAnalysis.Elements.Chloride = value;
                    irrigationWaterAnalysis.Elements.ChlorideUnitId = unitId;
                    break;
                case (Int32)ElementsAnalysisDatas.EchSodium:
                    irrigationWaterAnalysis.Elements.Sodium = value;
                    irrigationWaterAnalysis.Elements.SodiumUnitId = unitId;
                    break;
                // pH and the sodium absorption ratio keep only the value. The unit read from the
                // row is ignored for these two elements.
                case (Int32)ElementsAnalysisDatas.EchpH:
                    irrigationWaterAnalysis.Elements.H2OpH = value;
                    break;
                case (Int32)ElementsAnalysisDatas.EchElectricalConductivity:
                    irrigationWaterAnalysis.Elements.ElectricalConductivity = value;
                    irrigationWaterAnalysis.Elements.ElectricalConductivityUnitId = unitId;
                    break;
                case (Int32)MicronutrientsAnalysisDatas.Bore:
                    irrigationWaterAnalysis.Elements.Boron = value;
                    irrigationWaterAnalysis.Elements.BoronUnitId = unitId;
                    break;
                case (Int32)ElementsAnalysisDatas.EchMagnesium:
                    irrigationWaterAnalysis.Elements.Magnesium = value;
                    irrigationWaterAnalysis.Elements.MagnesiumUnitId = unitId;
                    break;
                case (Int32)ElementsAnalysisDatas.EchSodiumAbsorptionRatio:
                    irrigationWaterAnalysis.Elements.SodiumAbsorptionRatio = value;
                    break;
                // Reached only for an element id missing from this switch. Every id in
                // LoadElements' list has a case, so adding an id there requires adding a case
                // here.
                default:
                    throw new NotSupportedException();
            }
            return irrigationWaterAnalysis;
        }

        #endregion

        #region Delete

        /// <summary>
        /// Removes analyses by id. Ids reported as used by the rule service each get a high-level
        /// UsingError violation and are only hidden (IsVisible = 0). The other ids lose their
        /// element rows first and are then deleted. The ids sequence is enumerated by the usage
        /// check and again by Except, so a lazy sequence is evaluated twice. Duplicate ids are
        /// collapsed by Except.
        /// </summary>
        public static void Delete(IEnumerable<Guid> ids, ConnectBase conn, BusinessResult br)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> s = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            {
                HashSet<Guid> usedAnalysisIds = IrrigationWaterAnalysisRuleService.CheckIrrigationWaterAnalyzesUsed(ids, s.Connection, br);

                foreach (var irrigationWaterAnalysisId in usedAnalysisIds)
                {
                    // The violation is recorded against a bare entity carrying only the id, so
                    // callers can tell which analysis could not be deleted.
                    br.EntitiesRef[new IrrigationWaterAnalysis() { Id = irrigationWaterAnalysisId }].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.High);
                }

                List<Guid> unUsedAnalysisIds = ids.Except(usedAnalysisIds).ToList();

                if (unUsedAnalysisIds.Count > 0)
                {
                    // Element rows are removed before their parent rows in the same session.
                    // DeleteAnalysisData is called only with a non-empty list, never with null.
                    DeleteAnalysisData(unUsedAnalysisIds, s.Connection, br);
                }

                // The delete and the hide statements are combined into one batch. Each statement
                // is added only when its id set is non-empty.
                StringBuilder cmd = new StringBuilder();

                if (unUsedAnalysisIds.Count > 0)
                {
                    cmd.AppendLine(@"
DELETE FROM PV.IrrigationWaterAnalysis 
WHERE Id IN (SELECT Id FROM @unUsedAnalysisIds) 
    AND DomainId = @DomainId;");
                }

                if (usedAnalysisIds.Count > 0)
                {
                    cmd.AppendLine(@"
UPDATE PV.IrrigationWaterAnalysis 
SET IsVisible = 0 
WHERE Id IN (SELECT Id FROM @usedAnalysisIds) 
    AND DomainId = @DomainId;");
                }
                
                var cmdText = cmd.ToString();

                // Both table parameters are always supplied, even when the statement that uses one
                // of them was not added to the batch.
                List<SqlParameter> param = new List<SqlParameter>
                {
                    SqlQueryService.CreateDomainIdParameter(),
                    SqlQueryService.CreateGuidTableParameter("@unUsedAnalysisIds", unUsedAnalysisIds),
                    SqlQueryService.CreateGuidTableParameter("@usedAnalysisIds", usedAnalysisIds),
                };

                // With no ids at all, the batch text is empty and no command is sent.
                if (!string.IsNullOrWhiteSpace(cmdText))
                {
                    SqlQueryService.ExecuteNonQuery(cmdText, s.Connection, br, null, param);
                }

                if (br.IsSuccess)
                {
                    s.Complete();
                }
            }
        }

        /// <summary>
        /// Deletes element rows of the domain. When ids is null, no id condition is added, so every
        /// element row in the domain is removed. When ids is given, only the rows of those analyses
        /// are removed.
        /// </summary>
        private static void DeleteAnalysisData(IEnumerable<Guid> ids, ConnectBase conn, BusinessResult br)
        {
            string cmd = @"
DELETE LAD
FROM PV.IrrigationWaterAnalysis_AnalysisData LAD
WHERE LAD.DomainId = @DomainId";
            var parameters = new List<SqlParameter>();

            parameters.Add(SqlQueryService.CreateDomainIdParameter());

            if (ids != null)
            {
                cmd += @"
    AND LAD.IrrigationWaterAnalysisId IN (SELECT Id FROM @Ids)";
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
            }

            SqlQueryService.ExecuteNonQuery(cmd, conn, br, null, parameters);
        }

        #endregion

        #region AddOrUpdate

        /// <summary>
        /// Saves headers and then elements in one session. If the header merge leaves the business
        /// result failed, the method returns before the element merge and the session is disposed
        /// without being completed.
        /// </summary>
        public static void AddOrUpdate(IList<IrrigationWaterAnalysis> analysis, ConnectBase conn, BusinessResult br)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> s = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            {
                AddOrUpdateIrrigationWaterAnalysis(analysis, s.Connection, br);

                if (!br.IsSuccess)
                {
                    return;
                }

                AddOrUpdateIrrigationWaterAnalysisData(analysis, s.Connection, br);

                if (br.IsSuccess)
                {
                    s.Complete();
                }
            }
        }

        /// <summary>
        /// Upserts the header rows passed in a table-valued parameter of type
        /// PV.IrrigationWaterAnalysisTableType, keyed on domain and Id. Existing rows are
        /// overwritten column by column. Rows of the domain that are absent from the input are left
        /// untouched, because the MERGE has no NOT MATCHED BY SOURCE branch.
        /// </summary>
        private static void AddOrUpdateIrrigationWaterAnalysis(IList<IrrigationWaterAnalysis> analysis, ConnectBase conn, BusinessResult br)
        {
            string cmd = @"
MERGE INTO PV.IrrigationWaterAnalysis AS LA
USING
(
    SELECT Id, FarmGroupId, LaboratoryId, IrrigationKindId, AnalysisDate, CollectDate, Name, Number, Comment, IsVisible, WaterOrigin, PotassiumExpressionId
    FROM @IrrigationWaterAnalysis
) AS SRC
ON LA.DomainId = @DomainId
   AND LA.Id = SRC.Id
WHEN NOT MATCHED THEN 
    INSERT (DomainId, Id, FarmGroupId, LaboratoryId, IrrigationKindId, AnalysisDate, CollectDate, Name, Number, Comment, IsVisible, WaterOrigin, PotassiumExpressionId)
    VALUES (@DomainId, SRC.Id, SRC.FarmGroupId, SRC.LaboratoryId, SRC.IrrigationKindId, SRC.AnalysisDate, SRC.CollectDate, SRC.Name, SRC.Number, SRC.Comment, SRC.IsVisible, SRC.WaterOrigin, SRC.PotassiumExpressionId)
WHEN MATCHED THEN 
    UPDATE SET
        FarmGroupId = SRC.FarmGroupId,
        LaboratoryId = SRC.LaboratoryId,
        IrrigationKindId = SRC.IrrigationKindId,
        AnalysisDate = SRC.AnalysisDate,
        CollectDate = SRC.CollectDate,
        Name = SRC.Name,
        Number = SRC.Number,
        Comment = SRC.Comment,
        IsVisible = SRC.IsVisible,
        WaterOrigin = SRC.WaterOrigin,
        PotassiumExpressionId = SRC.PotassiumExpressionId;";

            // The DataTable is filled by IrrigationWaterAnalysisTable.Insert. Its columns must
            // line up with the table type named in the parameter, since the MERGE selects them by
            // name.
            using (DataTable lasTable = IrrigationWaterAnalysisTable.Create())
            {
                IrrigationWaterAnalysisTable.Insert(lasTable, analysis);

                SqlQueryService.ExecuteNonQuery(cmd, conn, br,
                    SqlQueryService.CreateDataTableParameter("@IrrigationWaterAnalysis", "PV.IrrigationWaterAnalysisTableType", lasTable),
                    SqlQueryService.CreateDomainIdParameter());
            }
        }

        /// <summary>
        /// Synchronises element rows for every analysis in the list. HasValue decides the action
        /// for each (analysis, element) pair. A non-null value is inserted or updated with its
        /// unit. A null value deletes an existing row and inserts nothing. For example, clearing a
        /// stored sodium value removes its row, so a later load shows it as null with the default
        /// unit.
        /// </summary>
        private static void AddOrUpdateIrrigationWaterAnalysisData(IList<IrrigationWaterAnalysis> analysis, ConnectBase conn, BusinessResult br)
        {
            string cmd = @"
MERGE INTO PV.IrrigationWaterAnalysis_AnalysisData AS DST
USING (
    SELECT IrrigationWaterAnalysisId,
           AnalysisDataId,
           UnitId,
           Value,
           IIF(Value IS NULL, 0, 1) AS HasValue
    FROM @irrigationWaterAnalysisData
) AS SRC
ON DST.DomainId = @DomainId
   AND DST.IrrigationWaterAnalysisId = SRC.IrrigationWaterAnalysisId
   AND DST.AnalysisDataId = SRC.AnalysisDataId
WHEN NOT MATCHED AND SRC.HasValue = 1 THEN
    INSERT (DomainId, IrrigationWaterAnalysisId, AnalysisDataId, UnitId, Value)
    VALUES (@DomainId, SRC.IrrigationWaterAnalysisId, SRC.AnalysisDataId, SRC.UnitId, SRC.Value)
WHEN MATCHED AND SRC.HasValue = 1 THEN
    UPDATE SET UnitId = SRC.UnitId,
               Value = SRC.Value
WHEN MATCHED AND SRC.HasValue = 0 THEN
    DELETE;";

            using (DataTable table = IrrigationWaterAnalysisDataTable.Create())
            {
                // Every analysis contributes its elements to the same table, so one MERGE covers
                // the whole list.
                foreach (var item in analysis)
                {
                    IrrigationWaterAnalysisDataTable.Insert(table, item.Id, item.Elements);
                }

                SqlQueryService.ExecuteNonQuery(cmd, conn, br,
                    SqlQueryService.CreateDataTableParameter("@irrigationWaterAnalysisData", "PV.IrrigationWaterAnalysisDataTableType", table),
                    SqlQueryService.CreateGuidTableParameter("@IrrigationWaterAnalysisId", analysis.Select(item => item.Id)),
                    SqlQueryService.CreateDomainIdParameter());
            }
        }

        #endregion

        #region Analysis Data

        /// <summary>
        /// Returns the definitions of the twelve irrigation water elements: id, localized name,
        /// minimum, maximum and default unit. The default unit is chosen from referential units
        /// flagged for analysis or planning use. LoadElements calls this on its connection, and the
        /// default units it returns are the ones substituted for missing values.
        /// </summary>
        public static List<AnalysisData> LoadAnalysisDatas(ConnectBase connect, BusinessResult businessResult)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> s = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                string cmd = $@"
SELECT AD.Id as AnalysisDataId,
    {SqlQueryService.GetResourceString()},
    AD.NameResourceId as NameResourceId,
    AD.MinValue as MinValue,
    AD.MaxValue as MaxValue
FROM PV_System.AnalysisData AD
INNER JOIN @ElementsIds AS eids ON AD.Id = eids.id
WHERE AD.DomainId = @DomainId;";

                // Same element set as in LoadElements. The values are boxed enums and are cast to
                // Int32 when the table parameter is built.
                List<Object> indexIds = new List<Object>()
                {
                    ElementsAnalysisDatas.EchPhosphorus,
                    ElementsAnalysisDatas.EchPotassium,
                    ElementsAnalysisDatas.EchCalcium,
                    ElementsAnalysisDatas.EchSodium,
                    ElementsAnalysisDatas.EchChlorides,
                    ElementsAnalysisDatas.EchTotalNitrogen,
                    ElementsAnalysisDatas.EchBicarbonates,
                    ElementsAnalysisDatas.EchpH,
                    ElementsAnalysisDatas.EchMagnesium,
                    ElementsAnalysisDatas.EchElectricalConductivity,
                    MicronutrientsAnalysisDatas.Bore,
                    ElementsAnalysisDatas.EchSodiumAbsorptionRatio,
                };

                var parameters = new List<SqlParameter>();
                // This query uses a different domain parameter factory from the other queries in
                // the class, so it may read another domain's reference data.
                parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                parameters.Add(SqlQueryService.CreateIntTableParameter("@ElementsIds", indexIds.Select(item => (Int32)item)));

                LookupUnitFilter filter = new LookupUnitFilter();
                filter.LoadingLevel = LoadingLevel.Description;
                // Units are loaded through the list service with its own result object. That
                // result is merged into the caller's result, so a unit-loading failure also
                // prevents the session from completing.
                LookupUnitCollection units = new LoadListService().LoadUnits(filter, s.Connection as Lanlavik.Progiciel.Data.Connect, out BusinessResult br);
                units.RemoveAll(item => !item.IsReferential);
                // Only units that are referential and carry the AnalysisOrPlanning usage flag stay
                // in the collection. The default units are chosen from that filtered set.
                units.RemoveAll(item => (item.UnitUsages & UnitUsages.AnalysisOrPlanning) == 0);
                businessResult.Merge(br);

                var records = SqlQueryService.ExecuteReader(cmd,
                                                            r => ReadAnalysisData(r, units),
                                                            s.Connection,
                                                            businessResult,
                                                            parameters);

                if (businessResult.IsSuccess)
                {
                    s.Complete();
                }

                return records;
            }
        }

        /// <summary>
        /// Builds one element definition. By default it uses the first Concentration unit whose
        /// Conversion is exactly 0.0001. Electrical conductivity instead uses the first
        /// MillieqPer100g unit whose Conversion is exactly 0.1. Both lookups run for every row, and
        /// First throws InvalidOperationException if the filtered units contain no match, even for
        /// the unit the row does not use.
        /// </summary>
        private static AnalysisData ReadAnalysisData(DataAccessReaderResult r, LookupUnitCollection units)
        {
            Guid mgPerLUnitId = units.First(item => (item.UnitKinds == UnitKinds.Concentration)
                                                    && item.Conversion == 0.0001M).Id;
            Guid milliEqPer100gUnitId = units.First(item => item.UnitKinds == UnitKinds.MillieqPer100g
                                                            && item.Conversion == 0.1M).Id;
            AnalysisData analysisData = new AnalysisData();
            analysisData.Id = SqlQueryService.GetIntFromDataReader(r, "AnalysisDataId");
            analysisData.Name = SqlQueryService.GetStringFromDataReader(r, "Name");
            analysisData.MinValue = SqlQueryService.GetDecimalFromDataReader(r, "MinValue");
            analysisData.MaxValue = SqlQueryService.GetDecimalFromDataReader(r, "MaxValue");
            analysisData.DefaultUnitId = mgPerLUnitId;
            if (analysisData.Id == (Int32)ElementsAnalysisDatas.EchElectricalConductivity)
            {
                analysisData.DefaultUnitId = milliEqPer100gUnitId;
            }
            return analysisData;
        }

        #endregion

        #region Lookup

        /// <summary>
        /// Loads lightweight list entries, without elements and without opening a session, on the
        /// connection it is given. The visibility flags combine as follows. Both true adds no
        /// condition. ShowVisible false keeps only hidden rows. ShowHidden false keeps only visible
        /// rows. Both false requires IsVisible to be 0 and 1 at once, so no rows are returned.
        /// </summary>
        public static List<LookupIrrigationWaterAnalysis> Load(LookupIrrigationWaterAnalysisFilter filter, ConnectBase conn, BusinessResult br)
        {
            string cmd = @"
SELECT
    PV.IrrigationWaterAnalysis.Id,
    PV.IrrigationWaterAnalysis.FarmGroupId,
    PV.IrrigationWaterAnalysis.LaboratoryId,
    PV.IrrigationWaterAnalysis.AnalysisDate,
    PV.IrrigationWaterAnalysis.CollectDate,
    PV.IrrigationWaterAnalysis.Name,
    PV.IrrigationWaterAnalysis.Number,
    PV.IrrigationWaterAnalysis.IsVisible
FROM PV.IrrigationWaterAnalysis";
            var parameters = new List<SqlParameter>();

            cmd += @"
WHERE PV.IrrigationWaterAnalysis.DomainId = @DomainId";

            parameters.Add(SqlQueryService.CreateDomainIdParameter());

            if (filter.Ids != null)
            {
                cmd += @"
    AND PV.IrrigationWaterAnalysis.Id IN (SELECT Id FROM @Ids)";
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", filter.Ids));
            }

            if (filter.FarmGroupIds != null)
            {
                cmd += @"
    AND PV.IrrigationWaterAnalysis.FarmGroupId IN (SELECT id FROM @FarmGroupIds)";
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.FarmGroupIds));
            }

            if (!filter.ShowVisible)
            {
                cmd += @"
    AND PV.IrrigationWaterAnalysis.IsVisible = 0";
            }
            if (!filter.ShowHidden)
            {
                cmd += @"
    AND PV.IrrigationWaterAnalysis.IsVisible = 1";
            }

            // FilterValue is matched on Name with LIKE through a contains-style parameter, under
            // the collation that GetCollate returns. A null FilterValue adds no name condition.
            if (filter.FilterValue != null)
            {
                cmd += FormattableString.Invariant($@" 
    AND (PV.IrrigationWaterAnalysis.Name LIKE @FilterValue {SqlQueryService.GetCollate()})");
                parameters.Add(SqlQueryService.CreateContainsStringParameter("@FilterValue", filter.FilterValue));
            }

            return SqlQueryService.ExecuteReader(cmd, ReadLookupIrrigationWaterAnalysis, conn, br, parameters);
        }

        /// <summary>
        /// Maps one lookup row, using the same null handling as the full header reader.
        /// LaboratoryId may be null, and the text columns default to an empty string.
        /// </summary>
        private static LookupIrrigationWaterAnalysis ReadLookupIrrigationWaterAnalysis(DataAccessReaderResult r)
        {
            return new LookupIrrigationWaterAnalysis
            {
                Id = r.GetValue<Guid>("Id"),
                FarmGroupId = r.GetValue<Guid>("FarmGroupId"),
                LaboratoryId = r.GetNullableValue<Guid>("LaboratoryId"),
                CollectDate = r.GetValue<DateTime>("CollectDate"),
                AnalysisDate = r.GetValue<DateTime>("AnalysisDate"),
                Name = r.GetValue<string>("Name", String.Empty),
                Number = r.GetValue<string>("Number", String.Empty),
                IsVisible = r.GetValue<bool>("IsVisible"),
            };
        }


        #endregion
    }
}
