/*
 * One unit row; Supply multiplies and divides by Conversion when converting purchase quantities
 * and prices.
 */
namespace Lanlavik.PV.Engine.Economic.Utility
{
    using System;

    public class Unit
    {
		public Guid Id { get; set; }

		public Decimal Conversion { get; set; }

		public String Symbol { get; set; }

		public String Name { get; set; }

		public String UnitKindCode { get; set; }
    }
}
