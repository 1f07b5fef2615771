/*
 * Fills the "Parcelle_intervention_prod_recoltes_mouvement" report iteration with movement rows of
 * harvests. InitCycleWithParameters first looks for a PlotActionSupportHarvestIterationRequest
 * parent and takes its support, action and harvest ids, with _byAction set to false. Failing that,
 * it looks for an ActionTotalHarvestIterationRequest parent and takes its action and crop ids,
 * with _byAction set to true. NeedIterationData maps these fields into an
 * ActionSupportHarvestMovementPrintingFilter and loads the rows into e.DataSource. With neither
 * parent present, the fields keep their earlier values.
 */
using System;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Reporting.Data.Behaviors.Request;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
  /// <summary>
  /// Itérateur des mouvements des apports
  /// </summary>
  public class PlotActionSupportHarvestMovementIterationRequest : IterationRequestBase
  {
    #region private fields

    /// <summary>
    /// Identifiant du support
    /// </summary>
    private Guid? _supportId;

    /// <summary>
    /// Identifiant de l'intervention
    /// </summary>
    private Guid? _actionId;

    /// <summary>
    /// Identifiant de la culture
    /// </summary>
    private Guid? _harvestId;

    /// <summary>
    /// Flag pour savoir si on lit les apports totaux
    /// </summary>
    private bool _byAction;

    #endregion

    #region public properties

    /// <summary>
    /// Nom de la requête
    /// </summary>
    public override string Name
    {
      get { return StaticName; }
    }

    /// <summary>
    /// Nom de la requête
    /// </summary>
    public new static string StaticName
    {
      get { return "Parcelle_intervention_prod_recoltes_mouvement"; }
    }

    #endregion

    #region public methods

    /// <inheritdoc />
    public override void InitCycleWithParameters(Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
    {
      // This iteration never provides a data context id.
      idForDataContext = null;

      var plotIterationQuantityPerHa = GetParentIterationInTree(PlotActionSupportHarvestIterationRequest.StaticName, iteration);
      // A parent with no current record is treated as absent, which sends the lookup to the
      // action-total parent.
      if (plotIterationQuantityPerHa != null && plotIterationQuantityPerHa.CurrentDataRecord != null)
      {
        // The casts to Guid? accept null but throw on DBNull.
        this._supportId = (Guid?)plotIterationQuantityPerHa.CurrentDataRecord["PINTERVPRODREC_SUPPORTID"];
        this._actionId = (Guid?)plotIterationQuantityPerHa.CurrentDataRecord["PINTERVPRODREC_INTERVID"];
        // The harvest id comes from the parent's DataSource reader through a nullable helper, not
        // from CurrentDataRecord.
        this._harvestId = SqlQueryService.GetNullableGuidFromDataReader(plotIterationQuantityPerHa.DataSource, "PINTERVPRODREC_IDT");

        // false marks rows tied to a single support, as opposed to the action-total case below.
        this._byAction = false;
      }
      else
      {
        // The action-total parent is consulted only when no harvest parent with a current row
        // exists.
        var actionTotalRecoltIteration = GetParentIterationInTree(ActionTotalHarvestIterationRequest.StaticName, iteration);
        if (actionTotalRecoltIteration != null && actionTotalRecoltIteration.CurrentDataRecord != null)
        {
          this._actionId = (Guid?)actionTotalRecoltIteration.CurrentDataRecord["IDT_INTERV"];
          // In this case the crop id of the total row fills the harvest id.
          this._harvestId = (Guid?)actionTotalRecoltIteration.CurrentDataRecord["IDT_CULTURE"];
          this._byAction = true;
        }
      }
    }

    /// <inheritdoc />
    public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
    {
      if (e.Iteration.Name == this.Name)
      {
        try
        {
          Data.BusinessResult msgRes = new Data.BusinessResult();

          // Ids flagged by IsNullOrEmpty are sent as Guid.Empty. For example, in the action-total
          // case, a support that was never set goes out as Guid.Empty along with ByAction true.
          ActionSupportHarvestMovementPrintingFilter filters = new ActionSupportHarvestMovementPrintingFilter() { ActionId = this._actionId.IsNullOrEmpty() ? System.Guid.Empty : this._actionId.Value, HarvestId = this._harvestId.IsNullOrEmpty() ? System.Guid.Empty : this._harvestId.Value, SupportId = this._supportId.IsNullOrEmpty() ? System.Guid.Empty : this._supportId.Value, ByAction = _byAction };

          // Ordering comes only from the iteration's SortDescriptions, since no sort columns are
          // passed.
          e.DataSource = DataAccessDalService.LoadPlotActionSupportHarvestMovement(filters, GetOrderBy(e.Iteration.SortDescriptions, null, this), null, msgRes);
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

    #endregion
  }
}
