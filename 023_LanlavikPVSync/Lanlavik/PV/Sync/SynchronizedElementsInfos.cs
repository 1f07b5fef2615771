namespace Lanlavik.PV.Sync
{
    /// <summary>
    /// Nombre d'éléments ajoutés, modifiés et supprimés par une synchro
    /// </summary>
    public class SynchronizedElementsInfos
    {
        public int AddedEntitiesCount { get; set; }

        public int UpdatedEntitiesCount { get; set; }

        public int DeletedEntitiesCount { get; set; }
    }
}
