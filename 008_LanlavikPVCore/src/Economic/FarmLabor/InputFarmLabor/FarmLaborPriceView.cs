using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.FarmLabor;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;

namespace Lanlavik.PV.Core.Economic.FarmLabor.InputFarmLabor
{
    public partial class FarmLaborPriceView : EntityViewBase<FarmLaborPrice>
    {
        /// <summary>
        /// Prix unitaire indicatif de la main d'oeuvre (ha)
        /// </summary>
        [DependOn("FarmLaborPrices[AnyItems].HourPrice")]
        [DependOn("FarmLaborPrices[AnyItems].StartingDate")]
        public decimal? Price
        {
            get
            {
                ItemFarmLaborPriceView farmLaborPrice = GetTodayFarmLaborPriceView();
                return farmLaborPrice?.HourPrice;
            }
            set
            {
                if (FarmLaborPrices.Count == 0)
                {
                    FarmLaborPrices.Add();
                }
                ItemFarmLaborPriceView farmLaborPrice = GetTodayFarmLaborPriceView();
                // No edit is opened when the value is unchanged, so an equal assignment raises no
                // change.
                if (farmLaborPrice != null && farmLaborPrice.HourPrice != value)
                {
                    farmLaborPrice.BeginEdit();
                    farmLaborPrice.HourPrice = value;
                    farmLaborPrice.EndEdit();
                }
            }
        }

        static FarmLaborPriceView()
        {
            // Added once for the type; the deletion is handled by the view whose rows were deleted.
            FarmLaborPricesProperty.DeleteItems += (sender, e) => ((FarmLaborPriceView)e.EntityView).FarmLaborPricesProperty_DeleteItems(sender, e);
        }

        private ItemFarmLaborPriceView GetTodayFarmLaborPriceView()
        {
            if (FarmLaborPrices.Count == 0)
            {
                return null;
            }
            else if (FarmLaborPrices.Count == 1)
            {
                return FarmLaborPrices[0];
            }
            foreach (ItemFarmLaborPriceView item in FarmLaborPrices)
            {
                // A missing start date reads as open to the past and a missing end date as open to
                // the future; both bounds are inclusive.
                DateTime startingDate = item.StartingDate.HasValue ? item.StartingDate.Value : DateTime.MinValue;
                DateTime endingDate = item.EndingDate.HasValue ? item.EndingDate.Value : DateTime.MaxValue;
                if (startingDate <= DateTime.Today && endingDate >= DateTime.Today)
                {
                    return item;
                }
            }
            // With several rows and none covering today, the getter returns null and the setter
            // changes nothing.
            return null;
        }

        /// <summary>
        /// Le filtre ci dessous supprime un item à partir d'un tableau de IDs d'items à supprimer
        /// le fonctionnement est bizard. Il faut donc:
        /// - remettre à null la date de d'application du premier du filtre
        /// - Mettre à jour les dates de fin
        /// </summary>
        private void FarmLaborPricesProperty_DeleteItems(object sender, DeleteItemsEventArgs<ItemFarmLaborPriceView> e)
        {
            if (FarmLaborPrices.Count == 0) return;

            // After a deletion the first remaining row loses its start date, so it covers
            // everything before the next row.
            if(FarmLaborPrices[0].StartingDate != null)
            {
                FarmLaborPrices[0].BeginEdit();
                FarmLaborPrices[0].StartingDate = null;
                FarmLaborPrices[0].EndEdit();
            }

            foreach (ItemFarmLaborPriceView item in FarmLaborPrices)
            {
                item.UpdateEndingDate();
            }            

            // Only the first row is refreshed, after all end dates are recomputed.
            FarmLaborPrices[0].Refresh();
        }
    }
}
