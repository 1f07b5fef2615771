namespace Lanlavik.PV.Sync
{
    using Lanlavik.PV.Common.Sync;
    using System.Linq;

    /// <summary>
    /// Aide sur les tâches de synchronisation
    /// </summary>
    public static class SyncTaskHelper
    {
        /// <summary>
        /// Obtient la dernière version minimum côté client du lot de synchronisation
        /// </summary>
        /// <param name="syncTask">Le lot de synchronisation</param>
        /// <returns>La dernière version côté lot</returns>
        public static long GetMinLastClientSyncVersion(this SyncTask syncTask)
        {
            // Enumerable.Min throws InvalidOperationException when LastSyncVersions is empty; the
            // same applies to the other three getters.
            return syncTask.LastSyncVersions.Min(item => item.LastClientSyncVersion);
        }

        /// <summary>
        /// Obtient la dernière version maximum côté client du lot de synchronisation
        /// </summary>
        /// <param name="syncTask">Le lot de synchronisation</param>
        /// <returns>La dernière version côté lot</returns>
        public static long GetMaxLastClientSyncVersion(this SyncTask syncTask)
        {
            return syncTask.LastSyncVersions.Max(item => item.LastClientSyncVersion);
        }

        /// <summary>
        /// Obtient la dernière version minimum côté serveur du lot de synchronisation
        /// </summary>
        /// <param name="syncTask">Le lot de synchronisation</param>
        /// <returns>La dernière version côté lot</returns>
        public static long GetMinLastServerSyncVersion(this SyncTask syncTask)
        {
            return syncTask.LastSyncVersions.Min(item => item.LastServerSyncVersion);
        }

        /// <summary>
        /// Obtient la dernière version maximum côté serveur du lot de synchronisation
        /// </summary>
        /// <param name="syncTask">Le lot de synchronisation</param>
        /// <returns>La dernière version côté lot</returns>
        public static long GetMaxLastServerSyncVersion(this SyncTask syncTask)
        {
            return syncTask.LastSyncVersions.Max(item => item.LastServerSyncVersion);
        }

        /// <summary>
        /// Donne une valeur à chaque dernier version client du lot de synchronisation
        /// </summary>
        /// <param name="syncTask">Le lot de synchronisation</param>
        /// <param name="value">La valeur à donner</param>
        public static void SetAllLastClientSyncVersions(this SyncTask syncTask, int value)
        {
            // The int value is widened into the long version field, so this setter cannot store
            // values above int.MaxValue.
            foreach (SyncVersions item in syncTask.LastSyncVersions)
            {
                item.LastClientSyncVersion = value;
            }
        }

        /// <summary>
        /// Donne une valeur à chaque dernier version serveur du lot de synchronisation
        /// </summary>
        /// <param name="syncTask">Le lot de synchronisation</param>
        /// <param name="value">La valeur à donner</param>
        public static void SetAllLastServerSyncVersions(this SyncTask syncTask, int value)
        {
            foreach (SyncVersions item in syncTask.LastSyncVersions)
            {
                item.LastServerSyncVersion = value;
            }
        }
    }
}
