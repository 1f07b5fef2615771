using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>The faults one diagnosis (by its code) found, as the smartphone reads them.</summary>
    public class DiagnosisResult
    {
        public DiagnosisResult(string code)
            : this(code, Enumerable.Empty<DiagnosisErrorItem>())
        {
        }

        public DiagnosisResult(string code, IEnumerable<DiagnosisErrorItem> errorItems)
        {
            Code = code;
            ErrorItems = errorItems?.ToList() ?? new List<DiagnosisErrorItem>();
        }

        /// <summary>One fault by id found.</summary>
        public DiagnosisResult(string code, IEnumerable<Guid> ids)
            : this(code, ids?.Select(id => new DiagnosisErrorItem(new[] { id })))
        {
        }

        public string Code { get; set; }

        public List<DiagnosisErrorItem> ErrorItems { get; set; }

        /// <summary>True when the diagnosis found nothing.</summary>
        public bool IsEmpty()
        {
            return ErrorItems.Count == 0;
        }

        /// <summary>
        /// The values shown become text the smartphone reads as is: a list is written as its items separated by commas,
        /// another value as its invariant text; a fault without value keeps no Extra.
        /// </summary>
        public void Simplify()
        {
            foreach (DiagnosisErrorItem item in ErrorItems.Where(item => item.Extra != null))
            {
                foreach (string key in item.Extra.Keys.ToList())
                {
                    object value = item.Extra[key];
                    if (value is IEnumerable values && !(value is string))
                    {
                        continue;
                    }
                    item.Extra[key] = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                if (item.Extra.Count == 0)
                {
                    item.Extra = null;
                }
            }
        }

        /// <summary>
        /// A fault whose value under listName is a list becomes one fault a list item, each with that item under itemName.
        /// </summary>
        public void FlatExtraList(string listName, string itemName)
        {
            var flattened = new List<DiagnosisErrorItem>();
            foreach (DiagnosisErrorItem item in ErrorItems)
            {
                if (item.Extra == null || !item.Extra.TryGetValue(listName, out object value) || !(value is IEnumerable values) || value is string)
                {
                    flattened.Add(item);
                    continue;
                }
                foreach (object one in values)
                {
                    var copy = new DiagnosisErrorItem(item.Ids) { Extra = new Dictionary<string, object>(item.Extra) };
                    copy.Extra.Remove(listName);
                    copy.Extra[itemName] = one == null ? null : Convert.ToString(one, CultureInfo.InvariantCulture);
                    flattened.Add(copy);
                }
            }
            ErrorItems = flattened;
        }

        /// <summary>Keeps one of the faults about the same ids with the same values.</summary>
        public void RemoveDuplicate()
        {
            var seen = new HashSet<string>();
            ErrorItems = ErrorItems.Where(item => seen.Add(Key(item))).ToList();
        }

        private static string Key(DiagnosisErrorItem item)
        {
            string ids = string.Join(",", item.Ids);
            string extra = item.Extra == null ? string.Empty
                : string.Join(";", item.Extra.OrderBy(pair => pair.Key, StringComparer.Ordinal).Select(pair => pair.Key + "=" + Convert.ToString(pair.Value, CultureInfo.InvariantCulture)));
            return ids + "|" + extra;
        }
    }
}
