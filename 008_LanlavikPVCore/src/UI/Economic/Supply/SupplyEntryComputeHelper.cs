using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice;

namespace Lanlavik.PV.Core.UI.Economic.Supply
{
    /// <summary>
    /// Classe facilitant les calculs en fonction des montants HT / Net HT / % remise.
    /// </summary>
    public static class SupplyEntryComputeHelper
    {
        /// <summary>
        /// Calcul le pourcentage de remise à partir d'un montant brut et du montant de la remise.
        /// </summary>
        /// <param name="grossAmount">Montant HT.</param>
        /// <param name="discountAmount">Montant de la remise.</param>
        /// <returns>Le pourcentage remise.</returns>
        private static decimal? ComputePercentageAmount(decimal? grossAmount, decimal? discountAmount)
        {
            // Percentage is the ratio times 100: gross 200 and discount 30 give 15.
            int substract = 100;

            decimal? percentageAmount = null;

            // A null, zero or negative gross amount yields null rather than dividing; a null
            // discount also propagates to null.
            if (grossAmount > 0)
            {
                decimal? result = discountAmount / grossAmount;

                percentageAmount = result * substract;
            }

            return percentageAmount;
        }

        /// <summary>
        /// Calcule le montant de remise à partir d'un montant brut et du pourcentage de remise.
        /// </summary>
        /// <param name="grossAmount">Montant HT.</param>
        /// <param name="percentageAmount">Pourcentage de remise.</param>
        /// <returns>Le montant de la remise.</returns>
        private static decimal? ComputeDiscountAmount(decimal? grossAmount, decimal? percentageAmount)
        {
            int substract = 100;

            // Percentage 15 becomes 0.15, so gross 200 gives a discount of 30; either value null
            // returns null.
            decimal? temp = percentageAmount / substract;

            if (grossAmount.HasValue &&
                temp.HasValue)
            {
                return (grossAmount * temp);
            }

            return null;
        }

        /// <summary>
        /// Calcul le prix unitaire net HT d'une ligne détaillée d'une ligne de TVA.
        /// </summary>
        /// <param name="itemSupplyEntry">Ligne détaillée d'une ligne.</param>
        /// <returns>Le prix unitaire net HT de la ligne détaillée.</returns>
        public static decimal? ComputeNetPrice(ItemSupplyEntryView itemSupplyEntry)
        {
            // A zero quantity returns null to avoid dividing by zero; a null quantity fails this
            // test and the nulls propagate through the formula instead.
            if (itemSupplyEntry.Quantity == 0)
            {
                return null;
            }

            // Spreads the line discount over the quantity: 4 units at 10 with discount 6 give (40
            // - 6) / 4 = 8.5.
            decimal? result = ((itemSupplyEntry.Quantity * itemSupplyEntry.Price) - itemSupplyEntry.DiscountAmount) / itemSupplyEntry.Quantity;

            return result;
        }

        /// <summary>
        /// Calcul le montant net HT à partir d'un montant brut et du montant de la remise.
        /// </summary>
        /// <param name="grossAmount">Valeur du montant HT.</param>
        /// <param name="discountAmount">Valeur du montant de la remise.</param>
        /// <returns>Le montant NET (HT) soumis à taxe.</returns>
        public static decimal? ComputeNetAmount(decimal? grossAmount, decimal? discountAmount)
        {
            decimal? netAmount = null;

            if (grossAmount.HasValue)
            {
                // A missing discount counts as zero, but a missing gross amount always gives null.
                if (discountAmount.HasValue)
                {
                    netAmount = grossAmount - discountAmount;
                }
                else
                {
                    netAmount = grossAmount;
                }
            }

            return netAmount;
        }

        /// <summary>
        /// Calcul le pourcentage remise d'un montant de remise saisi.
        /// </summary>
        /// <param name="supplyEntryDescription">Valeur de la ligne de TVA.</param>
        /// <returns>Le pourcentage remise.</returns>
        public static decimal? ComputePercentageAmount(SupplyEntryDescriptionView supplyEntryDescription)
        {
            return ComputePercentageAmount(supplyEntryDescription.GrossAmount, supplyEntryDescription.DiscountAmount);
        }

        /// <summary>
        /// Calcul le pourcentage remise d'un montant de remise saisi.
        /// </summary>
        /// <param name="itemSupplyEntry">Valeur de la ligne détaillée.</param>
        /// <returns>Le pourcentage remise.</returns>
        public static decimal? ComputePercentageAmount(ItemSupplyEntryView itemSupplyEntry)
        {
            return ComputePercentageAmount(itemSupplyEntry.GrossAmount, itemSupplyEntry.DiscountAmount);
        }

        /// <summary>
        /// Calcul le montant de la remise à partir d'un montant brut et du pourcentage de remise.
        /// </summary>
        /// <param name="supplyEntryDescription">Valeur de la ligne de TVA.</param>
        /// <returns>Le montant de la remise.</returns>
        public static decimal? ComputeDiscountAmount(SupplyEntryDescriptionView supplyEntryDescription)
        {
            // Unlike the percentage overloads, the discount overloads reject a null argument
            // before reading its properties.
            ParameterHelper.CheckNullParameter(supplyEntryDescription, "supplyEntryDescription");

            return ComputeDiscountAmount(supplyEntryDescription.GrossAmount, supplyEntryDescription.PercentageAmount);
        }

