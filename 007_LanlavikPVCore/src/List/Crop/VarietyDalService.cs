/*
 * Maps each farm group to the varieties set on its plots, using PlotQueryBuilder for both the SQL
 * text and its parameters. The caller must set Connect and Br first; Br receives errors and
 * decides whether the data session is completed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.List.Crop
{
	/// <summary>
	/// Variety Dal service
	/// </summary>
	public class VarietyDalService
  {
    public Connect Connect { get; set; }
    public Data.BusinessResult Br { get; set; }


      /// <summary>
      /// Gets the varieties used in plots, per farm group
      /// </summary>
    public Dictionary<Guid, List<Guid>> GetUsedVarietiesInPlots(IList<Guid> farmGroupIds)
    {
      #region Build query
      var res = new Dictionary<Guid, List<Guid>>();
      var queryBuilder = new PlotQueryBuilder();
      // Two fields with Distinct give one row per farm group and variety pair.
      queryBuilder.Fields.Add("PV.Farm.FarmGroupId", "PV.Plot.VarietyId");
      queryBuilder.Distinct = true;
      queryBuilder.FarmGroupIds = farmGroupIds;
      queryBuilder.Build();

      #endregion
      using (var dataSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
      {
        using (var command = dataSession.CreateSqlCommand(queryBuilder.Query))
        {
          queryBuilder.CopyParams(command.Parameters);

          using (var reader = command.ExecuteReader())
          {
            while (reader.Read())
            {
              var farmGrpId = reader.GetValue<Guid>("FarmGroupId");
              // Read as nullable because a plot can have no variety; such rows are skipped.
              var varietyId = reader.GetNullableValue<Guid>("VarietyId");
              if (varietyId.HasValue)
              {
                List<Guid> varieties;
                // Example: rows (G1,V1), (G1,V2), (G2,null) give {G1:[V1,V2]}, and G2 gets no
                // entry.
                if (!res.TryGetValue(farmGrpId, out varieties))
                {
                  varieties = new List<Guid>();
                  res.Add(farmGrpId, varieties);
                }
                varieties.Add(varietyId.Value);
              }
            }
          }
	  if(Br.IsSuccess)
	  {
	    dataSession.Complete();
	  }
	  // The dictionary is returned even when Br reports failure, holding whatever rows were read
	  // before the failure.
	  return res;
	}
      }
    }
  }
}
