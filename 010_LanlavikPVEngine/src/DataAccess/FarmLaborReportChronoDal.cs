/*
 * Runs SELECT queries for a labor report built from actions, their plots and the workers attached
 * to them, and returns each result as an in-memory IDataReader. Each public loader follows the
 * same sequence. It creates a typed DataTable and opens a DataAccessSession on Connect with the
 * shared BR. It then builds SQL text from the filter, adds the matching parameters, copies every
 * row into the table, completes the session if BR reports success, and returns a reader over the
 * table. LoadMonths yields the first day of each month that has matching actions, LoadActions
 * yields one aggregated row per action, optionally for one month, and LoadActionPlots yields plot
 * lines, optionally for one action.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;

using Lanlavik.PV.Common.Action;
using Action = Lanlavik.PV.Common.Action.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.DalFilters;

namespace Lanlavik.PV.Engine.DataAccess
{
  public class FarmLaborReportChronoDal
  {
    #region Properties

    BusinessResult _br;
    /// <summary>
    /// Created on first read, so the getter never returns null; assigning null just makes the next
    /// read create a fresh BusinessResult. The same instance goes to every session this object
    /// opens, and each loader checks its IsSuccess after reading.
    /// </summary>
    public BusinessResult BR
    {
      get
      {
        if (_br == null)
        {
          _br = new BusinessResult();
        }
        return _br;
      }
      set
      {
        _br = value;
      }
    }

    public ConnectBase Connect { get; set; }

    #endregion

    #region Méthodes publiques

    /// <summary>
    /// Returns one row per calendar month that holds the EndingDate of at least one matching
    /// action, oldest first. The reader is built over the filled DataTable after the session is
    /// disposed, so reading it needs no open session.
    /// </summary>
    public IDataReader LoadMonths(FarmLaborReportFilter filter, string orderBy)
    {
      DataTable dt = CreateDataTableMonths();
      using (DataAccessSession<SqlDataExceptionHandler<Action>> dsa = new DataAccessSession<SqlDataExceptionHandler<Action>>(Connect, BR))
      {
        DataAccessCommand dsc = dsa.CreateSqlCommand(GetLoadMonthsQuery(filter));
        SetLoadMonthsParameters(dsc.Parameters, filter);

        using (DataAccessReaderResult reader = dsc.ExecuteReader())
        {
          while (reader.Read())
          {
            LoadMonthsRead(reader, dt);
          }
        }
        // Complete is called only when BR reports success; on failure the session is disposed
        // without it.
        if (BR.IsSuccess)
        {
          dsa.Complete();
        }
      }
      return dt.CreateDataReader();
    }

    /// <summary>
    /// Rows.Add is positional, so the value order must match the column order from
    /// CreateDataTableMonths.
    /// </summary>
    private static void LoadMonthsRead(DataAccessReaderResult reader, DataTable dt)
    {
      dt.Rows.Add(
      SqlQueryService.GetDateFromDataReader(reader, "DATE_MOIS")
      );
    }
    /// <summary>
    /// Must add exactly the parameters GetLoadMonthsQuery references; each condition here mirrors
    /// one there. PeriodKindId 1 filters by date range, 2 by harvest year, and any other value adds
    /// no period filter.
    /// </summary>
    private static void SetLoadMonthsParameters(IDataParameterCollection parameters, FarmLaborReportFilter filter)
    {
      parameters.Add(SqlQueryService.CreateDomainIdParameter());

      parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", 1));

      if (filter.PeriodKindId == 1)
      {
        parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", filter.StartingDate));
        parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", filter.EndingDate));
      }
      else if (filter.PeriodKindId == 2)
      {
        // Casting the nullable id throws InvalidOperationException when HarvestYearId has no
        // value, so period kind 2 needs it set.
        parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", (Guid)filter.HarvestYearId));
      }

      if (filter.FarmLaborIds != null && filter.FarmLaborIds.Count > 0)
      {
        parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmlaborIds", filter.FarmLaborIds));
      }
      // PageBreak 2 limits the report to ParentFarmId alone, which must then have a value for the
      // cast; any other value uses SelectedFarmIds. @FarmIds is always added because the query
      // always filters on it.
      if (filter.PageBreak == 2)
      {
        parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", new List<Guid> { (Guid)filter.ParentFarmId }));
      }
      else
      {
        parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", filter.SelectedFarmIds));
      }
    }

    private static string GetLoadMonthsQuery(FarmLaborReportFilter filter)
    {
      StringBuilder query = new StringBuilder();

      // DATEADD moves EndingDate back to the first of its month: an action ending on day 17 gives
      // -17 + 1 = -16 days, landing on day 1. DISTINCT then merges all actions of one month into a
      // single row.
      query.AppendLine(@"SELECT DISTINCT DATEADD(day, - DAY(A.EndingDate) + 1, CAST(A.EndingDate as date)) AS DATE_MOIS
FROM PV.Action A
INNER JOIN PV.ActionSupport ACS ON (A.Id = ACS.ActionId AND A.DomainId = ACS.DomainId)
INNER JOIN PV.ActionSupport_Third AST ON (ACS.ActionId = AST.ActionId AND ACS.SupportId = AST.SupportId AND ACS.DomainId = ast.DomainId)
INNER JOIN PV.Plot P ON (ACS.SupportId = P.SupportId AND ACS.DomainId = P.DomainId)
WHERE A.ActionStatusId = @ActionStatusId
AND A.DomainId = @DomainId
");
      // Both dates must fall inside the range, so an action crossing either bound is left out.
      if (filter.PeriodKindId == 1)
      {
        query.AppendLine(@"
AND A.StartingDate >= @StartingDate
AND A.EndingDate <= @EndingDate
");
      }
      else if (filter.PeriodKindId == 2)
      {
        query.AppendLine(@"
AND A.HarvestYearId = @HarvestYearId");
      }

      if (filter.FarmLaborIds != null && filter.FarmLaborIds.Count > 0)
      {
        query.AppendLine(@"
AND AST.ThirdId IN (SELECT Id FROM @FarmLaborIds)");
      }
      // The farm filter is appended last because ORDER BY has to close the statement.
      query.AppendLine(@"
AND P.FarmId IN (SELECT Id FROM @FarmIds)
ORDER BY DATE_MOIS;");

      return query.ToString();
    }

    private static DataTable CreateDataTableMonths()
    {
      return new DataTable
      {
        Locale = CultureInfo.CurrentCulture,
        Columns =
          {
            { "DATE_MOIS", typeof(DateTime)},
          }
      };
    }
    /// <summary>
    /// Returns one row per action with worked surface, labor duration and cost summed over all of
    /// its plot and worker rows that pass the filter.
    /// </summary>
    public IDataReader LoadActions(FarmLaborReportFilter filter, string orderBy)
    {
      DataTable dt = CreateDataTableActions();
      using (DataAccessSession<SqlDataExceptionHandler<Action>> dsa = new DataAccessSession<SqlDataExceptionHandler<Action>>(Connect, BR))
      {
        DataAccessCommand dsc = dsa.CreateSqlCommand(GetLoadActionsQuery(filter));
        SetLoadActionsParameters(dsc.Parameters, filter);

        using (DataAccessReaderResult reader = dsc.ExecuteReader())
        {
          while (reader.Read())
          {
            LoadActionsRead(reader, dt);
          }
        }
        if (BR.IsSuccess)
        {
          dsa.Complete();
        }
      }
      return dt.CreateDataReader();
    }

    private static void LoadActionsRead(DataAccessReaderResult reader, DataTable dt)
    {
      dt.Rows.Add(
      SqlQueryService.GetDateFromDataReader(reader, "DATE_DEBUT"),
      SqlQueryService.GetDateFromDataReader(reader, "DATE_FIN"),
      SqlQueryService.GetNullableIntFromDataReader(reader, "ORDRE_SAISIE"),
      SqlQueryService.GetStringFromDataReader(reader, "NOM_OPERATION"),
      SqlQueryService.GetNullableDateFromDataReader(reader, "HEURE_DEBUT"),
      SqlQueryService.GetNullableDateFromDataReader(reader, "HEURE_FIN"),
      SqlQueryService.GetNullableDecimalFromDataReader(reader, "SURFACE"),
      SqlQueryService.GetNullableDecimalFromDataReader(reader, "DUREE"),
      SqlQueryService.GetNullableDecimalFromDataReader(reader, "COUT_TOTAL"),
      SqlQueryService.GetGuidFromDataReader(reader, "IDT_INTERV")
      );
    }
    private static void SetLoadActionsParameters(IDataParameterCollection parameters, FarmLaborReportFilter filter)
    {
      parameters.Add(SqlQueryService.CreateDomainIdParameter());

      parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", 1));

      if (filter.PeriodKindId == 1)
      {
        parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", filter.StartingDate));
        parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", filter.EndingDate));
      }
      else if (filter.PeriodKindId == 2)
      {
        parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", (Guid)filter.HarvestYearId));
      }

      if (filter.FarmLaborIds != null && filter.FarmLaborIds.Count > 0)
      {
        parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmlaborIds", filter.FarmLaborIds));
      }
      if (filter.PageBreak == 2)
      {
        parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", new List<Guid> { (Guid)filter.ParentFarmId }));
      }
      else
      {
        parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", filter.SelectedFarmIds));
      }
      if (filter.CurrentMonth.HasValue)
      {
        parameters.Add(SqlQueryService.CreateDateParameter("@CurrentMonth", filter.CurrentMonth.Value));
      }
    }

    private static string GetLoadActionsQuery(FarmLaborReportFilter filter)
    {
      StringBuilder query = new StringBuilder();

      // HEURE_DEBUT and HEURE_FIN keep the remainder of StartTime or FinishTime divided by 10000
      // and add that many minutes to midnight of the SQL base date, so 480 becomes 08:00.
      // COUT_TOTAL uses Duration times the worker's price when PieceWorkPayement is null or 0, so
      // Duration 3 at Price 12 gives 36. Otherwise it uses Quantity times PieceWorkPrice, counting
      // missing values as 0. The worker price row is matched on the action's EndingDate, with a
      // null bound left open.
      query.AppendLine(@"SELECT A.StartingDate AS DATE_DEBUT, A.EndingDate AS DATE_FIN, A.ActionOrder AS ORDRE_SAISIE, O.Name AS NOM_OPERATION, A.Id AS IDT_INTERV
, dateadd(minute, (A.StartTime) % 10000, cast('00:00' as datetime)) AS HEURE_DEBUT , dateadd(minute, (A.FinishTime) % 10000, cast('00:00' as datetime)) AS HEURE_FIN, Sum(ACS.WorkedSurface) AS SURFACE, Sum(AST.Duration) AS DUREE
, Sum(CASE WHEN OP.PieceWorkPayement IS NULL OR OP.PieceWorkPayement = 0 THEN AST.Duration * ISNULL(TP.Price, 0) ELSE ISNULL(AST.Quantity, 0) * ISNULL(OP.PieceWorkPrice, 0) END) AS COUT_TOTAL
FROM PV.Action A
INNER JOIN PV.ActionSupport ACS ON (A.Id = ACS.ActionId AND A.DomainId = ACS.DomainId)
INNER JOIN PV.ActionSupport_Third AST ON (ACS.ActionId = AST.ActionId AND ACS.SupportId = AST.SupportId AND ACS.DomainId = ast.DomainId)
INNER JOIN PV.Plot P ON (ACS.SupportId = P.SupportId AND ACS.DomainId = P.DomainId)
INNER JOIN PV.Operation O ON (A.OperationId = O.Id AND A.DomainId = O.DomainId)
LEFT OUTER JOIN PV.OperationPrice OP ON (O.Id = OP.OperationId AND A.HarvestYearId = OP.HarvestYearId AND A.FarmGroupId = OP.FarmGroupId AND O.DomainId = OP.DomainId)
INNER JOIN PV.Third T ON (AST.ThirdId = T.Id AND AST.DomainId = T.DomainId)
LEFT OUTER JOIN PV.ThirdPrice TP ON (T.Id = TP.ThirdId AND (TP.StartingDate IS NULL OR A.EndingDate >= TP.StartingDate) AND (TP.EndingDate IS NULL OR A.EndingDate <= TP.EndingDate) AND T.DomainId = TP.DomainId)
WHERE A.ActionStatusId = @ActionStatusId
AND A.DomainId = @DomainId
");

      if (filter.PeriodKindId == 1)
      {
        query.AppendLine(@"
AND A.StartingDate >= @StartingDate
AND A.EndingDate <= @EndingDate
");
      }
      else if (filter.PeriodKindId == 2)
      {
        query.AppendLine(@"
AND A.HarvestYearId = @HarvestYearId");
      }

      if (filter.FarmLaborIds != null && filter.FarmLaborIds.Count > 0)
      {
        query.AppendLine(@"
AND AST.ThirdId IN (SELECT Id FROM @FarmLaborIds)");
      }
      // With a first-of-month CurrentMonth, such as the values LoadMonths returns, the half-open
      // range keeps actions ending from that day up to, but not including, the same day one month
      // later, times of day included.
      if (filter.CurrentMonth.HasValue)
      {
        query.AppendLine(@"
AND (A.EndingDate >= @CurrentMonth AND A.EndingDate < DATEADD(month, 1, @CurrentMonth))");
      }
      // Every non-aggregated select expression, including the computed times, must be repeated in
      // GROUP BY; grouping on A.Id yields one row per action.
      query.AppendLine(@"
AND P.FarmId IN (SELECT Id FROM @FarmIds)
GROUP BY A.StartingDate, A.EndingDate, A.ActionOrder, O.Name, A.Id, dateadd(minute, (A.StartTime) % 10000, cast('00:00' as datetime)), dateadd(minute, (A.FinishTime) % 10000, cast('00:00' as datetime))
ORDER BY A.EndingDate, A.StartingDate, A.ActionOrder;");
      return query.ToString();
    }

    /// <summary>
    /// This column order fixes the positional order LoadActionsRead must use.
    /// </summary>
    private static DataTable CreateDataTableActions()
    {
      return new DataTable
      {
        Locale = CultureInfo.CurrentCulture,
        Columns =
          {
            { "DATE_DEBUT", typeof(DateTime)},
            { "DATE_FIN", typeof(DateTime)},
            { "ORDRE_SAISIE", typeof(int)},
            { "NOM_OPERATION", typeof(string)},
            { "HEURE_DEBUT", typeof(DateTime) },
            { "HEURE_FIN", typeof(DateTime) },
            { "SURFACE", typeof(decimal)},
            { "DUREE", typeof(decimal)},
            { "COUT_TOTAL", typeof(decimal)},
            { "IDT_INTERV", typeof(Guid)},
           
          }
      };
    }
    /// <summary>
    /// Returns one row per plot and worker pairing, ordered by SupportOrder. Unlike the other
    /// loaders it applies no action status, period or PageBreak filter, so without CurrentActionId
    /// it covers every matching action in the domain.
    /// </summary>
    public IDataReader LoadActionPlots(FarmLaborReportFilter filter, string orderBy)
    {
      DataTable dt = CreateDataTableActionPlots();
      using (DataAccessSession<SqlDataExceptionHandler<ActionSupport>> dsa = new DataAccessSession<SqlDataExceptionHandler<ActionSupport>>(Connect, BR))
      {
        DataAccessCommand dsc = dsa.CreateSqlCommand(GetLoadActionPlotsQuery(filter));
        SetLoadActionPlotsParameters(dsc.Parameters, filter);

        using (DataAccessReaderResult reader = dsc.ExecuteReader())
        {
          while (reader.Read())
          {
            LoadActionPlotsRead(reader, dt);
          }
        }
        if (BR.IsSuccess)
        {
          dsa.Complete();
        }
      }
      return dt.CreateDataReader();
    }

    private static void LoadActionPlotsRead(DataAccessReaderResult reader, DataTable dt)
    {
      dt.Rows.Add(
      SqlQueryService.GetNullableIntFromDataReader(reader, "ORDRE_SAISIE"),
      SqlQueryService.GetStringFromDataReader(reader, "NOM_PARCELLE"),
      SqlQueryService.GetStringFromDataReader(reader, "NOM_CULTURE"),
      SqlQueryService.GetNullableDecimalFromDataReader(reader, "SURFACE_PARCELLE"),
      SqlQueryService.GetNullableDecimalFromDataReader(reader, "SURFACE_TRAVAILLEE"),
      SqlQueryService.GetNullableDecimalFromDataReader(reader, "DUREE_MO")
      );
    }
    private static void SetLoadActionPlotsParameters(IDataParameterCollection parameters, FarmLaborReportFilter filter)
    {
      parameters.Add(SqlQueryService.CreateDomainIdParameter());
      if (filter.FarmLaborIds != null && filter.FarmLaborIds.Count > 0)
      {
        parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmlaborIds", filter.FarmLaborIds));
      }
      // Without CurrentActionId no @ActionId is added and the query gets no action condition.
      if (filter.CurrentActionId.HasValue)
      {
        parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", (Guid)filter.CurrentActionId));
      }
      // @FarmIds is optional here, unlike in the other loaders; the query builder uses the same
      // IsNotNullOrEmpty test so the parameter and its clause appear together.
      if (filter.SelectedFarmIds.IsNotNullOrEmpty())
      {
        parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", filter.SelectedFarmIds));
      }
    }

    private static string GetLoadActionPlotsQuery(FarmLaborReportFilter filter)
    {
      StringBuilder query = new StringBuilder();

      // The left join to Harvest keeps plots without a matching crop, giving a null Name for
      // NOM_CULTURE. The base WHERE ends on the domain test so the optional AND clauses below can
      // be appended in any combination.
      query.AppendLine(
@"SELECT ASU.WorkedSurface AS SURFACE_TRAVAILLEE
	, ASU.SupportOrder AS ORDRE_SAISIE
	, AST.Duration AS DUREE_MO
	, P.Name AS NOM_PARCELLE
	, P.Surface AS SURFACE_PARCELLE
	, H.Name AS NOM_CULTURE
  FROM PV.ActionSupport ASU
  INNER JOIN PV.ActionSupport_Third AST ON (ASU.ActionId = AST.ActionId AND ASU.SupportId = AST.SupportId AND ASU.DomainId = AST.DomainId)
  INNER JOIN PV.Support SU ON (ASU.SupportId = SU.Id AND ASU.DomainId = SU.DomainId)
  INNER JOIN PV.Plot P ON (SU.Id = P.SupportId AND SU.DomainId = P.DomainId)
  LEFT OUTER JOIN PV.Harvest H ON (P.CropId = H.Id AND P.DomainId = H.DomainId)
  WHERE ASU.DomainId = @DomainId  " );
      if (filter.FarmLaborIds != null && filter.FarmLaborIds.Count > 0)
      {
        query.AppendLine(@"
AND AST.ThirdId IN (SELECT Id FROM @FarmLaborIds)");
      }
      if (filter.CurrentActionId.HasValue)
      {
        query.AppendLine(@"
AND ASU.ActionId = @ActionId");
      }
      if (filter.SelectedFarmIds.IsNotNullOrEmpty())
      {
        query.AppendLine(@"
AND P.FarmId IN (SELECT Id FROM @FarmIds)");
      }
      // Each optional fragment is written by AppendLine, so ORDER BY always starts on its own
      // line.
      query.AppendLine(@"ORDER BY ORDRE_SAISIE");

      return query.ToString();
    }

    /// <summary>
    /// Column order must match the argument order in LoadActionPlotsRead.
    /// </summary>
    private static DataTable CreateDataTableActionPlots()
    {
      return new DataTable
      {
        Locale = CultureInfo.CurrentCulture,
        Columns =
          {
            { "ORDRE_SAISIE", typeof(int)},
            { "NOM_PARCELLE", typeof(string)},
            { "NOM_CULTURE", typeof(string)},
            { "SURFACE_PARCELLE", typeof(decimal)},
            { "SURFACE_TRAVAILLEE", typeof(decimal)},
            { "DUREE_MO", typeof(decimal)},
          }
      };
    }
    #endregion
  }
}
