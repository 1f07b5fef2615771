/*
 * A named list type of EffluentStockSynthesis entries, behaving as a plain List.
 */
namespace Lanlavik.PV.Common.Fertilizing.EffluentStock
{
    public class EffluentStockSynthesisCollection : System.Collections.Generic.List<EffluentStockSynthesis>
    {
    }
}
