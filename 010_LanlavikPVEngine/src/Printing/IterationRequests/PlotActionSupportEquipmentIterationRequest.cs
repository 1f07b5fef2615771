/*
 * Fills the "Parcelle_intervention_materiels" report iteration with equipment rows for one action
 * and support. InitCycleWithParameters looks for parent iterations in a fixed order: plot action,
 * then action plot, then action. It takes ids from the first one that has a current record. Only
 * the first two give a support id, and the action parent gives only an action id. InitCycle stores
 * the pair in ActionId and SupportId, which NeedIterationData copies into a
 * PlotActionSupportEquipmentFilter. Callers can also call InitCycle directly instead of resolving
 * the ids from the iteration tree.
 */
using System;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
  /// <summary>
  /// Requête pour la liste des matériels d'une intervention par parcelles
  /// </summary>
  public class PlotActionSupportEquipmentIterationRequest : IterationRequestBase
  {
    /// <summary>
    /// Nom de la requête
    /// </summary>
    public override string Name
    {
      get { return StaticName; }
    }

    /// <summary>
    /// Nom de la requête fixe
    /// </summary>
    public static new string StaticName
    {
      get { return "Parcelle_intervention_materiels"; }
    }

    /// <summary>
    /// Identifiant du support donné en entrée
    /// </summary>
    public Guid? SupportId { get; set; }

    /// <summary>
    /// Identifiant de l'action donnée en entrée
    /// </summary>
    public Guid? ActionId { get; set; }

    /// <inheritdoc />
    public override void InitCycleWithParameters(Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
    {
      // This iteration never provides a data context id.
      idForDataContext = null;

      Guid? actionId = null;
      Guid? supportId = null;

      var plotActionIteration = GetParentIterationInTree(PlotActionIterationRequest.StaticName, iteration);
      // A parent that has no current record counts as absent, so the search moves on to the next
      // candidate.
      if (plotActionIteration != null && plotActionIteration.CurrentDataRecord != null)
      {
        // A cast to Guid? accepts null, but a DBNull value throws InvalidCastException.
        actionId = (Guid?)plotActionIteration.CurrentDataRecord["PINTERV_IDINTERV"];
        supportId = (Guid?)plotActionIteration.CurrentDataRecord["PINTERV_IDSUPPORT"];
      } //else actionPlot
      else
      {
        var actionPlotIteration = GetParentIterationInTree(ActionPlotIterationRequest.StaticName, iteration);
        if (actionPlotIteration != null && actionPlotIteration.CurrentDataRecord != null)
        {
          actionId = (Guid?)actionPlotIteration.CurrentDataRecord["INTERVPARC_INTERVIDT"];
          supportId = (Guid?)actionPlotIteration.CurrentDataRecord["INTERVPARC_SUPPORTID"];
        } //else parcellar action
        else
        {
          var actionIteration = GetParentIterationInTree(ActionIterationRequest.StaticName, iteration);
          if (actionIteration != null && actionIteration.CurrentDataRecord != null)
          {
            // Unlike the casts above, `as` yields null for a DBNull or non-Guid value instead of
            // throwing, and the support id stays null.
            actionId = actionIteration.CurrentDataRecord["INTERV_IDT"] as Guid?;
          }
        }
      }

      // InitCycle runs on every path, so when no parent matches, both properties are overwritten
      // with null.
      this.InitCycle(actionId, supportId);
    }

    /// <summary>
    /// Initialise l'itération
    /// </summary>
    /// <param name="actionId">Action d'intervention</param>
    /// <param name="supportId">Support d'intervention</param>
    public void InitCycle(Guid? actionId, Guid? supportId)
    {
      // The two properties are the only state NeedIterationData reads, so calling InitCycle fully
      // sets up the next load.
      this.ActionId = actionId;
      this.SupportId = supportId;
    }

    /// <inheritdoc />
    public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
    {
      if (e.Iteration.Name == this.Name)
      {
        try
        {
          PlotActionSupportEquipmentFilter filters;
          Data.BusinessResult msgRes = new Data.BusinessResult();
          System.Collections.Generic.List<Data.FormatState.SortedColumn> sortColumns = null;
          // Both ids go to the filter as they are, null included.
          filters = new PlotActionSupportEquipmentFilter() { SupportId = this.SupportId, ActionId = this.ActionId };
          // The result is cast to SqlDataReader; any other return type throws
          // InvalidCastException, which goes to the handler.
          e.DataSource = (SqlDataReader)new DataAccessDalService().LoadPlotActionSupportEquipment(filters, GetOrderBy(e.Iteration.SortDescriptions, sortColumns, this), null, msgRes);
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
      // This returns true on every path, including after a handled exception.
      return true;
    }
  }
}
