/*
 * Builds a newline-separated list of contractor national ids for one action from a cached action
 * table. It returns an empty string when the table is absent, the field was not requested, the
 * action id is Guid.Empty, or no row matches. Rows whose id is DBNull, empty or whitespace are
 * skipped.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Engine.Printing.IterationRequests.Calculators
{
    internal sealed class NationalIdWorkContractorsCalculator
    {
        private readonly PlotDataCache _cache;
        private readonly IReadOnlyCollection<string> _usedFields;
        private readonly System.Guid _actionId;

        internal const string ActionIdColumnName = "ACTION_ID";
        internal const string NationalIdColumnName = "SIRET";

        public NationalIdWorkContractorsCalculator(PlotDataCache cache, IReadOnlyCollection<string> usedFields, System.Guid actionId)
        {
            _cache = cache;
            _usedFields = usedFields;
            _actionId = actionId;
        }

        internal string Execute()
        {
            var table = _cache.PlotActionDataCache.NationalIdWorkContractorsActionDataTable;
            if (table == null)
            {
                return string.Empty;
            }

            if (!_usedFields.Contains("PINTERV_LISTE_SIRET_PRESTA_TRAVAUX"))
            {
                return string.Empty;
            }

            // An empty action id returns before any filtering.
            if (_actionId == System.Guid.Empty)
            {
                return string.Empty;
            }

            var filter = $"[{ActionIdColumnName}] = '{_actionId}'";
            using (var dataView = new DataView(table, filter, string.Empty, DataViewRowState.CurrentRows))
            {
                if (dataView.Count == 0)
                {
                    return string.Empty;
                }

                var result = new StringBuilder();
                foreach (DataRowView row in dataView)
                {
                    // DBNull becomes null here, so the whitespace test below also skips missing
                    // values.
                    var siret = row[NationalIdColumnName] == System.DBNull.Value ? null : row[NationalIdColumnName].ToString();
                    if (string.IsNullOrWhiteSpace(siret))
                    {
                        continue;
                    }

                    // AppendLine puts a newline after every id: ids "A" and "B" give "A", newline,
                    // "B", newline, so a non-empty result ends with a newline.
                    result.AppendLine(siret);
                }

                return result.ToString();
            }
        }
    }
}
