/*
 * Fills the "Culture_OFAG" report iteration with the OFAG crops used by one farm's plots. Under a
 * farm iteration, InitCycleWithParameters reads the farm id, and InitCycleFromFarmId queries the
 * distinct non-null OFAG crop ids of that farm's plots. The query is limited to the current
 * domain, and also to a harvest year when the iteration parameters give one. NeedIterationData
 * puts the selected or cycled ids, the farm id and the harvest year into an OFAGCropFilter and
 * loads the rows into e.DataSource. When IterationParameters is set, it must be an
 * OFAGCropIterationParameters, because both methods cast it to that type.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
  /// <summary>
  /// Requête pour les cultures OFAG
  /// </summary>
  public class OFAGCropIterationRequest : IterationRequestBase
  {
    /// <summary>
    /// Nom de la requête
    /// </summary>
    public override string Name
    {
      // The fixed StaticName is what NeedIterationData compares against the requested iteration's
      // name.
      get { return StaticName; }
    }

    /// <summary>
    /// Nom de la requête fixe
    /// </summary>
    public static new string StaticName
    {
      get { return "Culture_OFAG"; }
    }

    /// <inheritdoc />
    public override void InitCycleWithParameters(Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
    {
      idForDataContext = null;
      // With no farm parent, idForDataContext stays null and no query is run.
      var farmIteration = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
      if (farmIteration != null)
      {
        // This is an unboxing cast, so a DBNull or non-Guid EXPLOIT_IDT throws here, outside any
        // catch.
        idForDataContext = (Guid)farmIteration.CurrentDataRecord["EXPLOIT_IDT"];
        InitCycleFromFarmId(idForDataContext);
      }
    }

    /// <summary>
    /// Initialise le cycle avec les cultures OFAG des parcelles de l'exploitation donnée
    /// </summary>
    /// <param name="farmId">Identifiant de l'exploitation</param>
    /// <returns>Nombre de données trouvées</returns>
    private int InitCycleFromFarmId(Guid? farmId)
    {
      // SelectedIds is cleared so that NeedIterationData uses the CycleIds found here.
      this.SelectedIds = null;
      var idsList = new List<Guid>();

      SqlCommand cmd;
      Guid? harvestYearId = null;
      if (this.IterationParameters != null)
      {
        // This direct cast throws InvalidCastException if IterationParameters is another type;
        // NeedIterationData repeats the same cast.
        harvestYearId = ((OFAGCropIterationParameters)IterationParameters).HarvestYearId;
      }

      Progiciel.Data.Connect connect = this.Connect;

      try
      {
        // DISTINCT makes a crop shared by several plots appear once. The join matches both the PER
        // row id and the domain.
        string sql = $@" SELECT DISTINCT PER.OFAGCropId Id
                                        FROM PV.Plot P
                                            INNER JOIN PV.PlotPER PER ON P.Id = PER.PlotPERId AND P.DomainId = PER.DomainId
                                        WHERE P.DomainId = @DomainId
                                            AND P.FarmId = @FarmId
	                                        AND PER.OFAGCropId IS NOT NULL
";

        // The year clause and its parameter are added under the same IsNullOrEmpty test, so the
        // SQL never names @HarvestYearId without the parameter being supplied.
        if (!harvestYearId.IsNullOrEmpty())
        {
          sql += @"   AND P.HarvestYearId = @HarvestYearId ";
        }

        cmd = connect.CreateSqlCommand(sql);
        cmd.Parameters.Clear();
        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
        // farmId is always set when called from InitCycleWithParameters, but the nullable
        // parameter helper is used either way.
        cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));

        if (!harvestYearId.IsNullOrEmpty())
        {
          cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", harvestYearId));
        }

        using (SqlDataReader dr = cmd.ExecuteReader())
        {
          while (dr.Read())
          {
            idsList.Add(SqlQueryService.GetGuidFromDataReader(dr, "Id"));
          }
        }
      }
      catch (Exception err)
      {
        new IterationExceptionHandler().Analyze(err, this);
      }

      // CycleIds is replaced only when at least one crop was found. The count is returned, and a
      // query error yields 0.
      if (idsList.Count > 0)
      {
        this.CycleIds = idsList;
      }

      return idsList.Count;
    }

    /// <inheritdoc />
    public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
    {
      if (e.Iteration.Name == this.Name)
      {
        try
        {
          OFAGCropFilter filters;
          Data.BusinessResult msgRes = new Data.BusinessResult();
          List<Data.FormatState.SortedColumn> sortColumns = null;
          Guid? harvestYearId = null;
          List<Guid> ids = new List<Guid>();
          // Without a farm parent, the filter gets Guid.Empty as the farm id.
          Guid farmId = Guid.Empty;

          Iteration farmIteration = GetParentIterationInTree(FarmIterationRequest.StaticName, e.Iteration);
          if (farmIteration != null)
          {
            farmId = (Guid)farmIteration.CurrentDataRecord["EXPLOIT_IDT"];
          }

          if (this.IterationParameters != null)
          {
            harvestYearId = ((OFAGCropIterationParameters)IterationParameters).HarvestYearId;
          }

          // SelectedIds wins over CycleIds; with neither filled, the filter gets an empty id list.
          if ((this.SelectedIds != null) && (this.SelectedIds.Count > 0))
          {
            ids = this.SelectedIds;
          }
          else if ((this.CycleIds != null) && (this.CycleIds.Count > 0))
          {
            ids = this.CycleIds;
          }

          filters = new OFAGCropFilter();
          filters.OFAGCropIds = ids;
          filters.HarvestYearId = harvestYearId;
          filters.FarmId = farmId;

          // sortColumns is null, so only the iteration's SortDescriptions reach GetOrderBy.
          e.DataSource = new DataAccessDalService().LoadOFAGCrop(filters, GetOrderBy(e.Iteration.SortDescriptions, sortColumns, this), null, msgRes);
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
