using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupFertiCropFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public LookupFertiCropFilter()
        {
        }

        /// <summary>A filter of the loading level and data kinds given.</summary>
        public LookupFertiCropFilter(LoadingLevel loadingLevel, DataKinds dataKinds)
        {
            LoadingLevel = loadingLevel;
            DataKinds = dataKinds;
        }
    }
}
