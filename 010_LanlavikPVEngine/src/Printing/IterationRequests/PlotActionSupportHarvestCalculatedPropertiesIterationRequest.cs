/*
 * Fills the "Parcelle_interventions_prod_recoltes_champs_calcules" report iteration with
 * calculated values for one harvest row. InitCycleWithParameters copies the action, support and
 * harvest ids of the current row of the parent harvest iteration into private fields.
 * NeedIterationData turns those fields into a filter, together with the names of the fields the
 * report iteration declares. It then loads the values through the request's own Connect. The
 * fields keep their previous values when no such parent exists, so InitCycleWithParameters must
 * run for each parent row before its data is requested.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Reporting.Data.Behaviors.Request;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
  /// <summary>
  /// Itérateur des propriétés calculées des apports
  /// </summary>
  public class PlotActionSupportHarvestCalculatedPropertiesIterationRequest : IterationRequestBase
  {
    #region private fields

    /// <summary>
    /// Identifiant de l'action
    /// </summary>
    private Guid? _actionId;

    /// <summary>
    /// Identifiant de la récolte
    /// </summary>
    private Guid? _harvestId;

    /// <summary>
    /// Identifiant du support
    /// </summary>
    private Guid? _supportId;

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
    public static new string StaticName
    {
      get { return "Parcelle_interventions_prod_recoltes_champs_calcules"; }
    }

    #endregion

    #region public methods

    /// <summary>
    /// Initialise les identifiants de l'itération
    /// </summary>
    /// <remarks>Implémentation uniquement sur l'itérateur PlotActionSupportHarvestIterationRequest pour le moment</remarks>
    public override void InitCycleWithParameters(Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
    {
      // This iteration never provides a data context id.
      idForDataContext = null;

      // Only the PlotActionSupportHarvestIterationRequest parent is looked up; any other parent
      // leaves the ids unchanged.
      var plotActionSupportHarvestIterationRequest = GetParentIterationInTree(PlotActionSupportHarvestIterationRequest.StaticName, iteration);
      if (plotActionSupportHarvestIterationRequest != null)
      {
        // The casts to Guid? accept null but throw on DBNull.
        this._actionId = (Guid?)plotActionSupportHarvestIterationRequest.CurrentDataRecord["PINTERVPRODREC_INTERVID"];
        this._supportId = (Guid?)plotActionSupportHarvestIterationRequest.CurrentDataRecord["PINTERVPRODREC_SUPPORTID"];
        // The harvest id is read from the parent's DataSource reader with a nullable helper, not
        // from CurrentDataRecord.
        this._harvestId = SqlQueryService.GetNullableGuidFromDataReader(plotActionSupportHarvestIterationRequest.DataSource, "PINTERVPRODREC_IDT");
      }
    }

    /// <inheritdoc />
    public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
    {
      if (e.Iteration.Name == this.Name)
      {
        try
        {
          PlotActionSupportHarvestCalculatedPropertiesPrintingFilter filters;
          Data.BusinessResult msgRes;

          // The names of every field declared on the report iteration are passed to the loader
          // through the filter, in declaration order.
          List<string> usedFields = null;
          usedFields = new List<string>();
          foreach (var f in e.Iteration.Fields)
          {
            usedFields.Add(f.Name);
          }

          // Each id that IsNullOrEmpty flags becomes Guid.Empty, and any other id is unwrapped.
          // For example, a null _harvestId is sent as Guid.Empty.
          filters = new PlotActionSupportHarvestCalculatedPropertiesPrintingFilter() { ActionId = this._actionId.IsNullOrEmpty() ? System.Guid.Empty : this._actionId.Value, HarvestId = this._harvestId.IsNullOrEmpty() ? System.Guid.Empty : this._harvestId.Value, SupportId = this._supportId.IsNullOrEmpty() ? System.Guid.Empty : this._supportId.Value, UsedFields = usedFields };

          msgRes = new Data.BusinessResult();

          // This loader receives this.Connect explicitly and takes no ordering argument.
          e.DataSource = new DataAccessDalService().LoadActionSupportHarvestCalculatedProperties(filters, this.Connect, msgRes);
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
