using System;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Sync
{
    /// <summary>
    /// Ce qu'une synchro en flux demande à charger : le contexte de synchro, et le bloc voulu (les entités après MinId).
    /// </summary>
    public class LoadDataStreamParameters
    {
        public SyncContext SyncContext { get; set; }

        /// <summary>Id de la dernière entité du bloc précédent ; null pour le premier bloc.</summary>
        public Guid? MinId { get; set; }

        /// <summary>Vrai quand le chargement se fait par blocs (seuil de saisie).</summary>
        public bool RespectThreshold { get; set; }
    }
}
