using System.Collections.Generic;

namespace Lanlavik.PV.Sync
{
    /// <summary>
    /// Ce qu'une synchro lit d'une entité : les entités ajoutées et modifiées, les ids des entités supprimées.
    /// </summary>
    public class LoadDataResult<TCollection, TKey>
    {
        public TCollection AddedEntities { get; set; }

        public TCollection UpdatedEntities { get; set; }

        public List<TKey> DeletedEntityIds { get; set; }
    }
}
