/*
 * One supply with its use unit and optional purchase unit. Purchase quantities and prices are
 * converted into the use unit with the factor (1 / PurchaseUnit.Conversion) ×
 * PurchaseUnitConversion × Unit.Conversion.
 */
namespace Lanlavik.PV.Engine.Economic.Utility
{
    using System;

    public class Supply
    {
        public Guid Id { get; set; }

        public String Name { get; set; }

        public Unit Unit { get; set; }

        public Unit PurchaseUnit { get; set; }

        public Decimal? PurchaseUnitConversion { get; set; }

        public Int32 SupplyKindId { get; set; }

        public Guid EconomicItemId { get; set; }

        /// <summary>
        /// Example: PurchaseUnit.Conversion 1000, PurchaseUnitConversion 25 and Unit.Conversion 1
        /// give a factor of 0.025, so quantity 40 becomes 1.
        /// </summary>
        public Decimal ConvertPurchaseQuantity(Decimal quantity)
        {
            // The quantity is returned unchanged when any input of the factor is missing or the
            // purchase unit's conversion is zero.
            if (this.PurchaseUnit != null && this.PurchaseUnit.Conversion != 0.0m && this.PurchaseUnitConversion.HasValue && this.Unit != null)
            {
                return ((1 / PurchaseUnit.Conversion) * (PurchaseUnitConversion.Value) * (this.Unit.Conversion)) * quantity;
            }

            return quantity;
        }

        public Decimal ConvertPurchasePrice(Decimal price)
        {
            if (this.PurchaseUnit != null && this.PurchaseUnit.Conversion != 0.0m && this.PurchaseUnitConversion.HasValue && this.Unit != null)
            {
                Decimal conversion = ((1 / PurchaseUnit.Conversion) * (PurchaseUnitConversion.Value) * (this.Unit.Conversion));

                // The factor is zero when PurchaseUnitConversion or Unit.Conversion is zero; the
                // price is then returned unchanged. Otherwise the price moves opposite to the
                // quantity: with factor 0.025, price 2 becomes 80.
                if(conversion != 0) 
                    return price / conversion;
            }
            return price;
        }

		/// <summary>
		/// This method has no guards. A null PurchaseUnitConversion throws
		/// InvalidOperationException, a null Unit throws NullReferenceException, and a zero divisor
		/// throws DivideByZeroException. Example: price 50, PurchaseUnitConversion 25 and
		/// Unit.Conversion 2 give 50 / 25 / 2 = 1.
		/// </summary>
		public Decimal PurchaseUnitUserToUseUnitRef(Decimal price)
		{
			price = price / this.PurchaseUnitConversion.Value;
			return price / this.Unit.Conversion;
		}
				
        public String BotanicalSpeciesName { get; set; }

        public DateTime? LastDateForUse { get; set; }
    }
}
