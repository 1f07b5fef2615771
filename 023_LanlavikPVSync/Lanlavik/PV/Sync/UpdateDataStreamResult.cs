using System;
using System.Collections.Generic;
using Lanlavik.ServiceModel.Streaming;

namespace Lanlavik.PV.Sync
{
    /// <summary>
    /// Ce qu'une synchro en flux a écrit : les nombres d'entités ajoutées, modifiées et supprimées, et dans le flux les entités
    /// que le client doit reprendre.
    /// </summary>
    public class UpdateDataStreamResult : StreamResponse
    {
        public int AddedEntitiesCount { get; set; }

        public int UpdatedEntitiesCount { get; set; }

        public int DeletedEntitiesCount { get; set; }

        /// <summary>Ids des entités que le client doit supprimer.</summary>
        public List<Guid> EntityIdsToDelete { get; set; }

        /// <summary>Id de la dernière entité du bloc reçu.</summary>
        public Guid? LastLoadedId { get; set; }
    }
}