        /// <summary>
        /// Calcul le montant de la remise à partir d'un montant brut et du pourcentage de remise.
        /// </summary>
        /// <param name="itemSupplyEntry">Valeur de la ligne détaillée.</param>
        /// <returns>Le montant de la remise.</returns>
        public static decimal? ComputeDiscountAmount(ItemSupplyEntryView itemSupplyEntry)
        {
            ParameterHelper.CheckNullParameter(itemSupplyEntry, "itemSupplyEntry");

            return ComputeDiscountAmount(itemSupplyEntry.GrossAmount, itemSupplyEntry.PercentageAmount);
        }

        /// <summary>
        /// Calcul le montant net HT d'une ligne de TVA.
        /// </summary>
        /// <param name="supplyEntryDescription">Ligne de TVA.</param>
        /// <returns>Le montant NET (HT) soumis à taxe.</returns>
        public static decimal? ComputeNetAmount(SupplyEntryDescriptionView supplyEntryDescription)
        {
            // Kind 2 negates only the gross amount before subtracting, so gross 100 with discount
            // 10 gives -110.
            if (supplyEntryDescription.SupplyEntryKind == 2)
            {
                return ComputeNetAmount(-supplyEntryDescription.GrossAmount, supplyEntryDescription.DiscountAmount);
            }
            else
            {
                return ComputeNetAmount(supplyEntryDescription.GrossAmount, supplyEntryDescription.DiscountAmount);
            }
        }

        /// <summary>
        /// Calcul le montant net HT d'une ligne détaillée d'une ligne de TVA.
        /// </summary>
        /// <param name="itemSupplyEntry">Ligne détaillée d'une ligne.</param>
        /// <returns>Le montant net HT de la ligne détaillée.</returns>
        public static decimal? ComputeNetAmount(ItemSupplyEntryView itemSupplyEntry)
        {
            return ComputeNetAmount(itemSupplyEntry.GrossAmount, itemSupplyEntry.DiscountAmount);
        }

        /// <summary>
        /// Rebuilds the description's gross, discount, percentage and net totals from its detail
        /// lines; does nothing while LockComputeTotalAmount is set.
        /// </summary>
        public static void ComputeTotalAmount(SupplyEntryView supplyEntry)
        {
            int substract = 100;

            if (supplyEntry.LockComputeTotalAmount)
            {
                return;
            }

            decimal? totalGrossAmount = null;
            decimal? totalDiscountAmount = null;
            decimal? totalNetAmount = null;
            // Each total stays null until a line supplies a value, so null lines are skipped
            // instead of turning the sum to null.
            foreach (ItemSupplyEntryView itemSupplyEntry in supplyEntry.ItemSupplyEntries)
            {
                if (itemSupplyEntry.GrossAmount != null)
                {
                    if (totalGrossAmount == null)
                    {
                        totalGrossAmount = itemSupplyEntry.GrossAmount;
                    }
                    else
                    {
                        totalGrossAmount = totalGrossAmount + itemSupplyEntry.GrossAmount;
                    }
                }

                if (itemSupplyEntry.DiscountAmount != null)
                {
                    if (totalDiscountAmount == null)
                    {
                        totalDiscountAmount = itemSupplyEntry.DiscountAmount;
                    }
                    else
                    {
                        totalDiscountAmount = totalDiscountAmount + itemSupplyEntry.DiscountAmount;
                    }
                }

                if (itemSupplyEntry.NetAmount != null)
                {
                    if (totalNetAmount == null)
                    {
                        totalNetAmount = itemSupplyEntry.NetAmount;
                    }
                    else
                    {
                        totalNetAmount = totalNetAmount + itemSupplyEntry.NetAmount;
                    }
                }
            }

            // The description is put in edit mode before its totals are written; one already
            // editing is left as is.
            if (!supplyEntry.SupplyEntryDescription.IsEditing)
            {
                supplyEntry.SupplyEntryDescription.BeginEdit();
            }

            // With no gross amount on any line, every total on the description is cleared and the
            // net-amount branch below is never reached.
            if (totalGrossAmount == null)
            {
                supplyEntry.SupplyEntryDescription.GrossAmount = null;
                supplyEntry.SupplyEntryDescription.NetAmount = null;
                supplyEntry.SupplyEntryDescription.DiscountAmount = null;
                supplyEntry.SupplyEntryDescription.PercentageAmount = null;
                return;
            }

            if (totalDiscountAmount != null)
            {
                supplyEntry.SupplyEntryDescription.DiscountAmount = totalDiscountAmount;
                if (totalGrossAmount != 0)
                {
                    // Percentage is recomputed from the totals rather than averaged: discounts 10
                    // and 20 on grosses 100 and 300 give 30 / 400 * 100 = 7.5.
                    supplyEntry.SupplyEntryDescription.PercentageAmount = (totalDiscountAmount / totalGrossAmount) * substract;
                }
                else
                {
                    supplyEntry.SupplyEntryDescription.PercentageAmount = null;
                }
            }
            else
            {
                supplyEntry.SupplyEntryDescription.DiscountAmount = null;
                supplyEntry.SupplyEntryDescription.PercentageAmount = null;
            }

            if (totalGrossAmount != null)
            {
                supplyEntry.SupplyEntryDescription.GrossAmount = totalGrossAmount;
            }

            // A null net total leaves the description's net amount, and for kind 2 its gross sign,
            // unchanged.
            if (totalNetAmount != null)
            {
                // For kind 2 both net and gross are set to the negated gross total, so line
                // discounts do not reduce the net amount here.
                if (supplyEntry.SupplyEntryDescription.SupplyEntryKind == 2)
                {
                    supplyEntry.SupplyEntryDescription.NetAmount = -totalGrossAmount;
                    supplyEntry.SupplyEntryDescription.GrossAmount = -totalGrossAmount;
                }
                else
                {
                    supplyEntry.SupplyEntryDescription.NetAmount = totalNetAmount;
                }
            }
        }
    }
}
