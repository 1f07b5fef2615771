/*
 * Loads irrigation water analyses for a list of ids in the current domain and hands them back as a
 * forward-only reader over an in-memory table with one row per analysis. A single query joins each
 * analysis with its farm group, its measurement rows, their unit symbols, the potassium expression
 * code and the irrigation kind text, so one analysis comes back as several rows, one per
 * measurement. The reading loop folds these rows into one private representation per analysis id,
 * kept in a dictionary. It fills the header fields once, and fills each measurement and its unit
 * according to the data id. Only after the reader is finished are the representations copied into
 * the table whose reader is returned, while SQL errors are recorded in the business result and
 * then rethrown.
 */
using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Lanlavik.PV.Common;
using Microsoft.Data.SqlClient;
using Lanlavik.Progiciel;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Holds only static members, and the only shared state is the read-only order-by filter below.
    /// </summary>
    public class IrrigationWaterAnalysisAccessDalService
    {
        /// <summary>
        /// Accepts letters, digits, underscores, whitespace, dots, commas and square brackets, with
        /// at most one semicolon and only at the very end followed by optional whitespace. For
        /// example "ORDER BY [NOM], DATE DESC;" matches, while "ORDER BY NOM; SELECT 1" does not
        /// because its semicolon is not at the end; parentheses, quotes and dashes are rejected
        /// too.
        /// </summary>
        private static readonly Regex SafeOrderByRegex = new Regex(@"^[\w\s\.,\[\]]*;?\s*$", RegexOptions.CultureInvariant);

        /// <summary>
        /// Accumulates one analysis while its rows are read: header fields come from the first row
        /// for the id, and each measurement value and unit symbol comes from the row whose data id
        /// matches it. Nullable decimals stay null when no row carries that measurement, and pH and
        /// sodium absorption ratio have no unit property, so their symbols are dropped.
        /// </summary>
        private sealed class IrrigationWaterAnalysisRepresentation
        {
            public string FarmName { get; set; }
            public DateTime? AnalysisDate { get; set; }
            public DateTime? CollectDate { get; set; }
            public string Name { get; set; }
            public string Number { get; set; }
            public string Comment { get; set; }
            public bool Visibility { get; set; }
            public string IrrigationMethod { get; set; }
            public decimal? N { get; set; }
            public string UnitN { get; set; }
            public decimal? P2O5 { get; set; }
            public string UnitP2O5 { get; set; }
            public decimal? K2O { get; set; }
            public string UnitK2O { get; set; }
            public decimal? B { get; set; }
            public string UnitB { get; set; }
            public decimal? Ca { get; set; }
            public string UnitCa { get; set; }
            public decimal? Chlorure { get; set; }
            public string UnitChlorure { get; set; }
            public decimal? Na { get; set; }
            public string UnitNa { get; set; }
            public decimal? Ph { get; set; }
            public decimal? Ce { get; set; }
            public string UnitCe { get; set; }
            public decimal? Mg { get; set; }
            public string UnitMg { get; set; }
            public decimal? HCO3 { get; set; }
            public string UnitHCO3 { get; set; }
            public string WaterOrigin { get; set; }
            public decimal? SodiumAbsorptionRatio { get; set; }
            public string PotassiumExpression { get; set; }
        }

        /// <summary>
        /// Returns a reader over a table built after the query has been read to the end, so the SQL
        /// reader is closed before the caller sees any row. orderBy is appended as is after the
        /// WHERE clause, so it is expected to be a whole clause such as "ORDER BY NOM" and not just
        /// column names; businessResult receives the analysis of any SqlException.
        /// </summary>
        public static IDataReader LoadIrrigationWaterAnalysis(List<Guid> analysisIds, string orderBy, Connect connect, BusinessResult businessResult)
        {
            // Runs before the list is used; an empty list is accepted and yields a reader with no
            // rows, since the IN subquery then matches nothing.
            ParameterHelper.CheckNullParameter(analysisIds, "analysisIds");
            // A null businessResult is replaced by a local one so the exception analyzer always
            // has a target, but whatever it records is then not visible to the caller.
            businessResult ??= new BusinessResult();
            // The command below is created from whatever connection this helper returns for
            // connect.
            Connect connectLocal = DalHelper.GetConnectLocal(connect);

            // This culture governs string comparison and sorting done on the table itself, not the
            // ordering applied by the SQL query.
            DataTable dataTable = new DataTable { Locale = System.Globalization.CultureInfo.CurrentCulture };
            using (DataTable irrigationWaterAnalysisDataTable = dataTable)
            {
                // Columns are positional for Rows.Add further down: the object array there must
                // list values in exactly this order, so adding, removing or moving a column means
                // changing both places.
                irrigationWaterAnalysisDataTable.Columns.Add("NOM_GROUPE_EXPLOITATION", typeof(string));
                irrigationWaterAnalysisDataTable.Columns.Add("DATE", typeof(DateTime));
                irrigationWaterAnalysisDataTable.Columns.Add("DATE_COLLECTE", typeof(DateTime));
                irrigationWaterAnalysisDataTable.Columns.Add("NOM", typeof(string));
                irrigationWaterAnalysisDataTable.Columns.Add("NUMERO", typeof(string));
                irrigationWaterAnalysisDataTable.Columns.Add("COMMENTAIRE", typeof(string));
                irrigationWaterAnalysisDataTable.Columns.Add("VISIBILITE", typeof(short));
                irrigationWaterAnalysisDataTable.Columns.Add("METHODE_IRRIGATION", typeof(string));
                irrigationWaterAnalysisDataTable.Columns.Add("TENEUR_N", typeof(decimal));
                irrigationWaterAnalysisDataTable.Columns.Add("UNITE_TENEUR_N", typeof(string));
                irrigationWaterAnalysisDataTable.Columns.Add("TENEUR_P2O5", typeof(decimal));
                irrigationWaterAnalysisDataTable.Columns.Add("UNITE_TENEUR_P2O5", typeof(string));
                irrigationWaterAnalysisDataTable.Columns.Add("TENEUR_K2O", typeof(decimal));
                irrigationWaterAnalysisDataTable.Columns.Add("UNITE_TENEUR_K2O", typeof(string));
                irrigationWaterAnalysisDataTable.Columns.Add("TENEUR_B", typeof(decimal));
                irrigationWaterAnalysisDataTable.Columns.Add("UNITE_TENEUR_B", typeof(string));
                irrigationWaterAnalysisDataTable.Columns.Add("TENEUR_CA", typeof(decimal));
                irrigationWaterAnalysisDataTable.Columns.Add("UNITE_TENEUR_CA", typeof(string));
                irrigationWaterAnalysisDataTable.Columns.Add("TENEUR_CHLORURE", typeof(decimal));
                irrigationWaterAnalysisDataTable.Columns.Add("UNITE_TENEUR_CHLORURE", typeof(string));
                irrigationWaterAnalysisDataTable.Columns.Add("TENEUR_NA", typeof(decimal));
                irrigationWaterAnalysisDataTable.Columns.Add("UNITE_TENEUR_NA", typeof(string));
                irrigationWaterAnalysisDataTable.Columns.Add("PH_EAU", typeof(decimal));
                irrigationWaterAnalysisDataTable.Columns.Add("CONDUCTIVITE_ELECTRIQUE", typeof(decimal));
                irrigationWaterAnalysisDataTable.Columns.Add("UNITE_CONDUCTIVITE_ELECTRIQUE", typeof(string));
                irrigationWaterAnalysisDataTable.Columns.Add("TENEUR_MG", typeof(decimal));
                irrigationWaterAnalysisDataTable.Columns.Add("UNITE_TENEUR_MG", typeof(string));
                irrigationWaterAnalysisDataTable.Columns.Add("TENEUR_HCO3", typeof(decimal));
                irrigationWaterAnalysisDataTable.Columns.Add("UNITE_TENEUR_HCO3", typeof(string));
                irrigationWaterAnalysisDataTable.Columns.Add("ORIGINE_EAU", typeof(string));
                // Like pH, the sodium absorption ratio has no unit column, so the value array has
                // no unit slot for either.
                irrigationWaterAnalysisDataTable.Columns.Add("RATIO_ABSORPTION_SODIUM", typeof(decimal));
                irrigationWaterAnalysisDataTable.Columns.Add("FORME_EXPRESSION_POTASSIUM", typeof(string));

                // Keyed by analysis id so the several joined rows of one analysis collapse into
                // one representation; an id listed twice in analysisIds still yields one entry
                // because the query filters with IN.
                Dictionary<Guid, IrrigationWaterAnalysisRepresentation> irrigationWaterAnalysisRepresentations = new Dictionary<Guid, IrrigationWaterAnalysisRepresentation>();

                try
                {
                    // Analyses whose farm group is not found in the same domain are dropped by the
                    // inner join, whereas the left joins keep analyses without measurements,
                    // units, potassium expression or irrigation kind and return nulls for those
                    // columns. The string ends with whitespace, so an appended clause stays
                    // separated from the last condition.
                    var sql = @"
                            SELECT
                                    Analysis.Id            AS IDT_ANALYSE,
                                    FG.Name                 AS NOM_GROUPE_EXPLOITATION,
                                    Analysis.AnalysisDate  AS DATE,
                                    Analysis.CollectDate  AS DATE_COLLECTE,
                                    Analysis.Number        AS NUMERO,
                                    Analysis.Name          AS NOM,
                                    Analysis.Comment       AS COMMENTAIRE,
                                    Analysis.IsVisible     AS VISIBILITE,
                                    Analysis_Data.AnalysisDataId   AS DONNEE_ANALYSE,
                                    Analysis_Data.Value    AS VALEUR_ANALYSE,
                                    PV.Unit.Symbol          AS SYMBOLE,
                                    RS.Text                 AS METHODE_IRRIGATION,
                                    Analysis.WaterOrigin   AS ORIGINE_EAU,
                                    PE.Code                AS FORME_EXPRESSION_POTASSIUM
                            FROM
                                PV.IrrigationWaterAnalysis AS Analysis
                                INNER JOIN PV.FarmGroup AS FG ON Analysis.DomainId = FG.DomainId AND Analysis.FarmGroupId = FG.Id
                                LEFT OUTER JOIN PV.IrrigationWaterAnalysis_AnalysisData AS Analysis_Data ON Analysis_Data.DomainId = Analysis.DomainId AND Analysis_Data.IrrigationWaterAnalysisId = Analysis.Id
                                LEFT OUTER JOIN PV.Unit ON Analysis_Data.UnitId = PV.Unit.Id
                                LEFT OUTER JOIN PV_System.PotassiumExpression PE on PE.Id = Analysis.PotassiumExpressionId
                                LEFT OUTER JOIN PV_System.IrrigationKind IK on IK.Id = Analysis.IrrigationKindId
                                LEFT OUTER JOIN IW.ResourceString RS on RS.ResourceId = IK.NameResourceId

                            WHERE
                                Analysis.Id IN (SELECT Id FROM @AnalysisIds)
                                AND
                                Analysis.DomainId = @DomainId 
                                  ";

                    // The clause is appended only when it is non-empty, is not a lone semicolon,
                    // and matches SafeOrderByRegex; otherwise it is silently ignored and the query
                    // has no ORDER BY. For example, "ORDER BY DATE DESC" is appended, while "ORDER
                    // BY DATE --" is dropped.
                    if (!StringHelper.IsNullOrEmpty(orderBy) && orderBy != ";" && SafeOrderByRegex.IsMatch(orderBy))
                    {
                        // The sort decides the order in which analysis ids are first met while
                        // reading, which is when their representations enter the dictionary.
                        sql += orderBy;
                    }

                    using (SqlCommand command = connectLocal.CreateSqlCommand(sql))
                    {
                        // Takes no argument, so the domain that @DomainId filters on is decided
                        // inside SqlQueryService and not by this method's caller.
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // Sends the whole id list as one table parameter named @AnalysisIds, which
                        // the IN subquery reads, instead of one parameter per id.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@AnalysisIds", analysisIds));

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Every joined row carries the analysis id, which decides whether
                                // the row opens a new representation or adds a measurement to one
                                // already seen.
                                var id = SqlQueryService.GetGuidFromDataReader(reader, "IDT_ANALYSE");
                                IrrigationWaterAnalysisRepresentation irrigationWaterAnalysisRepresentation = null;
                                // Header columns repeat on each row of the same analysis, so they
                                // are read only from the first row seen for an id; later rows go
                                // straight to the measurement part.
                                if (!irrigationWaterAnalysisRepresentations.TryGetValue(id, out irrigationWaterAnalysisRepresentation))
                                {
                                    // nouvelle analyse
                                    irrigationWaterAnalysisRepresentation = new();
                                    irrigationWaterAnalysisRepresentation.FarmName = SqlQueryService.GetStringFromDataReader(reader, "NOM_GROUPE_EXPLOITATION");
                                    // Both dates are read as nullable with an unspecified kind, so
                                    // no time-zone conversion is applied and a missing date stays
                                    // null.
                                    irrigationWaterAnalysisRepresentation.AnalysisDate = SqlQueryService.GetNullableDateFromDataReader(reader, "DATE", DateTimeKind.Unspecified);
                                    irrigationWaterAnalysisRepresentation.CollectDate = SqlQueryService.GetNullableDateFromDataReader(reader, "DATE_COLLECTE", DateTimeKind.Unspecified);
                                    irrigationWaterAnalysisRepresentation.Number = SqlQueryService.GetStringFromDataReader(reader, "NUMERO");
                                    irrigationWaterAnalysisRepresentation.Comment = SqlQueryService.GetStringFromDataReader(reader, "COMMENTAIRE");
                                    irrigationWaterAnalysisRepresentation.Name = SqlQueryService.GetStringFromDataReader(reader, "NOM");
                                    irrigationWaterAnalysisRepresentation.Visibility = SqlQueryService.GetBoolFromDataReader(reader, "VISIBILITE");
                                    irrigationWaterAnalysisRepresentation.IrrigationMethod = SqlQueryService.GetStringFromDataReader(reader, "METHODE_IRRIGATION");
                                    irrigationWaterAnalysisRepresentation.WaterOrigin = SqlQueryService.GetStringFromDataReader(reader, "ORIGINE_EAU");
                                    irrigationWaterAnalysisRepresentation.PotassiumExpression = SqlQueryService.GetStringFromDataReader(reader, "FORME_EXPRESSION_POTASSIUM");

                                    // Registered once per id, so later rows for this analysis find
                                    // it through TryGetValue and only add measurements.
                                    irrigationWaterAnalysisRepresentations.Add(id, irrigationWaterAnalysisRepresentation);

                                }

                                // données d'analyse
                                var analysisDataId = SqlQueryService.GetIntFromDataReader(reader, "DONNEE_ANALYSE");
                                // Value and symbol belong to the measurement on this row; an
                                // analysis with no measurements still comes back as one row
                                // through the left join, with these columns null.
                                var value = SqlQueryService.GetDecimalFromDataReader(reader, "VALEUR_ANALYSE");
                                var unitSymbol = SqlQueryService.GetStringFromDataReader(reader, "SYMBOLE");

                                // Each data id fills one value and, except for pH and sodium
                                // absorption ratio, its unit symbol. A data id that matches no
                                // case changes nothing, and if the same data id appears twice for
                                // one analysis, the later row overwrites the earlier value.
                                switch (analysisDataId)
                                {
                                    case (int)IrrigationWaterAnalysisDataEnum.P2O5:
                                        irrigationWaterAnalysisRepresentation.P2O5 = value;
                                        irrigationWaterAnalysisRepresentation.UnitP2O5 = unitSymbol;
                                        break;
                                    case (int)IrrigationWaterAnalysisDataEnum.K2O:
                                        irrigationWaterAnalysisRepresentation.K2O = value;
                                        irrigationWaterAnalysisRepresentation.UnitK2O = unitSymbol;
                                        break;
                                    case (int)IrrigationWaterAnalysisDataEnum.Ca:
                                        irrigationWaterAnalysisRepresentation.Ca = value;
                                        irrigationWaterAnalysisRepresentation.UnitCa = unitSymbol;
                                        break;
                                    case (int)IrrigationWaterAnalysisDataEnum.Mg:
                                        irrigationWaterAnalysisRepresentation.Mg = value;
                                        irrigationWaterAnalysisRepresentation.UnitMg = unitSymbol;
                                        break;
                                    case (int)IrrigationWaterAnalysisDataEnum.Na:
                                        irrigationWaterAnalysisRepresentation.Na = value;
                                        irrigationWaterAnalysisRepresentation.UnitNa = unitSymbol;
                                        break;
                                    // pH carries no unit, so the symbol read for this row is
                                    // discarded.
                                    case (int)IrrigationWaterAnalysisDataEnum.pH:
                                        irrigationWaterAnalysisRepresentation.Ph = value;
                                        break;
                                    case (int)IrrigationWaterAnalysisDataEnum.N:
                                        irrigationWaterAnalysisRepresentation.N = value;
                                        irrigationWaterAnalysisRepresentation.UnitN = unitSymbol;
                                        break;
                                    case (int)IrrigationWaterAnalysisDataEnum.B:
                                        irrigationWaterAnalysisRepresentation.B = value;
                                        irrigationWaterAnalysisRepresentation.UnitB = unitSymbol;
                                        break;
                                    case (int)IrrigationWaterAnalysisDataEnum.Chlorure:
                                        irrigationWaterAnalysisRepresentation.Chlorure = value;
                                        irrigationWaterAnalysisRepresentation.UnitChlorure = unitSymbol;
                                        break;
                                    case (int)IrrigationWaterAnalysisDataEnum.HCO3:
                                        irrigationWaterAnalysisRepresentation.HCO3 = value;
                                        irrigationWaterAnalysisRepresentation.UnitHCO3 = unitSymbol;
                                        break;
                                    case (int)IrrigationWaterAnalysisDataEnum.Ce:
                                        irrigationWaterAnalysisRepresentation.Ce = value;
                                        irrigationWaterAnalysisRepresentation.UnitCe = unitSymbol;
                                        break;
                                    // Stored as a bare value, since the table has no unit column
                                    // for it.
                                    case (int)IrrigationWaterAnalysisDataEnum.SodiumAbsorptionRatio:
                                        irrigationWaterAnalysisRepresentation.SodiumAbsorptionRatio = value;
                                        break;

                                }
                            }
                        }
                    }
                }
                catch (SqlException sqlEx)
                {
                    // The analyzer records the SQL error into businessResult, and throw then
                    // rethrows the same exception with its stack, so the caller gets both;
                    // exceptions other than SqlException pass through without being analyzed.
                    new SqlDataExceptionHandler<object>().Analyze(sqlEx, businessResult);
                    throw;
                }

                // Runs only after the command and the SQL reader are closed, copying each
                // collected analysis into exactly one table row.
                foreach (var irrigationWaterAnalysisRepresentation in irrigationWaterAnalysisRepresentations.Values)
                {
                    // Values are positional and must follow the column order declared above: Name
                    // comes before Number, N before P2O5, and Ph directly before Ce. A measurement
                    // that was never read stays null in its slot.
                    irrigationWaterAnalysisDataTable.Rows.Add(new object[]{
                        irrigationWaterAnalysisRepresentation.FarmName,
                        irrigationWaterAnalysisRepresentation.AnalysisDate,
                        irrigationWaterAnalysisRepresentation.CollectDate,
                        irrigationWaterAnalysisRepresentation.Name,
                        irrigationWaterAnalysisRepresentation.Number,
                        irrigationWaterAnalysisRepresentation.Comment,
                        irrigationWaterAnalysisRepresentation.Visibility,
                        irrigationWaterAnalysisRepresentation.IrrigationMethod,
                        irrigationWaterAnalysisRepresentation.N,
                        irrigationWaterAnalysisRepresentation.UnitN,
                        irrigationWaterAnalysisRepresentation.P2O5,
                        irrigationWaterAnalysisRepresentation.UnitP2O5,
                        irrigationWaterAnalysisRepresentation.K2O,
                        irrigationWaterAnalysisRepresentation.UnitK2O,
                        irrigationWaterAnalysisRepresentation.B,
                        irrigationWaterAnalysisRepresentation.UnitB,
                        irrigationWaterAnalysisRepresentation.Ca,
                        irrigationWaterAnalysisRepresentation.UnitCa,
                        irrigationWaterAnalysisRepresentation.Chlorure,
                        irrigationWaterAnalysisRepresentation.UnitChlorure,
                        irrigationWaterAnalysisRepresentation.Na,
                        irrigationWaterAnalysisRepresentation.UnitNa,
                        irrigationWaterAnalysisRepresentation.Ph,
                        irrigationWaterAnalysisRepresentation.Ce,
                        irrigationWaterAnalysisRepresentation.UnitCe,
                        irrigationWaterAnalysisRepresentation.Mg,
                        irrigationWaterAnalysisRepresentation.UnitMg,
                        irrigationWaterAnalysisRepresentation.HCO3,
                        irrigationWaterAnalysisRepresentation.UnitHCO3,
                        irrigationWaterAnalysisRepresentation.WaterOrigin,
                        irrigationWaterAnalysisRepresentation.SodiumAbsorptionRatio,
                        irrigationWaterAnalysisRepresentation.PotassiumExpression,
                    });
                };

                // The returned reader walks the filled table's rows in the order they were added,
                // one per analysis.
                return irrigationWaterAnalysisDataTable.CreateDataReader();
            }
        }
    }
}
