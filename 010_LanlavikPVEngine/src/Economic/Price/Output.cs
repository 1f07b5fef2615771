namespace Lanlavik.PV.Engine.Economic.Price
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.PV.Common.Economic.Supply;
    using Lanlavik.PV.Engine.Economic.Utility;

    /// <summary>
    /// Une opération de stock correspondant à une sortie stockée (ensilement...).
    /// </summary>
    public class Output
    {
        /// <summary>
        /// Date de la sortie de stock.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Référence vers l'objet Engine de l'aliment sortant.
        /// </summary>
        public Supply Supply { get; internal set; }


        /// <summary>
        /// Récolte correspondant à la sortie de stock.
        /// </summary>
        public HarvestYear HarvestYear { get; set; }


        /// <summary>
        /// Type de sortie de stock (Stocké, Perte, Retour).
        /// </summary>
        public ItemKind ItemKind { get; set; }


        /// <summary>
        /// Quantité sorti de stock. Une sortie pour retour est marqué avec une quantité négative.
        /// </summary>
        public decimal Quantity { get; set; }

        /// <summary>
        /// Prix d'achat de la marchandise. Valeur optionnel pour les sorties. Négatif pour une sortie pour retour.
        /// </summary>
        public decimal? Price { get; set; }

        /// <summary>
        /// Liste des entrées correspondant à cette sorties. Le dictionnaire contient une référence vers l'entrée et la quantité consommée par cette sortie.
        /// </summary>
        public Dictionary<Input, decimal> Origins { get; set; }


        public bool IsReturn
        {
            // Returns are the only kind whose cost uses the output's own Price.
            get { return ItemKind == ItemKind.Return; }
        }


        public Output()
        {
            Origins = new Dictionary<Input, decimal>();
        }

        /// <summary>
        /// Cost of the withdrawal priced at the entries it drew from.
        /// </summary>
        public decimal GetTotalCost()
        {
            decimal totalCost = 0;
            foreach (var origin in Origins)
            {
                // A return needs Price set; Value throws when it is null.
                if (IsReturn)
                {
                    // For a return, the cost is the gap between the entry price and the return
                    // price times the quantity. Example: entry 5, return price -3, 2 units gives
                    // 16.
                    totalCost += ((origin.Key.Price - this.Price.Value)*origin.Value);
                }
                else
                {
                    totalCost += (origin.Key.Price*origin.Value);
                }

            }
            return totalCost;
        }

        public decimal GetAffectedQuantity()
        {
            // Sum of the quantities drawn from entries, which can differ from Quantity.
            return Origins.Values.Sum();
        }
    }
}
