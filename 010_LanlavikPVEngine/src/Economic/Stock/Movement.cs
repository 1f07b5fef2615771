/*
 * Models a supply's stock movements as nodes of a time-ordered doubly linked chain and derives
 * stock figures by walking back through PreviousMovement. Invoice, BarterReturn, DivergentIn and
 * IntermedaryExit add stock, while Entry, DivergentOut, Refund and Withdrawal remove it. GetValue
 * and GetGapStock reuse these backward walks to price quantities against recent incoming
 * movements. The links must be set before any of these methods run, as SupplyMovements.BuildLinks
 * does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Economic.Supply;


namespace Lanlavik.PV.Engine.Economic.Stock
{
    public class Movement
    {
        #region Properties
        public Guid Id { get; set; }

        public DateTime Date { get; set; }

        public ItemKind ItemKind { get; set; }

        public Movement PreviousMovement { get; set; }

        public Movement NextMovement { get; set; }

        public decimal Quantity { get; set; }

        public Utility.Supply Supply  { get; set; }

        public decimal? Price { get; set; }

        public Guid HarvestYearId { get; set; }

        public Utility.Farm Farm { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Copies the list because the walk removes farm ids from the set, so the caller's list
        /// stays unchanged.
        /// </summary>
        public decimal GetAfterStock(List<Guid> farmIds)
        {
            return GetAfterStock(new HashSet<Guid>(farmIds));
        }

        /// <summary>
        /// Sums incoming minus outgoing quantities from here back to the start of the chain,
        /// skipping farms not in the set. An IntermedaryExit removes its farm's managed farms as of
        /// its date, so their older movements stop counting. Example: invoice 100 then entry 30 for
        /// one farm gives 100 - 30 = 70.
        /// </summary>
        private decimal GetAfterStock(HashSet<Guid> farmIds)
        {
            var cursor = this;
            decimal debitQuantity = default(decimal);
            decimal creditQuantity = default(decimal);
            while (cursor != null)
            {
                if (!farmIds.Contains(cursor.Farm.Id))
                {
                    cursor = cursor.PreviousMovement;
                    continue;
                }
                switch (cursor.ItemKind)
                {
                    case ItemKind.IntermedaryExit:
                        farmIds.ExceptWith(cursor.Farm.ManagedFarmsIds(cursor.Date));
                        creditQuantity += cursor.Quantity;
                        break;
                    case ItemKind.Invoice:
                    case ItemKind.BarterReturn:
                    case ItemKind.DivergentIn:
                        creditQuantity += cursor.Quantity;
                        break;
                    case ItemKind.Entry:
                    case ItemKind.DivergentOut:
                    case ItemKind.Refund:
                    case ItemKind.Withdrawal:
                        debitQuantity += cursor.Quantity;
                        break;
                }
                cursor = cursor.PreviousMovement;
            }
            return creditQuantity - debitQuantity;
        }

        /// <summary>
        /// Stock just before this movement, or zero when nothing precedes it.
        /// </summary>
        private decimal GetBeforeStock(HashSet<Guid> farmIds)
        {
            if (this.PreviousMovement == null)
                return decimal.Zero;

            return this.PreviousMovement.GetAfterStock(farmIds);
        }

        public decimal GetBeforeStock(List<Guid> farmIds)
        {
            return GetBeforeStock(new HashSet<Guid>(farmIds));
        }

        /// <summary>
        /// Prices a quantity against incoming movements, newest first and across all farms, until
        /// the quantity is used up. A null price counts as zero. Example: 50 units over an invoice
        /// of 30 at 2 and an earlier one of 40 at 3 gives 30*2 + 20*3 = 120.
        /// </summary>
        public decimal GetValue(decimal quantity)
        {
            decimal result = default(decimal);
            var cursor = this;
            while (cursor != null && quantity > decimal.Zero)
            {
                // An IntermedaryExit offers only its uncovered gap, and only when that gap is
                // positive.
                decimal value = cursor.ItemKind == ItemKind.IntermedaryExit ? cursor.GetGapStock() : cursor.Quantity;
                if (cursor.ItemKind == ItemKind.Invoice || (cursor.ItemKind == ItemKind.IntermedaryExit && value > decimal.Zero)
                        || cursor.ItemKind == ItemKind.BarterReturn || cursor.ItemKind == ItemKind.DivergentIn)
                {
                    if (quantity >= value)
                        result += value * (cursor.Price ?? decimal.Zero);
                    else
                        result += quantity * (cursor.Price ?? decimal.Zero);

                    quantity -= value;
                }
                cursor = cursor.PreviousMovement;
            }
            return result;
        }

        /// <summary>
        /// The part of an IntermedaryExit's quantity not covered by existing stock. It is zero for
        /// other kinds and the full quantity when nothing precedes the exit.
        /// </summary>
        public decimal GetGapStock()
        {
            if (ItemKind != ItemKind.IntermedaryExit)
                return decimal.Zero;

            if (this.PreviousMovement == null)
                return Quantity;

            // A purchase farm is covered by the combined stock of its managed farms just before
            // this movement.
            if (this.Farm.IsPurchaseFarm)
                return this.Quantity - GetBeforeStock(Farm.ManagedFarmsIds(this.Date));

            // Otherwise nets the same farm's movements back to and including its previous
            // IntermedaryExit. Example: an exit of 100 preceded by entry 20, invoice 10, then exit
            // 50 gives -20 + 10 + 50 = 40, so the gap is 60.
            var cursor = this.PreviousMovement;
            decimal creditQuantity = default(decimal);
            while (cursor != null)
            {
                if (cursor.Farm.Id != this.Farm.Id)
                {
                    cursor = cursor.PreviousMovement;
                    continue;
                }

                if (cursor.ItemKind == ItemKind.IntermedaryExit)
                {
                    creditQuantity += cursor.Quantity;
                    break;
                }
                switch (cursor.ItemKind)
                {
                    case ItemKind.Invoice:
                    case ItemKind.BarterReturn:
                    case ItemKind.DivergentIn:
                        creditQuantity += cursor.Quantity;
                        break;
                    case ItemKind.Entry:
                    case ItemKind.DivergentOut:
                    case ItemKind.Refund:
                    case ItemKind.Withdrawal:
                        creditQuantity -= cursor.Quantity;
                        break;
                }
                cursor = cursor.PreviousMovement;
            }
            return Quantity - creditQuantity;
        }

        public decimal GetConsumption()
        {
            switch (ItemKind)
            {
                case ItemKind.Entry:
                case ItemKind.Withdrawal:
                    return Quantity;
            }
            return decimal.Zero;
        }

        /// <summary>
        /// Incoming kinds count positive, Refund and DivergentOut count negative, and all other
        /// kinds give zero.
        /// </summary>
        public decimal GetInvoice()
        {
            switch (ItemKind)
            {
                case ItemKind.Invoice:
                case ItemKind.BarterReturn:
                case ItemKind.DivergentIn:
                    return Quantity;
                case ItemKind.Refund:
                case ItemKind.DivergentOut:
                    return -Quantity;
            }
            return decimal.Zero;
        }

        /// <summary>
        /// Returns the price of the newest incoming movement in the given harvest year whose farm
        /// has no PurchaseFarm. The result is null when no movement matches or when that movement's
        /// price is null.
        /// </summary>
        public decimal? GetLastPrice(Guid harvestYearId)
        {
            var cursor = this;
            while (cursor != null)
            {
                if (cursor.ItemKind == ItemKind.Invoice || cursor.ItemKind == ItemKind.BarterReturn || cursor.ItemKind == ItemKind.DivergentIn)
                {
                    if (harvestYearId.IsEqual(cursor.HarvestYearId) && cursor.Farm.PurchaseFarm == null)
                        return cursor.Price;
                }
                cursor = cursor.PreviousMovement;
            }
            return null;
        }
        #endregion

    }
}
