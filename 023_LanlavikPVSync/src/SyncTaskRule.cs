namespace Lanlavik.PV.Sync
{
    using Lanlavik.PV.Common.Sync;
    using System.Linq;

    /// <summary>
    /// Règles sur les tâches de synchronisation
    /// </summary>
    public static class SyncTaskRule
    {
        /// <summary>
        /// Indique si toutes les dernières version client du lot de synchronisation sont égales
        /// </summary>
        /// <param name="syncTask">Le lot de synchronisation</param>
        /// <returns>Vrai si les dernière version client sont toutes égales</returns>
        public static bool AreAllLastClientSyncVersionsEqual(this SyncTask syncTask)
        {
            // An empty LastSyncVersions returns true because Any is false and First is never
            // evaluated.
            return !syncTask.LastSyncVersions.Any(item => item.LastClientSyncVersion != syncTask.LastSyncVersions.First().LastClientSyncVersion);
        }

        /// <summary>
        /// Indique si toutes les dernières version serveur du lot de synchronisation sont égales
        /// </summary>
        /// <param name="syncTask">Le lot de synchronisation</param>
        /// <returns>Vrai si les dernière version serveur sont toutes égales</returns>
        public static bool AreAllLastServerSyncVersionsEqual(this SyncTask syncTask)
        {
            return !syncTask.LastSyncVersions.Any(item => item.LastServerSyncVersion != syncTask.LastSyncVersions.First().LastServerSyncVersion);
        }

        /// <summary>
        /// Indique si toutes les dernières version client du lot de synchronisation sont égales a une valeur donnée
        /// </summary>
        /// <param name="syncTask">Le lot de synchronisation</param>
        /// <param name="value">La valeur a tester</param>
        /// <returns>Vrai si les dernière version client sont toutes égales à la valeur donnée</returns>
        public static bool AreAllLastClientSyncVersionsEqualTo(this SyncTask syncTask, int value)
        {
            // Because all values are equal, the minimum equals every value. For example, {5,5}
            // compared with 5 gives true.
            if (!syncTask.AreAllLastClientSyncVersionsEqual())
            {
                return false;
            }

            return syncTask.GetMinLastClientSyncVersion() == value;
        }

        /// <summary>
        /// Indique si toutes les dernières version serveur du lot de synchronisation sont égales a une valeur donnée
        /// </summary>
        /// <param name="syncTask">Le lot de synchronisation</param>
        /// <param name="value">La valeur a tester</param>
        /// <returns>Vrai si les dernière version serveur sont toutes égales à la valeur donnée</returns>
        public static bool AreAllLastServerSyncVersionsEqualTo(this SyncTask syncTask, int value)
        {
            // Same check on the server side; an empty task passes the equality test and then
            // throws in Min.
            if(!syncTask.AreAllLastServerSyncVersionsEqual())
            {
                return false;
            }

            return syncTask.GetMinLastServerSyncVersion() == value;
        }
    }
}
