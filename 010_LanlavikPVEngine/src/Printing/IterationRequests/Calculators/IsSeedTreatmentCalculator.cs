/*
 * Reads one action's seed-treatment value as an int from a cached action table. It returns 0 when
 * the table is absent, the field was not requested, or no row matches the action.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Lanlavik.PV.Engine.Printing.IterationRequests.Calculators
{
  internal sealed class IsSeedTreatmentCalculator
  {
    private readonly PlotDataCache _cache;
    private readonly IReadOnlyCollection<string> _usedFields;
    private readonly Guid _actionId;

    internal const string ActionIdColumnName = "ACTION_ID";

    public IsSeedTreatmentCalculator(PlotDataCache cache, IReadOnlyCollection<string> usedFields, Guid actionId)
    {
      _cache = cache;
      _usedFields = usedFields;
      _actionId = actionId;
    }

    internal int Execute()
    {
      var table = _cache.PlotActionDataCache.IsSeedTreatmentActionDataTable;
      if (table == null)
      {
        return 0;
      }

      if (!_usedFields.Contains("PINTERV_EST_INTERV_TRAITEMENT_SEMENCE"))
      {
        return 0;
      }

      // Compares ACTION_ID with the Guid's string form as a DataView row filter.
      var filter = $"[{ActionIdColumnName}] = '{_actionId}'";
      using (var dataView = new DataView(table, filter, string.Empty, DataViewRowState.CurrentRows))
      {
        if (dataView.Count == 0)
        {
          return 0;
        }

        // Only the first matching row is used. The unboxing cast requires the column to hold an
        // int, so DBNull or another type would throw.
        return (int)dataView[0]["PINTERV_EST_INTERV_TRAITEMENT_SEMENCE"];
      }
    }
  }
}
