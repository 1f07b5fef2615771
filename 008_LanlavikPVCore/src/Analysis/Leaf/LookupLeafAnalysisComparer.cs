/*
 * Orders lookup leaf analyses by name. When a filter value is set, a helper ranks the names first,
 * ignoring diacritics and case. Ties, or a missing filter value, fall back to ordinal name order.
 */
namespace Lanlavik.PV.Core.Analysis.Leaf {
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Analysis.Leaf;
    using System;
    using System.Collections.Generic;
    
    public class LookupLeafAnalysisComparer : IComparer<LookupLeafAnalysis> {
        
        private readonly StringWithoutDiacriticsSearch _search;
        
        public String FilterValue {
            get {
                return _search.Search;
            }
            set {
                _search.Search = value;
            }
        }
        
        public LookupLeafAnalysisComparer() {
            _search = new StringWithoutDiacriticsSearch();
            _search.IgnoreCase = true;
        }
        
        public int Compare(LookupLeafAnalysis x, LookupLeafAnalysis y) {
            int result;
            if ((this.FilterValue != null)) {
                result = LookupComparerHelper.CompareFilterValueStartFirst(_search, x.Name, y.Name);
                if ((result != 0)) {
                    return result;
                }
            }
            // Ordinal comparison is case-sensitive and culture-independent, so equal ranks are
            // broken the same way on every run.
            result = string.CompareOrdinal(x.Name, y.Name);
            return result;
        }
    }
}
