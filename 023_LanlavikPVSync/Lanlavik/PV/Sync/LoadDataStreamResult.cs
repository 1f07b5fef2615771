using Lanlavik.PV.Common.Mobility;
using Lanlavik.ServiceModel.Streaming;

namespace Lanlavik.PV.Sync
{
    /// <summary>
    /// Ce qu'une synchro en flux a chargé : les entités sérialisées dans le flux, et les violations rencontrées.
    /// </summary>
    public class LoadDataStreamResult : StreamResponse
    {
        /// <summary>Vrai quand le flux porte des entités.</summary>
        public bool HasData { get; set; }

        /// <summary>Paramètres propres au concept, rendus avec le flux ; null quand il n'en a pas.</summary>
        public SyncStreamParameters SyncStreamParameters { get; set; }
    }
}
