/*
 * Orders LookupIrrigationWaterAnalysis items by Name for IComparer-based sorting. A search text,
 * held in a StringWithoutDiacriticsSearch that is set to ignore case, can rank names first, and
 * ordinal comparison decides the rest.
 */
namespace Lanlavik.PV.Core.Analysis.IrrigationWater
{
    using System;
    using System.Collections.Generic;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Analysis.IrrigationWater;

    public class LookupIrrigationWaterAnalysisComparer : IComparer<LookupIrrigationWaterAnalysis>
    {
        public string FilterValue
        {
            get { return _search.Search; }
            set { _search.Search = value; }
        }

        public LookupIrrigationWaterAnalysisComparer()
        {
            _search = new StringWithoutDiacriticsSearch();
            _search.IgnoreCase = true;
        }

        public int Compare(LookupIrrigationWaterAnalysis x, LookupIrrigationWaterAnalysis y)
        {
            int CompareResult;
            // With no filter the order is purely ordinal. Otherwise the helper's verdict wins, and
            // ordinal Name order only breaks its ties.
            if (FilterValue != null)
            {
                CompareResult = LookupComparerHelper.CompareFilterValueStartFirst(_search, x.Name, y.Name);
                if (CompareResult != 0) return CompareResult;
            }
            CompareResult = String.CompareOrdinal(x.Name, y.Name);
            return CompareResult;
        }

        private readonly StringWithoutDiacriticsSearch _search;
    }
}
