// Stand-in for the maker's framework class Lanlavik.Data.Totalization.DataTotal: the sums shown under a list, each the sum
// of one numeric property of the list's items (read by name), and the grouping levels the list's totals follow.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.Data.Totalization
{
    public class DataTotal
    {
        private readonly Dictionary<string, string> _sources = new Dictionary<string, string>();
        private readonly Dictionary<string, decimal?> _totals = new Dictionary<string, decimal?>();

        /// <summary>Whether sums have been asked for since the last <see cref="Clear"/>.</summary>
        public bool IsInitialized => _sources.Count != 0;

        /// <summary>The names of the properties the items are grouped by, outermost first.</summary>
        public IReadOnlyList<string> GroupLevels { get; private set; } = Array.Empty<string>();

        /// <summary>Sums the property of that name, under its own name.</summary>
        public void AddSum(string name) => AddSum(name, name);

        /// <summary>Sums the property <paramref name="sourceProperty"/>, under the name <paramref name="name"/>.</summary>
        public void AddSum(string name, string sourceProperty) => _sources[name] = sourceProperty;

        /// <summary>Drops the sums, their totals and the grouping levels.</summary>
        public void Clear()
        {
            _sources.Clear();
            _totals.Clear();
            GroupLevels = Array.Empty<string>();
        }

        public void InitTree(params string[] groupProperties) => GroupLevels = groupProperties.ToList();

        /// <summary>Computes each sum over the items (an item without the property, or whose value is null, counts for nothing).</summary>
        public void InitTotals(IEnumerable items)
        {
            _totals.Clear();
            List<object> list = items.Cast<object>().Where(item => item != null).ToList();
            foreach (KeyValuePair<string, string> sum in _sources)
            {
                decimal? total = null;
                foreach (object item in list)
                {
                    object value = item.GetType().GetProperty(sum.Value)?.GetValue(item);
                    if (value != null)
                        total = (total ?? 0) + Convert.ToDecimal(value);
                }
                _totals[sum.Key] = total;
            }
        }

        /// <summary>The total of the sum of that name; null when it has none (no item holds a value, or it is not computed).</summary>
        public decimal? GetTotal(string name) => _totals.TryGetValue(name, out decimal? total) ? total : null;
    }
}
