using System.Collections;
using System.Collections.Generic;

namespace Lanlavik.PV.Sync
{
    /// <summary>
    /// Résultat de la mise à jour des données synchronisées : ce que le client doit ajouter, modifier, supprimer
    /// ou dont il doit changer l'id, et les compteurs de la synchro
    /// </summary>
    public class UpdateDataResult
    {
        public IEnumerable EntitiesToAdd { get; set; }

        public IEnumerable EntitiesToUpdate { get; set; }

        public IEnumerable EntityIdsToDelete { get; set; }

        public Dictionary<object, object> EntityIdsToSwitch { get; set; }

        public SynchronizedElementsInfos SynchronizedElementsInfos { get; set; }
    }
}
