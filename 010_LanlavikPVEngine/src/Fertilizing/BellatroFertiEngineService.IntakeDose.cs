/*
 * Computes per plot the fertilizer element intakes recorded on actions, and separately loads each
 * plot's planned dose before intake. CalcIntakeDose expands the requested flags into lists and has
 * GetCalcIntakeDoseQuery build one aggregated SQL row per plot, with column expressions from
 * GetCalcIntakeDoseColumnNames. It then turns each row into doses through ReadIntakeDoses.
 * GetCalcIntakeDoseColumnName supplies the column aliases both when the query is written and when
 * rows are read, so the two stay matched. LoadDosesBeforeIntake runs its own query to fill
 * FertiElementValue entries per plot, and for Initial or Running statuses a second query adds
 * remains and coefficient data to the N entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;

namespace Lanlavik.PV.Engine.Fertilizing
{
public partial class BellatroFertiEngineService
{
    /// <summary>
    /// Calcul des apports (N, P, K, Ca, Mg, Na) par type de produit.
    /// Calcul de l'apport par type de produit pour une parcelle.
    /// </summary>
    public BusinessResult<Dictionary<Guid, IntakeDoseCollection>> CalcIntakeDose(IntakeDoseParameters intakeDoseParameters, ConnectBase connect, out List<string> detailsCalc)
    {
        // Each nested collection is checked along with the parameter object, because the later
        // steps enumerate or read all of them directly.
        ParameterHelper.CheckNullParameter(intakeDoseParameters, "intakeDoseParameters");
        ParameterHelper.CheckNullParameter(intakeDoseParameters.PlotIds, "PlotIds");
        ParameterHelper.CheckNullParameter(intakeDoseParameters.ActionStatus, "ActionStatus");
        ParameterHelper.CheckNullParameter(intakeDoseParameters.FertiElements, "FertiElements");
        ParameterHelper.CheckNullParameter(intakeDoseParameters.FertilizerKinds, "FertilizerKinds");
        ParameterHelper.CheckNullParameter(intakeDoseParameters.IntakeDoseKinds, "IntakeDoseKinds");

        BusinessResult<Dictionary<Guid, IntakeDoseCollection>> calcIntakeDoses = new BusinessResult<Dictionary<Guid, IntakeDoseCollection>>();
        // Flags are expanded into single values and None is dropped, so a flag parameter holding
        // only None yields an empty list.
        List<FertiElements> fertiElements = EnumHelperPV.GetAllSelectedItems(intakeDoseParameters.FertiElements).Where(item => item != FertiElements.None).ToList();
        List<FertilizerKinds> fertilizerKinds = EnumHelperPV.GetAllSelectedItems(intakeDoseParameters.FertilizerKinds).Where(item => item != FertilizerKinds.None).ToList();
        List<IntakeDoseKinds> intakeDoseKinds = EnumHelperPV.GetAllSelectedItems(intakeDoseParameters.IntakeDoseKinds).Where(item => item != IntakeDoseKinds.None).ToList();
        // Capacity is one detail line per plot plus one per combination per plot, e.g. 2 elements
        // × 1 kind × 2 intake kinds × 3 plots + 3 = 15.
        detailsCalc = new List<string>(fertiElements.Count * fertilizerKinds.Count * intakeDoseKinds.Count * intakeDoseParameters.PlotIds.Count + intakeDoseParameters.PlotIds.Count);

        // With no element, fertilizer kind or intake kind there is no column to select, so the
        // method returns before any query, with Value unassigned and detailsCalc empty.
        if ((fertiElements.Count == 0) || (fertilizerKinds.Count == 0) || (intakeDoseKinds.Count == 0))
        {
            return calcIntakeDoses;
        }

        string sql = GetCalcIntakeDoseQuery(fertiElements, fertilizerKinds, intakeDoseKinds, intakeDoseParameters);
        using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(connect, calcIntakeDoses))
        {
            using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
            {
                cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", intakeDoseParameters.PlotIds));

                if (intakeDoseKinds.Contains(IntakeDoseKinds.Mineral))
                {
                    // The table parameter is added only with Mineral, because only the Mineral
                    // joins in the query read @MineralSupplyKindIds.
                    cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@MineralSupplyKindIds", GetMineralSupplyKindIds()));
                }

                using (DataAccessReaderResult dataReader = cmd.ExecuteReader())
                {
                    // The session reports SQL errors into calcIntakeDoses, so rows are read only
                    // if the command succeeded.
                    if (calcIntakeDoses.IsSuccess)
                    {
                        // Every requested plot gets an entry up front, so plots without rows still
                        // appear in the result; ToDictionary throws if PlotIds holds the same id
                        // twice.
                        calcIntakeDoses.Value = intakeDoseParameters.PlotIds.ToDictionary(i => i, i => new IntakeDoseCollection());

                        while (dataReader.Read())
                        {
                            Guid plotId = dataReader.GetGuidValue("PlotId");
                            detailsCalc.Add("Parcelle : " + plotId.ToString());
                            
                            // The query groups by plot, so each plot comes back at most once and
                            // its collection is replaced whole.
                            calcIntakeDoses.Value[plotId] = ReadIntakeDoses(fertiElements, fertilizerKinds, intakeDoseKinds, intakeDoseParameters.ActionStatus, dataReader, ref detailsCalc);
                        }

                        // Valeurs à zéro pour les éventuelles parcelles sans SupportId associé
                        IntakeDoseCollection zeroValues = new IntakeDoseCollection();
                        foreach (var fertiElement in fertiElements)
                        {
                            foreach (var fertilizerKind in fertilizerKinds)
                            {
                                foreach (var intakeDoseKind in intakeDoseKinds)
                                {
                                    zeroValues.Add(new IntakeDose()
                                    {
                                        FertiElements = fertiElement,
                                        FertilizerKind = fertilizerKind,
                                        IntakeDoseKind = intakeDoseKind,
                                        IntakeDoseValue = 0m
                                    });
                                }
                            }
                        }

                        // Plots that got no row, because no action matched or every selected dose
                        // source was NULL, receive zero for every combination; the same zeroValues
                        // instances are added to each such plot.
                        foreach (var plotIntakeDoses in calcIntakeDoses.Value)
                        {
                            if (plotIntakeDoses.Value.IsEmpty())
                            {
                                plotIntakeDoses.Value.AddRange(zeroValues);
                            }
                        }
                    }
                }
            }

            // Complete is called only on success, so after a failure the session is disposed
            // without completion.
            if (calcIntakeDoses.IsSuccess)
            {
                session.Complete();
            }
        }

        return calcIntakeDoses;
    }

    /// <summary>
    /// Builds one IntakeDose per element × fertilizer kind × intake kind from the current reader
    /// row, each tagged with the requested action status.
    /// </summary>
    private static IntakeDoseCollection ReadIntakeDoses(List<FertiElements> fertiElements, List<FertilizerKinds> fertilizerKinds, List<IntakeDoseKinds> intakeDoseKinds,
                                                        ActionStatuses actionStatus, DataAccessReaderResult dataReader, ref List<string> detailsCalc)
    {
        IntakeDoseCollection intakeDoses = new IntakeDoseCollection(fertiElements.Count * fertilizerKinds.Count * intakeDoseKinds.Count);

        foreach (var fertiElement in fertiElements)
        {
            foreach (var fertilizerKind in fertilizerKinds)
            {
                foreach (var intakeDoseKind in intakeDoseKinds)
                {
                    var intakeDose = new IntakeDose()
                    {
                        FertiElements = fertiElement,
                        FertilizerKind = fertilizerKind,
                        IntakeDoseKind = intakeDoseKind,
                        ActionStatus = actionStatus
                    };
                    // The column is read by the same alias the SELECT gave it; a NULL, e.g. a SUM
                    // over no non-null values, leaves IntakeDoseValue as IntakeDose initializes
                    // it.
                    var doseNullable = dataReader.GetNullableValue<decimal>(GetCalcIntakeDoseColumnName(fertiElement, fertilizerKind, intakeDoseKind));
                    if (doseNullable.HasValue)
                    {
                        intakeDose.IntakeDoseValue = doseNullable.Value;
                    }

                    intakeDoses.Add(intakeDose);
                    detailsCalc.Add("Element " + fertiElement.ToString() + " - Type fertilisant " + fertilizerKind.ToString() + " - Type d'apport " + intakeDoseKind.ToString() + " --> Apports = " + intakeDose.IntakeDoseValue.ToString());
                }
            }
        }
        return intakeDoses;
    }

    /// <summary>
    /// Builds a query returning one row per plot of the current domain, summing the supply lines of
    /// actions that have the requested status.
    /// </summary>
    private static string GetCalcIntakeDoseQuery(List<FertiElements> fertiElements, List<FertilizerKinds> fertilizerKinds, List<IntakeDoseKinds> intakeDoseKinds, IntakeDoseParameters intakeDoseParameters)
    {
        List<string> notNullColumnNames;
        List<string> columnNames = GetCalcIntakeDoseColumnNames(fertiElements, fertilizerKinds, intakeDoseKinds, out notNullColumnNames);

        StringBuilder sb = new StringBuilder();
        // Supply lines are tied to their action support, to the plot through the support id, and
        // to the action, all within the same domain.
        sb.AppendLine(string.Format(CultureInfo.InvariantCulture, @"SELECT {0}
FROM PV.ActionSupport_Supply AS_S
    INNER JOIN PV.ActionSupport ASu ON (AS_S.SupportId = ASu.SupportId AND AS_S.ActionId = ASu.ActionId AND ASu.DomainId = AS_S.DomainId)
    INNER JOIN PV.Plot P ON (ASu.SupportId = P.SupportId AND P.DomainId = AS_S.DomainId)
    INNER JOIN PV.Action A ON (ASu.ActionId = A.Id AND A.DomainId = AS_S.DomainId)", string.Join(",", columnNames.ToArray())));

        if (intakeDoseKinds.Contains(IntakeDoseKinds.Mineral))
        {
            // A supply kind listed in @MineralSupplyKindIds matches only MineralSupply, with its
            // data set that has no harvest year. Any other kind matches only OrganicSupply, with
            // the data set of the action's harvest year. The unmatched side stays NULL and SUM
            // skips it.
            sb.AppendLine(@" LEFT OUTER JOIN PV.Supply MineralSupply 
    ON (MineralSupply.Id = AS_S.SupplyId AND MineralSupply.SupplyKindId IN (SELECT Id FROM @MineralSupplyKindIds) AND MineralSupply.DomainId = AS_S.DomainId)
LEFT OUTER JOIN PV.FertilizerDataSet MineralDataSet 
    ON (MineralDataSet.FertilizerSupplyId = MineralSupply.Id AND MineralDataSet.HarvestYearId IS NULL AND MineralDataSet.DomainId = AS_S.DomainId)
LEFT OUTER JOIN PV.Supply OrganicSupply 
    ON (OrganicSupply.Id = AS_S.SupplyId AND OrganicSupply.SupplyKindId NOT IN (SELECT Id FROM @MineralSupplyKindIds) AND OrganicSupply.DomainId = AS_S.DomainId)
LEFT JOIN PV.FertilizerDataSet OrganicDataSet 
    ON (OrganicDataSet.FertilizerSupplyId = OrganicSupply.Id AND OrganicDataSet.HarvestYearId = A.HarvestYearId AND OrganicDataSet.DomainId = AS_S.DomainId)");
        }

        // The status is inserted as text, but int.Parse lets only an integer reach the SQL; a
        // non-numeric data value throws FormatException.
        sb.AppendLine(@"WHERE AS_S.DomainId = @DomainId
    AND P.Id IN (SELECT Id FROM @PlotIds)
    AND A.ActionStatusId = " + int.Parse(EnumHelper.GetDataValue((intakeDoseParameters.ActionStatus))).ToString());

        // A row is kept when at least one selected dose source is non-null, e.g. entries A and B
        // give "AND ( A IS NOT NULL OR B IS NOT NULL )".
        if (notNullColumnNames.IsNotNullOrEmpty())
        {
            foreach (string column in notNullColumnNames)
            {
                if (notNullColumnNames.IndexOf(column) == 0)
                {
                    sb.AppendLine(" AND (");
                }
                else
                {
                    sb.Append("      OR ");
                }
                sb.AppendLine("      " + column + " IS NOT NULL");
                if (notNullColumnNames.IndexOf(column) == notNullColumnNames.Count - 1)
                {
                    sb.AppendLine(")");
                }
            }
        }
        // P.Surface is grouped with the plot id because the column expressions use it outside SUM;
        // the row is still one per plot.
        sb.AppendLine(@"GROUP BY P.DomainId, P.Surface, P.Id;");

        return sb.ToString();
    }

    /// <summary>
    /// Each element owns four consecutive alias slots, two fertilizer kinds by two intake kinds.
    /// E.g. K (offset 2) with fertilizer kind value 2 and intake kind value 1 gives (2−1) + 0×2 +
    /// 2×4 = 9. Any other element, None included, throws.
    /// </summary>
    internal static string GetCalcIntakeDoseColumnName(FertiElements fertiElement, FertilizerKinds fertilizerKind, IntakeDoseKinds intakeDoseKind)
    {
        int offsetByElement;
        switch (fertiElement)
        {
            case FertiElements.N: offsetByElement = 0; break;
            case FertiElements.P: offsetByElement = 1; break;
            case FertiElements.K: offsetByElement = 2; break;
            case FertiElements.Na: offsetByElement = 3; break;
            case FertiElements.Mg: offsetByElement = 4; break;
            case FertiElements.Ca: offsetByElement = 5; break;
            default: throw new NotImplementedException("Element ferti non géré");
        }
        // Indexes stay distinct, within 0–23, only when both kind values are 1 or 2.
        int indexColumn = (int)(fertilizerKind - 1) + ((int)(intakeDoseKind - 1) * 2) + (offsetByElement * 4);
        return _calcIntakeDoseColumnNames[indexColumn];
    }

    private static List<string> GetCalcIntakeDoseColumnNames(List<FertiElements> fertiElements, List<FertilizerKinds> fertilizerKinds, List<IntakeDoseKinds> intakeDoseKinds, out List<string> notNullColumnNames)
    {
        ParameterHelper.CheckNullParameter(fertiElements, "fertiElements");
        ParameterHelper.CheckNullParameter(fertilizerKinds, "fertilizerKinds");
        ParameterHelper.CheckNullParameter(intakeDoseKinds, "intakeDoseKinds");

        // PlotId is always the first column, and CalcIntakeDose reads it by this alias.
        List<string> columnNames = new List<string>() { "P.Id AS PlotId" };
        notNullColumnNames = new List<string>();

        foreach (var fertiElement in fertiElements)
        {
            ComponentData componentData = GetComponentData(fertiElement);

            foreach (var fertilizerKind in fertilizerKinds)
            {
                foreach (var intakeDoseKind in intakeDoseKinds)
                {
                    if (intakeDoseKind == IntakeDoseKinds.Organic)
                    {
                        // This is a surface-weighted mean: each action's dose times its worked
                        // surface, over the plot surface. Both surfaces are rounded up to four
                        // decimals, e.g. 1.23451 becomes 1.2346. A dose of 100 on 1.5 of a 3 plot
                        // gives 50.
                        columnNames.Add(string.Format(CultureInfo.InvariantCulture, @"CAST(SUM(AS_S.Action{0}IntakeDose{1} * (CEILING(ASu.WorkedSurface * 10000) / 10000)) / (CEILING(P.Surface * 10000) /10000) AS DECIMAL(18,7)) AS {2}", fertilizerKind, fertiElement, GetCalcIntakeDoseColumnName(fertiElement, fertilizerKind, intakeDoseKind)));
                        // The same source column feeds the IS NOT NULL filter, so a row carrying
                        // only this dose is not dropped.
                        notNullColumnNames.Add(string.Format("AS_S.Action{0}IntakeDose{1}", fertilizerKind, fertiElement));
                    }
                    else if (intakeDoseKind == IntakeDoseKinds.Mineral)
                    {
                        // Calcic amendment uses the neutralizing content instead of a data set,
                        // dividing by surface/10000, so a sum of 30 on a surface of 2 gives
                        // 150000.
                        if (fertiElement.Equals(FertiElements.Ca) && fertilizerKind.Equals(FertilizerKinds.AmendingCalcic))
                        {
                            columnNames.Add(string.Format(CultureInfo.InvariantCulture, @"CAST(SUM(AS_S.Quantity * AS_S.NeutralizingContentCa) / ((CEILING(P.Surface * 10000) / 10000) / 10000) AS DECIMAL(18,7)) AS {0}", GetCalcIntakeDoseColumnName(fertiElement, fertilizerKind, intakeDoseKind)));
                            notNullColumnNames.Add("AS_S.NeutralizingContentCa");
                        }
                        else
                        {
                            // The data set alias is the fertilizer kind name plus "DataSet" and
                            // has to name MineralDataSet or OrganicDataSet joined above. E.g.
                            // quantity 200, content 15, surface 2 gives 200×15/2/100 = 15.
                            columnNames.Add(string.Format(CultureInfo.InvariantCulture, @"CAST(SUM(AS_S.Quantity * {0}DataSet.{1}) / (CEILING(P.Surface * 10000) /10000) / 100 AS DECIMAL(18,7)) AS {2}", fertilizerKind, componentData, GetCalcIntakeDoseColumnName(fertiElement, fertilizerKind, intakeDoseKind)));
                            notNullColumnNames.Add(string.Format("{0}DataSet.{1}", fertilizerKind, componentData));
                        }
                    }
                }
            }
        }
        return columnNames;
    }

    /// <summary>
    /// Maps an element to the data set column of the same name; None or any unlisted element
    /// throws.
    /// </summary>
    private static ComponentData GetComponentData(FertiElements element)
    {
        switch (element)
        {
            case FertiElements.N:
                return ComponentData.N;
            case FertiElements.P:
                return ComponentData.P;
            case FertiElements.K:
                return ComponentData.K;
            case FertiElements.Na:
                return ComponentData.Na;
            case FertiElements.Mg:
                return ComponentData.Mg;
            case FertiElements.Ca:
                return ComponentData.Ca;
            default:
                throw new NotImplementedException("Element ferti non géré");
        }
    }

    private List<int> GetMineralSupplyKindIds()
    {
        List<int> ids = new List<int>();
        foreach (var kind in _mineralSupplyKinds)
        {
            ids.Add(int.Parse(EnumHelper.GetDataValue(kind), CultureInfo.InvariantCulture));
        }
        return ids;
    }

    /// <summary>
    /// Returns per plot the planned dose before intake and method code of each element, plus
    /// remains data on the N entry when the status is Initial or Running.
    /// </summary>
    public static BusinessResult<Dictionary<Guid, FertiElementValueCollection>> LoadDosesBeforeIntake(List<Guid> plotIds, ActionStatuses actionStatuses, ConnectBase connect)
    {
        var result = new BusinessResult<Dictionary<Guid, FertiElementValueCollection>>();
        Dictionary<Guid, FertiElementValueCollection> fertiElementValuesByPlot = new Dictionary<Guid, FertiElementValueCollection>();

        // For a null or empty list no query runs, and Value becomes an empty dictionary.
        if (!plotIds.IsNullOrEmpty())
        {
            foreach (var plotId in plotIds)
            {
                // Dictionary.Add throws on a repeated id, so plotIds has to hold distinct ids.
                fertiElementValuesByPlot.Add(plotId, new FertiElementValueCollection());
            }

            using (DataAccessSession<SqlDataExceptionHandlerFertiPlot> session = new DataAccessSession<SqlDataExceptionHandlerFertiPlot>(connect, result))
            {
                #region DoseBeforeIntake

                // The CTE gives the method code per ferti plot and element, and the LEFT JOIN
                // keeps results that have no method. The dose is returned only when the ferti
                // plot's crop is the plot's current crop, otherwise NULL.
                string sqlQuery = @"
;WITH CTE (FertiPlotId, MethodCode, FertiElement, DomainId)
AS
(
	SELECT 
	PV.FertiPlot_FertiMethod.FertiPlotId
	,PV.FertiMethod.Code
	,PV.FertiMethod.FertiElementId
	,PV.FertiPlot_FertiMethod.DomainId
	FROM PV.FertiPlot
	JOIN PV.FertiPlot_FertiMethod ON PV.FertiPlot_FertiMethod.FertiPlotId = PV.FertiPlot.Id AND PV.FertiPlot_FertiMethod.DomainId = PV.FertiPlot.DomainId
	JOIN PV.FertiMethod ON PV.FertiMethod.Id = PV.FertiPlot_FertiMethod.FertiMethodId
	WHERE PV.FertiPlot.PlotId IN (SELECT Id FROM @PlotIds)
	AND PV.FertiPlot.DomainId = @DomainId
)
SELECT FP.PlotId,
CASE WHEN (P.CropId = FP.CropId) THEN FPR.DoseBeforeIntake
	 ELSE Null 
END AS DoseBeforeIntake, 
    FPR.FertiElementId,
    CTE.MethodCode as MethodCode
FROM PV.FertiPlotResult FPR
    JOIN PV.FertiPlot FP ON (FP.Id = FPR.FertiPlotId AND FP.DomainId = FPR.DomainId)
    JOIN PV.Plot P ON (P.Id = FP.PlotId AND P.DomainId = FP.DomainId)
	LEFT OUTER JOIN CTE ON CTE.FertiPlotId = FPR.FertiPlotId AND CTE.DomainId = FP.DomainId AND CTE.FertiElement = FPR.FertiElementId 
WHERE FP.PlotId IN (SELECT Id FROM @PlotIds)
    AND FPR.DomainId = @DomainId;";

                using (DataAccessCommand cmd = session.CreateSqlCommand(sqlQuery))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                    using (DataAccessReaderResult dataReader = cmd.ExecuteReader())
                    {
                        if (result.IsSuccess)
                        {
                            while (dataReader.Read())
                            {
                                Guid plotId = dataReader.GetGuidValue("PlotId");
                                decimal? doseBeforeIntake = dataReader.GetNullableValue<decimal>("DoseBeforeIntake");
                                int fertiElementValue = dataReader.GetValue<int>("FertiElementId");
                                // The element id is turned into the enum through its invariant
                                // string form.
                                FertiElements fertiElement = fertiElementValue.ToString(CultureInfo.InvariantCulture).EnumValueOf<FertiElements>();
                                // A result without a method comes back as NULL from the LEFT JOIN
                                // and is stored as an empty string.
                                string methodCode = dataReader.GetValue("MethodCode", string.Empty);

                                // The query filters on @PlotIds, so every returned plot id is
                                // already a key.
                                fertiElementValuesByPlot[plotId].Add(new FertiElementValue() { FertiElement = fertiElement, Value = doseBeforeIntake, MethodCode = methodCode });
                            }
                        }
                    }
                }
                #endregion

                #region Settings PPF & Méthode N
                // HasFlag lets a combined status run this query when either Initial or Running is
                // set.
                if (actionStatuses.HasFlag(ActionStatuses.Initial) || actionStatuses.HasFlag(ActionStatuses.Running))
                {
                    // Picks N methods (element id 1) of the Lanlavik domain with one of the listed
                    // main formulas, for plots whose kind id is 1 or 2 and whose crop matches the
                    // ferti plot.
                    string query = @"SELECT FP.PlotId,
    P.CorrectedRemains, /* Dose reliquat corrigé */
    FPR.RemainsAfterWinter, /* Reliquat PPF */
    FPR.UseApparentCoeff /* CAU N */
