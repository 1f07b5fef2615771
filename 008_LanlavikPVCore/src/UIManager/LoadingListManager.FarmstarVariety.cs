namespace Lanlavik.PV.Core.UIManager
{
    public partial class LoadingListManager
    {
        /// <summary>
        /// The Farmstar variety cache context's state, as its sibling contexts of LoadingListManager.CacheContexts hold theirs.
        /// </summary>
        private sealed partial class FarmstarVarietyCacheContext
        {
            /// <summary>
            /// Index of this loader's entry in the list passed to FillCache: the position the request was queued at.
            /// </summary>
            public int pos;
            /// <summary>
            /// Cache key of the Farmstar varieties: the filter the request was queued with.
            /// </summary>
            public Lanlavik.PV.Common.List.Crop.LookupFarmstarVarietyFilter filter;
        }
    }
}
