using System.Collections.Generic;

namespace Lanlavik.PV.Sync
{
    /// <summary>
    /// Résultat typé de la mise à jour des données synchronisées d'une entité : ce que le client doit ajouter,
    /// modifier, supprimer ou dont il doit changer l'id, et les compteurs de la synchro.
    /// </summary>
    public class UpdateDataResult<TCollection, TKey>
    {
        public TCollection EntitiesToAdd { get; set; }

        public TCollection EntitiesToUpdate { get; set; }

        public List<TKey> EntityIdsToDelete { get; set; }

        public Dictionary<TKey, TKey> EntityIdsToSwitch { get; set; }

        public SynchronizedElementsInfos SynchronizedElementsInfos { get; set; }
    }
}
