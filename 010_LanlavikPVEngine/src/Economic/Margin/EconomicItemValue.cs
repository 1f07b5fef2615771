/*
 * Holds one decimal amount of an economic item for one support.
 */
namespace Lanlavik.PV.Engine.Economic.Margin
{
    public class EconomicItemValue
    {
        public EconomicItem EconomicItem { get; set; }
        public Support Support { get; set; }
        public decimal Value { get; set; }
    }
}
