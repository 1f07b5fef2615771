/*
 * Supplies the "Variete" report iteration, listing the distinct varieties found on a farm's plots.
 * InitCycleWithParameters takes the farm id from the enclosing farm iteration's current record and
 * calls InitCycleFromFarmId. That method queries PV.Plot by farm and domain, and optionally by
 * harvest year and selected plots, and stores the variety ids as CycleIds. NeedIterationData later
 * answers requests for this iteration by loading either the explicit SelectedIds or those cycle
 * ids through a VarietyLoader, whose reader becomes the data source. Requests for other iterations
 * go to NeedOtherIteration, and failures in either step go to IterationExceptionHandler.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.DataAccess.Economic.Margin.Common;
using Lanlavik.PV.Engine.DataAccess.Variety;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
  /// <summary>
  /// Requêtage des itérations sur les variétés
  /// </summary>
  public class VarietyIterationRequest : IterationRequestBase
  {
    /// <summary>
    /// Nom de l'itération
    /// </summary>
    public override string Name { get { return StaticName; } }

    /// <summary>
    /// Nom statique de l'itération
    /// </summary>
    public static string StaticName { get { return "Variete"; } }

    /// <summary>
    /// <see cref="IterationRequestBase.InitCycleWithParameters"/>
    /// </summary>    
    public override void InitCycleWithParameters(Lanlavik.Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
    {
      // Stays null when there is no farm iteration above this one, and then no cycle is
      // initialized here.
      idForDataContext = null;
      Lanlavik.Reporting.Data.ReportDescription.Iteration farmIt = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
      if (farmIt != null)
      {
        // The unboxing cast requires EXPLOIT_IDT to hold a Guid.
        idForDataContext = (Guid)farmIt.CurrentDataRecord["EXPLOIT_IDT"];
        this.InitCycleFromFarmId(idForDataContext);
      }
    }

    /// <summary>
    /// Initialisation des ids des cycles avec l'Id d'exploitation
    /// </summary>
    /// <param name="farmId">Id d'exploitation</param>
    /// <returns>Nombre de cycles dans le plan</returns>
    public int InitCycleFromFarmId(Guid? farmId)
    {
      // Clearing the selection lets the cycle ids found below drive NeedIterationData.
      SelectedIds = null;
      var cycleIds = new List<Guid>();
      SqlCommand command;
      // Both stay null without parameters, so the query then filters only by farm and domain.
      var harvestYearId = default(Guid?);
      var selectedPlotIds = default(IList<Guid>);
      if (IterationParameters != null)
      {
        // IterationParameters must be a VarietyIterationParameters, or the cast throws.
        harvestYearId = ((VarietyIterationParameters)IterationParameters).HarvestYearId;
        selectedPlotIds = ((VarietyIterationParameters)IterationParameters).SelectedPlotIds;
      }

      Progiciel.Data.Connect connect = Connect;
      
      try
      {
        // DISTINCT lists a variety once even when several plots use it.
        string baseSql = @"SELECT DISTINCT
                                            PV.Plot.VarietyId 
                                        FROM
                                            PV.Plot
                                        WHERE
                                            PV.Plot.FarmId = @FarmId
                                            AND
                                            PV.Plot.DomainId = @DomainId ";

        // The same test guards the parameter below, so the SQL never names a parameter that is not
        // added.
        if (!harvestYearId.IsNullOrEmpty())
        {
          baseSql += @" AND
                                      PV.Plot.HarvestYearId = @HarvestYearId ";
        }

        // The plot ids go in as a table-valued parameter, and both the clause and the parameter
        // require a non-empty list.
        if (selectedPlotIds != null && selectedPlotIds.Any())
        {
          baseSql += @" AND
                                      PV.Plot.Id IN (Select Id From @PlotIds) ";
        }

        baseSql += " ; ";

        command = connect.CreateSqlCommand(baseSql);
        // Clear ensures the command carries only the parameters added next.
        command.Parameters.Clear();
        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));

        if (!harvestYearId.IsNullOrEmpty())
        {
          command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId.Value));
        }

        if (selectedPlotIds != null && selectedPlotIds.Any())
        {
          command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", selectedPlotIds));
        }

        using (SqlDataReader theDataReader = command.ExecuteReader(CommandBehavior.Default))
        {
          while (theDataReader.Read())
          {
            // One variety id per row; three distinct varieties make CycleIds hold three ids and
            // the method return 3.
            cycleIds.Add(SqlQueryService.GetGuidFromDataReader(theDataReader, "VarietyId"));
          }
        }
      }
      catch (Exception ex)
      {
        // If Analyze returns, CycleIds below keeps the ids read before the failure.
        new IterationExceptionHandler().Analyze(ex, this);
      }

      // Set even when nothing is found, so that NeedIterationData lists none for this farm.
      this.CycleIds = cycleIds;
      return cycleIds.Count;
    }

    /// <summary>
    /// <see cref="IterationRequestBase.NeedIterationData"/>
    /// </summary>
    public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
    {
      // Only requests for this iteration's name are served here.
      if (e.Iteration.Name == this.Name)
      {
        try
        {
          BusinessResult br = new BusinessResult();

          List<Guid> theVarietyIdsToList = new List<Guid>();
          List<SortedColumn> mwsSortedColumns = null;

          List<string> usedFields = null;
          // The names of the fields the report uses are passed to the loader in the filter.
          usedFields = new List<string>();
          foreach (Field f in e.Iteration.Fields)
          {
            usedFields.Add(f.Name);
          }

          // An explicit selection takes priority over the cycle ids; with neither (no cycle at
          // all), an empty id list is sent to the loader.
          if (this.SelectedIds != null && this.SelectedIds.Count > 0)
          {
            theVarietyIdsToList = this.SelectedIds;
          }
          else
          {
            if (this.CycleIds != null && this.CycleIds.Count > 0)
            {
              theVarietyIdsToList = this.CycleIds;
            }
            // A farm without variety has an empty cycle: it lists none, where the loader would
            // read no id as every variety.
            else if (this.CycleIds != null)
            {
              return true;
            }
          }

          // The selected plots are passed on again, with the same cast of IterationParameters.
          VarietyPrintingFilter filter = new VarietyPrintingFilter
          {
            VarietyIds = theVarietyIdsToList,
            UsedFields = usedFields,
            SelectedPlotsIds = IterationParameters != null ? ((VarietyIterationParameters)IterationParameters).SelectedPlotIds : null
          };

          VarietyLoader loader = new VarietyLoader()
          {
            Filter = filter,
            OrderBy = IterationRequestBase.GetOrderBy(e.Iteration.SortDescriptions, mwsSortedColumns, this),
            BusinessResult = br
          };

          // Only for this document code does the loader get blank-item settings, with 5 items per
          // row.
          if (ReportingRequest.CurrentDocumentCode == Data.EnumHelper.GetDataValue(DocumentCodes.ParcellesEtablissements))
          {
            loader.BlankItemParams = new BlankItemParams
            {
              ItemsCountPerRow = 5
            };
          }

          // Execute must run before DataReader is read, because the reader handed to the report
          // comes from it.
          loader.Execute();
          e.DataSource = loader.DataReader;
        }
        catch (Exception ex)
        {
          new IterationExceptionHandler().Analyze(ex, this);
        }
      }
      else
      {
        // Other iteration names are forwarded through NeedOtherIteration.
        this.NeedOtherIteration(this.Name, sender, e);
      }
      // Returns true on every path, including after an error or an empty cycle.
      return true;
    }
  }
}
