using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupFarmstarVarietyFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
        public LookupFarmstarVarietyFilter()
        {
        }

        /// <summary>A filter that starts from the loading level given (see GeneralFilterHelper.MinimalFilterConvention).</summary>
        public LookupFarmstarVarietyFilter(LoadingLevel loadingLevel)
        {
            LoadingLevel = loadingLevel;
        }

        public int? BotanicalSpeciesId { get; set; }
    }
}
