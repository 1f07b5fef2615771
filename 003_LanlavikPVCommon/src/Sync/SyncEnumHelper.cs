namespace Lanlavik.PV.Common.Sync
{
    /// <summary>
    /// What the synchronization enums imply: the paging key of a concept and its starting value.
    /// </summary>
    public static class SyncEnumHelper
    {
        /// <summary>
        /// The key the rows of a concept are paged by; the concepts page by their Guid id.
        /// </summary>
        public static SplittingKeyType GetSplittingKeyTypeValue(this SyncConcept syncConcept, SyncAction syncAction)
        {
            return SplittingKeyType.ByGuid;
        }

        /// <summary>
        /// The paging cursor before the first row: none (null), so paging starts from the beginning.
        /// </summary>
        public static string GetSplittingKeyDefaultValue(SyncConcept syncConcept, SyncAction syncAction)
        {
            return null;
        }

        /// <summary>
        /// How a synchronisation writes what it receives, from what its message asks for: only additions is an add-only
        /// synchronisation, additions and updates with no deletion an edit, anything else a normal one.
        /// </summary>
        public static SyncTypes GetSyncTypes(SyncMessageParameters parameters)
        {
            if (parameters == null)
            {
                return SyncTypes.Normal;
            }

            if (parameters.LoadAddedEntities && !parameters.LoadUpdatedEntities && !parameters.LoadDeletedEntities)
            {
                return SyncTypes.AddOnly;
            }

            if (parameters.LoadAddedEntities && parameters.LoadUpdatedEntities && !parameters.LoadDeletedEntities)
            {
                return SyncTypes.EditMode;
            }

            return SyncTypes.Normal;
        }
    }
}
