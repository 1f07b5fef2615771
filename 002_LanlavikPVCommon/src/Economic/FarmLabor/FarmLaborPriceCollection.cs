/*
 * A named list type of FarmLaborPrice entries with ordinary List behaviour.
 */
namespace Lanlavik.PV.Common.Economic.FarmLabor
{
    public class FarmLaborPriceCollection : System.Collections.Generic.List<FarmLaborPrice>
    {
    }
}
