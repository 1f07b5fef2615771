/*
 * Builds an in-memory table of seed-treatment product rows for one plot and action and returns it
 * as a data reader. Load runs the seed-treatments query and turns each result row into a table row
 * with a computed seed density, collecting the product ids as it goes. If any rows came back, a
 * second query fetches the active substances for those ids and writes them into the matching rows.
 * Both queries run in their own DataAccessSession, sharing the BusinessResult and connection, and
 * each session is completed only when that result reports success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Core.Action.Calculators;
using Lanlavik.PV.Engine.Printing.DalFilters;

namespace Lanlavik.PV.Engine.DataAccess.PhytoDiary
{
    /// <summary>
    /// Data access layer for phyto diary printing related features.
    /// </summary>
    public sealed class PhytoDiaryDal
    {
        #region Private members

        /// <summary>
        /// Passed to every session this class opens; its IsSuccess is checked after each query to
        /// decide whether that session is completed.
        /// </summary>
        private BusinessResult br;

        /// <summary>
        /// Shared by both sessions of a Load call, so the two queries use the same connection
        /// settings.
        /// </summary>
        private ConnectBase connect;

        #endregion Private members

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PhytoDiaryDal" /> class.
        /// </summary>
        /// <param name="br">The <see cref="BusinessResult" /> instance.</param>
        /// <param name="connect">
        /// The connection string. <see langword="null" /> if default should be used.
        /// </param>
        public PhytoDiaryDal(BusinessResult br, ConnectBase connect = null)
        {
            this.br = br;
            this.connect = connect;
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Loads the printing information for a given plot.
        /// </summary>
        /// <param name="filter">The <see cref="PlotSeedTreatmentsSupplyPrintingFilter" />.</param>
        /// <returns>The <see cref="IDataReader" />.</returns>
        public IDataReader Load(PlotSeedTreatmentsSupplyPrintingFilter filter)
        {
            // The table is built before querying, so an empty result still returns a reader that
            // exposes every column.
            var dataTable = CreateDataTable();
            // A set, because one product can treat several seeds and would otherwise be sent more
            // than once to the active-substance query.
            var phytoIds = new HashSet<Guid>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(this.connect, this.br))
            using (var dataCommand = session.CreateSqlCommand(GetSeedTreatmentsInfosQuery))
            {
                // Both queries filter on @DomainId, and the seed-treatments query also filters on
                // @ActionId and @PlotId.
                dataCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                dataCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("PlotId", filter.PlotId));
                dataCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("ActionId", filter.ActionId));
                using (var reader = dataCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Each reader row becomes one table row, and the returned product id feeds
                        // the second query.
                        var phytoId = FillDatatable(dataTable, reader);
                        phytoIds.Add(phytoId);
                    }
                }
                // Complete is called only when br reports success; otherwise the session is
                // disposed without it.
                if (this.br.IsSuccess)
                {
                    session.Complete();
                }
            }

            // The second query is skipped when nothing was loaded, so an empty id table is never
            // sent.
            if (dataTable.Rows.Count > 0)
            {
                this.CompleteWithActiveSubstances(dataTable, phytoIds);
            }

            // CreateDataReader reads from the in-memory table, so both database sessions are
            // already disposed when the caller reads.
            return dataTable.CreateDataReader();
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Fetches the active-substance lines for the given product ids, joins them per product
        /// into one newline-separated text, and writes it into every row carrying that product id,
        /// whichever seed the row belongs to.
        /// </summary>
        private void CompleteWithActiveSubstances(DataTable dataTable, IEnumerable<Guid> phytoIds)
        {
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(this.connect, this.br))
            using (var dataCommand = session.CreateSqlCommand(GetActiveSubstancesQuery))
            {
                dataCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // The ids go in as a table-valued parameter that the query matches with IN (SELECT
                // Id FROM @PhytoIds).
                dataCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("PhytoIds", phytoIds));
                using (var reader = dataCommand.ExecuteReader())
                {
                    // The builder is keyed by product id, so grouping works whatever order the
                    // rows arrive in.
                    var dictionary = new Dictionary<Guid, StringBuilder>();
                    while (reader.Read())
                    {
                        var phytoId = reader.GetGuidValue("Id");
                        var activeSubstance = reader.GetStringValue("ActiveSubstanceInfo");
                        if (!dictionary.ContainsKey(phytoId))
                        {
                            dictionary[phytoId] = new StringBuilder();
                        }

                        // A newline is added only between entries, so two substances A and B give
                        // "A", a newline and "B", with no trailing newline.
                        if (dictionary[phytoId].Length > 0)
                        {
                            dictionary[phytoId].AppendLine();
                        }

                        dictionary[phytoId].Append(activeSubstance);
                    }

                    // Rows whose product returned no substance keep the column unset, which a new
                    // DataRow holds as DBNull.
                    foreach (DataRow row in dataTable.Rows)
                    {
                        var phytoId = (Guid)row["PTRAITSEMENCE_ID_PHYTO"];
                        if (dictionary.TryGetValue(phytoId, out var sb))
                        {
                            row["PTRAITSEMENCE_LISTE_SUBSTANCES_ACTIVES"] = sb.ToString();
                        }
                    }
                }

                if (this.br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Copies one seed-treatments row into a new table row, computes its density, adds the row
        /// and returns the product id.
        /// </summary>
        private static Guid FillDatatable(DataTable dataTable, DataAccessReaderResult reader)
        {
            // OperationUnitConversion comes from a LEFT OUTER JOIN on the operation's PMG density
            // unit, so it is NULL when that unit is absent.
            decimal pmgDensityUnitConversion = reader.GetValue<decimal?>("OperationUnitConversion") ?? 1M;
            var dataRow = dataTable.NewRow();
            var phytoId = reader.GetGuidValue("PTRAITSEMENCE_ID_PHYTO");
            dataRow["PTRAITSEMENCE_ID_PHYTO"] = phytoId;
            // SeedId is both the query alias and the table column name.
            dataRow[SeedId] = reader.GetGuidValue(SeedId);
            dataRow["PTRAITSEMENCE_NOM_PHYTO"] = reader.GetStringValue("PTRAITSEMENCE_NOM_PHYTO");
            dataRow["PTRAITSEMENCE_CODE_AMM"] = reader.GetStringValue("PTRAITSEMENCE_CODE_AMM");
            dataRow["PTRAITSEMENCE_CIBLE"] = reader.GetStringValue("PTRAITSEMENCE_CIBLE");
            dataRow["PTRAITSEMENCE_NUMEROS_LOT_SEMENCE"] = reader.GetStringValue("PTRAITSEMENCE_NUMEROS_LOT_SEMENCE");
            // Quantity and PMG are kept in locals because they feed both the row and the
            // calculator. The query wraps them in ISNULL(..., 0) before MAX, so they arrive as 0
            // rather than null.
            var seedQuantity = reader.GetValue<decimal>("PTRAITSEMENCE_QTE");
            dataRow["PTRAITSEMENCE_QTE"] = seedQuantity;
            var pmg = reader.GetValue<decimal>("PTRAITSEMENCE_PMG");
            dataRow["PTRAITSEMENCE_PMG"] = pmg;
            dataRow["PTRAITSEMENCE_ORDRE_PHYTO"] = reader.GetValue<int>("PTRAITSEMENCE_ORDRE_PHYTO");
            dataRow["PTRAITSEMENCE_QTE_PHYTO"] = reader.GetValue<decimal>("PTRAITSEMENCE_QTE_PHYTO");
            dataRow["PTRAITSEMENCE_NOM_SEMENCE"] = reader.GetStringValue("PTRAITSEMENCE_NOM_SEMENCE");

            // DoseSeedNumber is likewise MAX(ISNULL(..., 0)) in the seed CTE, so a seed without
            // seeds per dose reaches the calculator as 0.
            var calculatorParameters = new SeedDensityCalculatorParameters
            {
                DoseSeedNumber = reader.GetValue<int>("DoseSeedNumber"),
                Pmg = pmg,
                Quantity = seedQuantity,
                SeedUnitConversion = reader.GetValue<decimal>("SeedUnitConversion"),
                SeedUnitKindsCode = reader.GetStringValue("SeedUnitKindsCode"),
                SurfaceUnitConversion = 1.0M,
                WorkedSurface = reader.GetValue<decimal>("WorkedSurface"),
                OperationPMGUnitConversion = pmgDensityUnitConversion
            };
            // Density comes from the seed quantity, thousand-grain weight, seeds per dose, seed
            // unit and worked surface of the same row. The surface conversion is passed as 1, so
            // the surface goes in unscaled; the thousand-grain-weight conversion comes from the
            // operation's unit, or 1 when the operation has none.
            dataRow["PTRAITSEMENCE_DENSITE"] = SeedDensityCalculator.Execute(calculatorParameters);

            // Rows.Add enforces the composite primary key, so a second row with the same product
            // and seed throws a ConstraintException.
            dataTable.Rows.Add(dataRow);
            return phytoId;
        }

        private static DataTable CreateDataTable()
        {
            // Locale sets the culture the table uses for its string comparisons.
            var dataTable = new DataTable
            {
                Locale = System.Globalization.CultureInfo.CurrentCulture
            };

            dataTable.Columns.Add(SeedId, typeof(Guid));
            dataTable.Columns.Add("PTRAITSEMENCE_ID_PHYTO", typeof(Guid));
            dataTable.Columns.Add("PTRAITSEMENCE_NOM_PHYTO", typeof(string));
            dataTable.Columns.Add("PTRAITSEMENCE_CODE_AMM", typeof(string));
            dataTable.Columns.Add("PTRAITSEMENCE_CIBLE", typeof(string));
            dataTable.Columns.Add("PTRAITSEMENCE_QTE", typeof(decimal));
            dataTable.Columns.Add("PTRAITSEMENCE_PMG", typeof(decimal));
            dataTable.Columns.Add("PTRAITSEMENCE_DENSITE", typeof(decimal));
            dataTable.Columns.Add("PTRAITSEMENCE_NUMEROS_LOT_SEMENCE", typeof(string));
            dataTable.Columns.Add("PTRAITSEMENCE_LISTE_SUBSTANCES_ACTIVES", typeof(string));
            dataTable.Columns.Add("PTRAITSEMENCE_ORDRE_PHYTO", typeof(int));
            dataTable.Columns.Add("PTRAITSEMENCE_QTE_PHYTO", typeof(decimal));
            dataTable.Columns.Add("PTRAITSEMENCE_NOM_SEMENCE", typeof(string));

            // The key is product plus seed because the query pairs each treatment product with
            // each seed of the action, giving one row per pair.
            dataTable.PrimaryKey = new DataColumn[]
            {
                dataTable.Columns["PTRAITSEMENCE_ID_PHYTO"],
                dataTable.Columns[SeedId]
            };

            return dataTable;
        }

        #endregion Private methods

        #region SQL queries

        /// <summary>
        /// Column name shared by the query alias and the table column.
        /// </summary>
        internal const string SeedId = nameof(SeedId);

        /// <summary>
        /// For each product, the query reads its own composition when IsLocked is 0, otherwise the
        /// composition of the national supply it references. Each line is the name, the
        /// concentration formatted with three decimals, " g/" and the unit symbol, or NULL when the
        /// name is missing. The two outer-joined compositions multiply rows, and DISTINCT collapses
        /// them: an unlocked product with two own substances and three reference rows yields six
        /// rows but two distinct lines.
        /// </summary>
        internal const string GetActiveSubstancesQuery = @"
SELECT DISTINCT
    S.Id AS Id,
    CASE 
        WHEN (CASE S.IsLocked WHEN 0 THEN ACS.Name ELSE REFACS.Name END) IS NULL 
        THEN NULL
        ELSE CONCAT(
            (CASE S.IsLocked WHEN 0 THEN ACS.Name ELSE REFACS.Name END),
            ' ',
            FORMAT((CASE S.IsLocked WHEN 0 THEN PC.Concentration ELSE REFPC.Concentration END), 'N3'),
            ' g/', 
            U.Symbol
        )
    END AS ActiveSubstanceInfo
FROM PV.Supply S
    LEFT OUTER JOIN PV.PhytoComposition PC ON S.Id = PC.PhytoId
    LEFT OUTER JOIN PV.ActiveSubstance ACS ON PC.ActiveSubstanceId = ACS.Id
    LEFT OUTER JOIN PV.PhytoComposition REFPC ON S.NationalSupplyId = REFPC.PhytoId
    LEFT OUTER JOIN PV.ActiveSubstance REFACS ON REFPC.ActiveSubstanceId = REFACS.Id
    INNER JOIN PV.Unit U ON U.Id = S.UnitId
WHERE S.DomainId = @DomainId
    AND S.Id IN (SELECT Id FROM @PhytoIds)
    ORDER BY S.Id;";

        /// <summary>
        /// The Seed CTE gathers the action's seed supplies (category 2) on the plot, with the
        /// maximum quantity, PMG and seeds per dose. It also joins batch codes with ';' through FOR
        /// XML PATH, and STUFF drops the leading separator. The main select takes the action's
        /// category 1 products on the same plot and joins the CTE on ActionId only, so a product
        /// treating an action with two seeds yields two rows.
        /// </summary>
        internal const string GetSeedTreatmentsInfosQuery = @"
WITH Seed AS(
	SELECT
		CASU.ActionId,
		CSe.SeedId AS SeedId,
        CS.Name AS SeedName,
		MAX(ISNULL(CASS.Quantity, 0)) AS Quantity,
		MAX(ISNULL(CASU.Pmg, 0)) AS Pmg,
		MAX(ISNULL(CSe.DoseSeedNumber, 0)) AS DoseSeedNumber,
		STUFF((SELECT ';' + SBN.Code FROM PV.SupplyBatchNumber SBN INNER JOIN PV.ActionSupply_SupplyBatchNumber ASSBN ON ASSBN.SupplyBatchNumberId = SBN.Id AND ASSBN.DomainId = SBN.DomainId WHERE ASSBN.ActionId = CASU.ActionId AND ASSBN.SupplyId = CASU.SupplyId AND ASSBN.DomainId = CASU.DomainId FOR XML PATH(''), TYPE).value('.', 'VARCHAR(MAX)'), 1, 1, '') AS BatchNumber
	FROM PV.ActionSupply CASU
		INNER JOIN PV.ActionSupport_Supply CASS ON CASU.ActionId = CASS.ActionId AND CASU.SupplyId = CASS.SupplyId AND CASU.DomainId = CASS.DomainId
		INNER JOIN PV.Action A ON CASU.ActionId = A.Id AND CASU.DomainId = A.DomainId
		INNER JOIN PV.Supply CS ON CASU.SupplyId = CS.Id AND CASU.DomainId = CS.DomainId
		INNER JOIN PV.Seed CSe ON CSe.SeedId = CS.Id AND Cse.DomainId = CS.DomainId
		INNER JOIN PV_System.SupplyKind CSK ON CS.SupplyKindId = CSK.Id
		INNER JOIN PV.Plot CP ON CASS.SupportId = CP.SupportId AND CASS.DomainId = CP.DomainId
	WHERE CSK.SupplyCategoryId = 2
		AND CASU.ActionId = @ActionId
		AND CP.Id = @PlotId
	GROUP BY CASU.ActionId, CSe.SeedId, CS.Name, CASU.DomainId, CASU.SupplyId
)
SELECT
    ASU.ActionId,
    SE.SeedId AS SeedId,
    SE.SeedName AS PTRAITSEMENCE_NOM_SEMENCE,
    ASU.SupplyId AS PTRAITSEMENCE_ID_PHYTO,
    S.Name AS PTRAITSEMENCE_NOM_PHYTO,
    S.Code AS PTRAITSEMENCE_CODE_AMM,
    T.Name AS PTRAITSEMENCE_CIBLE,
    SE.BatchNumber AS PTRAITSEMENCE_NUMEROS_LOT_SEMENCE,
    SE.Quantity AS PTRAITSEMENCE_QTE,
    SE.Pmg AS PTRAITSEMENCE_PMG,
    ASS.SupportOrder AS PTRAITSEMENCE_ORDRE_PHYTO,
    ASS.Quantity AS PTRAITSEMENCE_QTE_PHYTO,
    SE.DoseSeedNumber AS DoseSeedNumber,
    Su_Se_U.UnitKindCode AS SeedUnitKindsCode,
    Su_Se_U.Conversion AS SeedUnitConversion,
    ASup.WorkedSurface AS WorkedSurface,
    SC.Id AS SeedSupplyCategoryId,
    O_U.Conversion AS OperationUnitConversion
FROM PV.ActionSupply ASU
    INNER JOIN PV.ActionSupport_Supply ASS ON ASU.ActionId = ASS.ActionId AND ASU.SupplyId = ASS.SupplyId AND ASU.DomainId = ASS.DomainId
    INNER JOIN PV.ActionSupport ASup ON ASS.SupportId = ASup.SupportId AND ASS.ActionId = ASup.ActionId AND ASS.DomainId = ASup.DomainId
    INNER JOIN PV.Action A ON A.Id = ASU.ActionId AND A.DomainId = ASU.DomainId
    INNER JOIN PV.Operation O ON A.DomainId = O.DomainId AND A.OperationId = O.Id
    LEFT OUTER JOIN PV.Unit O_U ON O.PMGDensityUnitId = O_U.Id
    INNER JOIN PV.Supply S ON ASU.SupplyId = S.Id AND ASU.DomainId = S.DomainId
    INNER JOIN PV_System.SupplyKind SK ON S.SupplyKindId = SK.Id
    INNER JOIN PV_System.SupplyCategory SC ON SK.SupplyCategoryId = SC.Id AND SK.DomainId = SC.DomainId
    INNER JOIN PV.Plot P ON ASS.SupportId = P.SupportId AND ASS.DomainId = P.DomainId
    INNER JOIN Seed SE ON ASU.ActionId = SE.ActionId
    INNER JOIN PV.Supply Su_Se ON SE.SeedId = Su_Se.Id AND Su_Se.DomainId = @DomainId
    INNER JOIN PV.Unit Su_Se_U ON Su_Se.UnitId = Su_Se_U.Id
    LEFT OUTER JOIN PV.Target T ON ASU.TargetId = T.Id
WHERE SK.SupplyCategoryId = 1
    AND ASU.ActionId = @ActionId
    AND P.Id = @PlotId;";

        #endregion SQL queries
    }
}
