namespace Lanlavik.PV.ParcelActivity
{
    // These constants are reusable in pagination Request for Activities
    internal static class PaginationConstants
    {
        /// <summary>
        /// Pages are one-based, so the default page is the first.
        /// </summary>
        internal const int StandardPageDefaultValue = 1;
        /// <summary>
        /// Default page size when none is given.
        /// </summary>
        internal const int StandardLimitDefaultValue = 50;
    }
}
