using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using System.Data.Common;
using System.Transactions;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
  /// <summary>
  /// Requête pour la liste des plantations par parcelles
  /// </summary>
  public class PlantedGrapeIterationRequest : IterationRequestBase
  {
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
      get { return "Plantation"; }
    }

    /// <inheritdoc />
    public override void InitCycleWithParameters(Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
    {
      idForDataContext = null;
      var plotIteration = GetParentIterationInTree(PlotIterationRequest.StaticName, iteration);
      if (plotIteration != null)
      {
        // The plot id is read from the current row of the enclosing plot iteration.
        idForDataContext = (Guid)plotIteration.CurrentDataRecord["PARC_IDT"];
        InitCycleFromPlotId(idForDataContext);
      }
    }

    /// <summary>
    /// Initialise le cycle avec les plantations de la parcelle donnée
    /// </summary>
    /// <param name="plotId">Identifiant de la parcelle</param>
    /// <returns>Nombre de données trouvées</returns>
    public int InitCycleFromPlotId(Guid? plotId)
    {
      this.SelectedIds = null;
      List<Guid> domainErrorIds = new List<Guid>();

      // A null or empty plot id skips the query entirely, and 0 is returned.
      if (plotId.HasValue && !plotId.Equals(Guid.Empty))
      {
        Progiciel.Data.Connect connect = this.Connect;
        try
        {
          // Plantings are limited to both the current domain and the given plot.
          string sql = $@"SELECT 
                                            PlantedGrape.Id AS IDT
                                        FROM
	                                        PV.PlantedGrape AS PlantedGrape
                                        WHERE
	                                        PlantedGrape.DomainId = @DomainId	                                        
	                                        AND
	                                        PlantedGrape.PlotId = @PlotId ";
          SqlCommand cmd = connect.CreateSqlCommand(sql);
          cmd.Parameters.Clear();
          cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
          cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId.Value));

          using (SqlDataReader dr = cmd.ExecuteReader())
          {
            while (dr.Read())
            {
              domainErrorIds.Add(SqlQueryService.GetGuidFromDataReader(dr, "IDT"));
            }
          }
        }
        catch (Exception err)
        {
          new IterationExceptionHandler().Analyze(err, this);
        }
      }

      // Set even when nothing was found, so that NeedIterationData lists none for this plot.
      this.CycleIds = domainErrorIds;

      return domainErrorIds.Count;
    }

    /// <inheritdoc />
    public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
    {
      if (e.Iteration.Name.Equals(this.Name))
      {
        try
        {
          PlantedGrapePrintingFilter filters;
          Data.BusinessResult msgRes = new Data.BusinessResult();

          List<Guid> ids = new List<Guid>();

          List<Data.FormatState.SortedColumn> sortColumns = null;

          // SelectedIds take priority over CycleIds; with neither set, the loader gets an empty
          // id list.
          if ((this.SelectedIds != null) && (this.SelectedIds.Count > 0))
          {
            ids = this.SelectedIds;
          }
          else if ((this.CycleIds != null) && (this.CycleIds.Count > 0))
          {
            ids = this.CycleIds;
          }
          // A plot without planting has an empty cycle: it lists none, where the loader would
          // read no id as every planting.
          else if (this.CycleIds != null)
          {
            return true;
          }

          filters = new PlantedGrapePrintingFilter() { PlantedGrapeIds = ids };

          e.DataSource = DataAccessDalService.LoadPlantedGrape(filters, GetOrderBy(e.Iteration.SortDescriptions, sortColumns, this), null, msgRes);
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
  }
}