FROM PV.FertiPlotResult FPR
    JOIN PV.FertiPlot FP ON(FP.Id = FPR.FertiPlotId AND FP.DomainId = FPR.DomainId)
    JOIN PV.Plot P ON(P.Id = FP.PlotId AND P.DomainId = FP.DomainId)
    JOIN PV.Plot_FertiMethod P_FM ON P_FM.PlotId = P.Id AND P_FM.DomainId = P.DomainId
    JOIN PV.FertiMethod FM ON FM.Id = P_FM.FertiMethodId AND FPR.FertiElementId = FM.FertiElementId
WHERE FP.PlotId IN(SELECT Id FROM @PlotIds)
    AND FPR.DomainId = @DomainId
    AND FP.CropId = P.CropId /* Les cultures doivent être identiques */
    AND P.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds) 
    AND FM.DomainId = @LanlavikDomainId
    AND FM.FertiElementId = 1 /* Seul l'élément N nous intéresse*/
    AND FM.MainFormulaCode IN (SELECT Code FROM @MainFormulaCodes);";

                    using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                        cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                        cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", new HashSet<int>() { 1, 2 }));
                        // Being a HashSet, the set holds each code once even when listed twice.
                        cmd.Parameters.Add(SqlQueryService.CreateStringTableParameter("@MainFormulaCodes", new HashSet<string>() { FertiMainFormulaCode.F_X_CAUCAPSW, FertiMainFormulaCode.F_X_CAUMSW, FertiMainFormulaCode.F_X_GBRET_GC, FertiMainFormulaCode.F_X_GBRET_LEGINDUST, FertiMainFormulaCode.F_X_NF, FertiMainFormulaCode.F_X_CAUMSW, FertiMainFormulaCode.F_X_PCN }));

                        using (DataAccessReaderResult dataReader = cmd.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                Guid plotId = dataReader.GetGuidValue("PlotId");
                                // First throws InvalidOperationException when the plot has no N
                                // entry, so each row here relies on the N result loaded above.
                                var nElement = fertiElementValuesByPlot[plotId].First(fev => fev.FertiElement == FertiElements.N);
                                if (nElement != null)
                                {
                                    // Removing and inserting at index 0 moves the updated N entry
                                    // to the front of the plot's collection.
                                    fertiElementValuesByPlot[plotId].Remove(nElement);
                                    nElement.CorrectedRemains = dataReader.GetNullableValue<int>("CorrectedRemains");
                                    nElement.RemainsAfterWinter = dataReader.GetNullableValue<decimal>("RemainsAfterWinter");
                                    nElement.AppCoeffUse = dataReader.GetNullableValue<decimal>("UseApparentCoeff");
                                    fertiElementValuesByPlot[plotId].Insert(0, nElement);
                                }
                            }
                        }
                    }
                }
                #endregion

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        // Value is assigned even when the result reports a failure, holding whatever was filled
        // before it.
        result.Value = fertiElementValuesByPlot;

        return result;
    }
}
}
