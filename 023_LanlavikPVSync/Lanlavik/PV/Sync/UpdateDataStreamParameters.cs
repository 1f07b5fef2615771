using System.Collections;
using System.IO;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Sync
{
    /// <summary>
    /// Ce qu'une synchro en flux demande à écrire : le contexte (l'action dit s'il s'agit d'ajouts, de modifications ou de
    /// suppressions) et les entités sérialisées dans le flux.
    /// </summary>
    public class UpdateDataStreamParameters
    {
        public SyncContext SyncContext { get; set; }

        public Stream Stream { get; set; }

        /// <summary>Paramètres propres au concept synchronisé ; null quand il n'en a pas.</summary>
        public SyncStreamParameters SyncStreamParameters { get; set; }

        /// <summary>En reprise de données en conflit : ids des entités à ajouter, modifier et supprimer.</summary>
        public IEnumerable EntityIdsToAdd { get; set; }

        public IEnumerable EntityIdsToUpdate { get; set; }

        public IEnumerable EntityIdsToDelete { get; set; }
    }
}
