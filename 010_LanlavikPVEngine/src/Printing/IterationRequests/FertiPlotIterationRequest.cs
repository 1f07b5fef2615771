/*
 * Fills the "Parcelle_fumure" report iteration with fertilisation rows. When the iteration sits
 * under a plot iteration, InitCycleWithParameters reads the current plot id, and
 * InitCycleFromPlotId queries that plot's PV.FertiPlot ids within the current domain and stores
 * them in CycleIds. NeedIterationData then builds a FertiPlotPrintingFilter from SelectedIds, or
 * from CycleIds when SelectedIds is empty, and puts the loaded rows in e.DataSource. Requests for
 * any other iteration name go to NeedOtherIteration. Failures in both steps go to
 * IterationExceptionHandler instead of being thrown.
 */
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
  /// <summary>
  /// Requête pour la liste des fertilisations par parcelles
  /// </summary>
  public class FertiPlotIterationRequest : IterationRequestBase
  {
    /// <summary>
    /// Nom de la requête
    /// </summary>
    public override string Name
    {
      // Returning the fixed StaticName lets NeedIterationData match this instance against report
      // iterations by name.
      get { return StaticName; }
    }

    /// <summary>
    /// Nom de la requête fixe
    /// </summary>
    public static new string StaticName
    {
      get { return "Parcelle_fumure"; }
    }

    /// <inheritdoc />
    public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
    {
      // This uses ordinal, case-sensitive string equality, so only an iteration named exactly
      // "Parcelle_fumure" is filled here.
      if (e.Iteration.Name == this.Name)
      {
        try
        {
          FertiPlotPrintingFilter filters;
          Data.BusinessResult msgRes = new Data.BusinessResult();
          List<Data.FormatState.SortedColumn> sortColumns = null;

          List<Guid> ids = new List<Guid>();

          // Ids are picked by priority: SelectedIds, then CycleIds, then an empty list when
          // neither has entries.
          if ((this.SelectedIds != null) && (this.SelectedIds.Count > 0))
          {
            ids = this.SelectedIds;
          }
          else if ((this.CycleIds != null) && (this.CycleIds.Count > 0))
          {
            ids = this.CycleIds;
          }

          filters = new FertiPlotPrintingFilter() { FertiPlotIds = ids };

          // sortColumns is still null here, so the ordering depends only on the iteration's
          // SortDescriptions as handled by GetOrderBy.
          e.DataSource = new DataAccessDalService().LoadFertiPlot(filters, GetOrderBy(e.Iteration.SortDescriptions, sortColumns, this), null, msgRes);
        }
        catch (Exception err)
        {
          new IterationExceptionHandler().Analyze(err, this);
        }
      }
      else
      {
        NeedOtherIteration(this.Name, sender, e);
      }
      // This returns true on every path, including after an exception has been passed to the
      // handler.
      return true;
    }

    /// <summary>
    /// Initialise le cycle en fonction d'une parcelle
    /// </summary>
    /// <param name="iteration">Itération en cours</param>
    /// <param name="idForDataContext">Identifiant de la parcelle en cours</param>
    public override void InitCycleWithParameters(Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
    {
      idForDataContext = null;
      var plotIteration = GetParentIterationInTree(PlotIterationRequest.StaticName, iteration);
      if (plotIteration != null)
      {
        // This unboxing cast throws if the column holds DBNull or a non-Guid value, and this
        // method has no catch around it.
        idForDataContext = (Guid)plotIteration.CurrentDataRecord["PARC_IDT"];
        InitCycleFromPlotId(idForDataContext.Value);
      }

    }

    /// <summary>
    /// Charge la liste des fertilisations pour une parcelle
    /// </summary>
    /// <param name="plotId">Identifiant de la parcelle</param>
    /// <returns>nombre de fertilisations trouvées</returns>
    public int InitCycleFromPlotId(Guid plotId)
    {
      // SelectedIds is cleared so that NeedIterationData falls back to the CycleIds found below.
      this.SelectedIds = null;
      List<Guid> fertiErrorIds = new List<Guid>();

      try
      {
        // The plot and domain values go in as SQL parameters. PlotId is selected but only Id is
        // read.
        string sql = $@"SELECT
                                        PV.FertiPlot.Id,
                                        PV.FertiPlot.PlotId                                                                             
                                    FROM
                                        PV.FertiPlot 
                                    WHERE
                                        PV.FertiPlot.PlotId = @PlotId
                                        AND
                                        PV.FertiPlot.DomainId = @DomainId ";
        SqlCommand cmd = Connect.CreateSqlCommand(sql);
        cmd.Parameters.Clear();
        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));

        using (SqlDataReader dr = cmd.ExecuteReader())
        {
          while (dr.Read())
          {
            fertiErrorIds.Add(SqlQueryService.GetGuidFromDataReader(dr, "Id"));
          }
          dr.Close();
        }
      }
      catch (Exception err)
      {
        new IterationExceptionHandler().Analyze(err, this);
      }

      // CycleIds is replaced only when rows were found. The return value is the row count: three
      // fertilisations give 3, and a failed query gives 0 after the handler runs.
      if (fertiErrorIds.Count > 0)
      {
        this.CycleIds = fertiErrorIds;
      }

      return fertiErrorIds.Count;
    }
  }
}
