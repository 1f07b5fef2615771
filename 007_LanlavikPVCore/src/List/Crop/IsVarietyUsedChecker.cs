using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.Data.SqlClient;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.List.Crop
{
  /// <summary>
  /// This class permits to know if a list of varieties are already used
  /// </summary>
  public sealed class IsVarietyUsedChecker
  {
    /// <summary>
    /// "Private" Allows to return "BusinessResult" anyway
    /// </summary>
	 private BusinessResult _br;

	 /// <summary>
	 /// Each branch returns ids of varieties that are referenced somewhere, so a row from any
	 /// branch marks the id as used; duplicates across branches only set the same flag again.
	 /// </summary>
	 private const string IsUsedQuery = @"
SELECT DISTINCT PV.Variety.VarietyId
FROM PV.Variety
RIGHT OUTER JOIN PV.Plot ON PV.Variety.VarietyId = PV.Plot.VarietyId
LEFT OUTER JOIN PV.Seed ON PV.Variety.VarietyId = PV.Seed.VarietyId
WHERE PV.Variety.VarietyId IN (Select id From @varietyIds)
AND PV.Variety.DomainId = @DomainId

UNION ALL

SELECT DISTINCT PV.ActionSupport_Harvest.HarvestId
FROM PV.ActionSupport_Harvest
WHERE PV.ActionSupport_Harvest.HarvestId IN (Select id From @varietyIds)
AND PV.ActionSupport_Harvest.DomainId = @DomainId

UNION ALL

SELECT DISTINCT PV.Seed.VarietyId
FROM PV.Seed
INNER JOIN PV.ActionSupply ON PV.ActionSupply.SupplyId = PV.Seed.SeedId
WHERE PV.Seed.VarietyId IN (Select id From @varietyIds)
AND PV.Seed.DomainId = @DomainId
AND PV.ActionSupply.DomainId = @DomainId

UNION ALL

SELECT DISTINCT PV.Seed.VarietyId
FROM PV.Seed
INNER JOIN PV.ItemSupplyEntry ON PV.ItemSupplyEntry.SupplyId = PV.Seed.SeedId AND PV.ItemSupplyEntry.DomainId = PV.Seed.DomainId
WHERE PV.Seed.VarietyId IN (Select id From @varietyIds)
AND PV.Seed.DomainId = @DomainId

UNION ALL

SELECT DISTINCT PV.FertiPlot.VarietyId
FROM PV.FertiPlot
WHERE PV.FertiPlot.VarietyId IN (Select id From @varietyIds)
AND PV.FertiPlot.DomainId = @DomainId;
";

    /// <summary>
    /// Allows to return "BusinessResult" anyway
    /// </summary>
    public BusinessResult BR
    {
      get
      {
	// Created lazily so callers can read BR without assigning one first.
	if(_br == null)
	  _br = new BusinessResult();

	return _br;
      }
      set
      {
	_br = value;
      }
    }

    /// <summary>
    /// Gets or sets the connection to use
    /// </summary>
    public Data.ConnectBase Connect { get; set; }

    /// <summary>
    /// Gets or sets the id to check if used or not
    /// </summary>
    public IEnumerable<Guid> IdsToCheck { get; set; }
    /// <summary>
    /// Gets or sets the result of the execution for each id in the collection
    /// </summary>
    public Dictionary<Guid, bool> Result { get; set; } = new Dictionary<Guid, bool>();

		/// <summary>
		/// Check if the variety is used
		/// </summary>
		public void Execute()
		{
			// IdsToCheck is enumerated several times below, so a lazily built sequence is
			// evaluated once per pass.
			if (IdsToCheck == null)
				throw new InvalidOperationException("IdsToCheck is null !");

			if (!IdsToCheck.Any())
				throw new InvalidOperationException("IdsToCheck is empty !");

			// Duplicates are refused because Result.Add below would throw on the second copy of an
			// id.
			if (IdsToCheck.Distinct().Count() != IdsToCheck.Count())
				throw new InvalidOperationException("IdsToCheck contains several times the same id !");

			// Every requested id starts as false, so ids the query never returns stay reported as
			// unused.
			Result.Clear();
      foreach (var id in IdsToCheck)
      {
	Result.Add(id, false);
      }

			using (var dataSession = new DataAccessSession<SqlDataExceptionHandlerVariety>(Connect, BR))
			{
				using (var command = dataSession.CreateSqlCommand(IsUsedQuery))
				{
					command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@varietyIds", IdsToCheck));

					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							// The indexer is used rather than Add because the same id can come
							// back from several union branches.
							Result[SqlQueryService.GetGuidFromDataReader(reader, "VarietyId")] = true;
						}
					}
				}

				// The session is only completed when no error was recorded in BR during the read.
				if (BR.IsSuccess)
				{
					dataSession.Complete();
				}
			}
    }
  }
}
