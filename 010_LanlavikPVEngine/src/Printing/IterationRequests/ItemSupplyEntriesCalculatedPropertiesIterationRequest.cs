using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Reporting.Data.Behaviors.Request;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
  /// <summary>
  /// Requête pour la lecture des propriétés calculées d'une entrée de stock
  /// </summary>
  public class ItemSupplyEntriesCalculatedPropertiesIterationRequest : IterationRequestBase
  {
    #region public properties

    /// <summary>
    /// Liste des champs à recalculer
    /// </summary>
    public List<string> UsedFields { get; set; }

    #endregion

    #region public properties

    /// <summary>
    /// Nom de la requête
    /// </summary>
    public override string Name
    {
      // Returns the fixed name that links this request to its report iteration.
      get { return StaticName; }
    }

    /// <summary>
    /// Nom de la requête fixe
    /// </summary>
    public static new string StaticName
    {
      get { return "Detail_entree_appros_champs_calcules"; }
    }

    #endregion

    #region public methods

    /// <summary>
    /// Initialise le cycle avec une entrée de stock
    /// </summary>
    /// <param name="iteration">Itération en cours</param>
    /// <param name="idForDataContext">Identifiant de l'entrée de stock</param>
    public override void InitCycleWithParameters(Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
    {
      idForDataContext = null;
      var supplyEntryIteration = GetParentIterationInTree(ItemSupplyEntriesIterationRequest.StaticName, iteration);
      if (supplyEntryIteration != null)
      {
        // The data context id and the cycle id are both taken from the same column of the parent
        // supply entry row.
        idForDataContext = (Guid)supplyEntryIteration.CurrentDataRecord["ITEM_SUPPLY_ENTRY_ID"];
        InitCycleFromSupplyEntryId(idForDataContext.Value);
      }
    }

    /// <summary>
    /// Initialise le cycle avec une entrée de stock
    /// </summary>
    /// <param name="supplyEntryId">Identifiant de l'entrée de stock</param>
    /// <returns>nombre d'entrée de stocks trouvées</returns>
    public int InitCycleFromSupplyEntryId(Guid supplyEntryId)
    {
      // The cycle always holds exactly one id, the given supply entry, so the count returned is
      // always 1.
      this.SelectedIds = null;
      List<Guid> domainErrorIds = new List<Guid>();

      domainErrorIds.Add(supplyEntryId);

      if (domainErrorIds.Count > 0)
      {
        this.CycleIds = domainErrorIds;
      }

      return domainErrorIds.Count;
    }

    /// <inheritdoc />
    public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
    {
      if (e.Iteration.Name.Equals(this.Name))
      {
        try
        {
          Guid? supplyId = null;
          // The supply id is read from the APPRO_ID column of the current parent row, which is not
          // the column used in InitCycleWithParameters.
          var supplyEntryIteration = GetParentIterationInTree(ItemSupplyEntriesIterationRequest.StaticName, e.Iteration);
          if (supplyEntryIteration != null)
          {
            supplyId = (Guid)supplyEntryIteration.CurrentDataRecord["APPRO_ID"];
          }

          // Only the fields placed on the report iteration are passed on, so the loader can limit
          // what it computes to those names.
          UsedFields = new List<string>();
          foreach (var f in e.Iteration.Fields)
          {
            UsedFields.Add(f.Name);
          }

          // CycleIds[0] relies on InitCycleFromSupplyEntryId having run first; if CycleIds is null
          // or empty, the exception goes to the handler.
          ItemSupplyEntriesCalculatedPropertiesFilter filters = new ItemSupplyEntriesCalculatedPropertiesFilter() { SupplyEntryId = CycleIds[0], UsedFields = UsedFields };
          // SupplyId is set only when a parent supply entry iteration exists; otherwise the filter
          // keeps its default value.
          if (supplyId.HasValue)
          {
            filters.SupplyId = supplyId.Value;
          }

          Data.BusinessResult msgRes = new Data.BusinessResult();

          e.DataSource = DataAccessDalService.LoadItemSupplyEntriesCalculatedProperties(filters, Connect, msgRes);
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

      return true;
    }

    #endregion
  }
}
