namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Représentation d'un élement FertiListDataItem chargé dnas le cache
    /// </summary>
    public class FertiListDataItem
    {
        /// <summary>
        /// Identifiant de l'item chargé depuis la base
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Code de l'item chargé depuis la base
        /// </summary>
        public string Code { get; set; }
    }
}
