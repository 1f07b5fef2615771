namespace Lanlavik.PV.Engine.Economic.Price
{
    using System;
    using Utility;

    /// <summary>
    /// Computed price for one supply in one harvest year, with flags steering its saving.
    /// </summary>
    public class Price
    {
        public Supply Supply { get; private set; }

        /// <summary>
        /// FarmId, the prices and the flags stay at their defaults until set afterwards.
        /// </summary>
        public Price(Supply supply, HarvestYear harvestYear)
        {
            Supply = supply;
            HarvestYear = harvestYear;
        }

        /// <summary>
        /// Indique si le prix HarvestYearPriceCalculation est à jour par rapport aux derniers mouvements de stocks.
        /// Sans paramétrage, un calcul à jour est un calcul compris dans la périodicité.
        /// Dans un calcul en cours, un calcul est à jour si il est postérieur au dernier mouvement de stock.
        /// </summary>
        public bool IsUpdated { get; set; }


        /// <summary>
        /// Récolte correspondant au prix.
        /// </summary>
        public HarvestYear HarvestYear { get; private set; }


        /// <summary>
        /// Prix moyen pondéré des entrées pour la campagne.
        /// Null - aucune entrée pour la campagne.
        /// </summary>
        public decimal? WeightedAveragePrice { get; internal set; }

        /// <summary>
        /// Ce prix doit etre enrtée dans SupplyPrice
        /// </summary>
        public bool IsInSupplyPrice { get; internal set; }

        /// <summary>
        /// Ce prix doit etre sauver
        /// </summary>
        public bool NeedSave { get; internal set; }

        /// <summary>
        /// Prix du reliquat de la campagne.
        /// </summary>
        public decimal EndingStockPrice { get; set; }

        /// <summary>
        /// Id de la serre sur laquelle est calculé le prix des aliments
        /// </summary>
        public Guid FarmId { get; internal set; }

        /// <summary>
        /// Information transmise par SP_BL_PRICE_UPDATE disant que le prix a changé dans la base
        /// Ne pas confondre avec NeedSave qui est responsable de la sauvegarde par SP en mémoire
        /// </summary>
        public bool PriceHasChanged { get; internal set; }
    }
}
