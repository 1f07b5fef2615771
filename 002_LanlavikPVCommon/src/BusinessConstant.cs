namespace Lanlavik.PV.Common
{
    /// <summary>Sizes the screens keep to when they load many entities from the services.</summary>
    public static class BusinessConstant
    {
        /// <summary>The most ids sent to a service in one query; a longer list is sent in batches of this size.</summary>
        public const int MaximumItemsExportedForOneQuery = 100;

        /// <summary>
        /// The most entities loaded without showing the wait window: a load needing more than one query
        /// (more than <see cref="MaximumItemsExportedForOneQuery"/>) shows it.
        /// </summary>
        public const int NumberMaximumBeforeWaiting = MaximumItemsExportedForOneQuery;
    }
}
