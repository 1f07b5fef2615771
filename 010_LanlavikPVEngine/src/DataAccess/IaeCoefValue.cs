/*
 * Pairs a value with its coefficient for one IaeKindId.
 */
namespace Lanlavik.PV.Engine.DataAccess
{
    public class IaeCoefValue
    {
        public int IaeKindId { get; set; }
        public decimal Value { get; set; }
        public decimal Coefficient { get; set; }
    }
}
