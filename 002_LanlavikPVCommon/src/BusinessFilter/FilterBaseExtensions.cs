namespace Lanlavik.PV.Common.BusinessFilter
{
    public static class FilterBaseExtensions
    {
        /// <summary>The load is made for a synchronisation: the filter carries a synchronisation filter.</summary>
        public static bool IsSynchronizing(this FilterBase filter)
        {
            return filter != null && filter.SyncFilter != null;
        }
    }
}
