using System.Globalization;
using System.Text;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// A text searched for in names the way the lookups do: accents (diacritics) are ignored, and case too when
    /// <see cref="IgnoreCase"/> is set ("ble" finds "Blé").
    /// </summary>
    public class StringWithoutDiacriticsSearch
    {
        private string _search;
        private string _normalizedSearch;

        /// <summary>The text searched for.</summary>
        public string Search
        {
            get { return _search; }
            set
            {
                _search = value;
                _normalizedSearch = null;
            }
        }

        /// <summary>Case is ignored.</summary>
        public bool IgnoreCase { get; set; }

        /// <summary>Whether the text holds the search (any text holds an empty search; a null text holds none).</summary>
        public bool ContainsSearch(string text)
        {
            if (string.IsNullOrEmpty(Search))
                return true;
            return text != null && Normalize(text).Contains(NormalizedSearch);
        }

        /// <summary>Whether the text starts with the search (any text starts with an empty search; a null text with none).</summary>
        public bool StartsWithSearch(string text)
        {
            if (string.IsNullOrEmpty(Search))
                return true;
            return text != null && Normalize(text).StartsWith(NormalizedSearch, System.StringComparison.Ordinal);
        }

        private string NormalizedSearch => _normalizedSearch ?? (_normalizedSearch = Normalize(Search));

        /// <summary>The text without its accents (lower case when case is ignored).</summary>
        private string Normalize(string text)
        {
            string decomposed = text.Normalize(NormalizationForm.FormD);
            var builder = new StringBuilder(decomposed.Length);
            foreach (char c in decomposed)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    builder.Append(c);
            }
            string result = builder.ToString().Normalize(NormalizationForm.FormC);
            return IgnoreCase ? result.ToLowerInvariant() : result;
        }
    }
}
