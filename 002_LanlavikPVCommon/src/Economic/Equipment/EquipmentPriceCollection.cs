/*
 * A named list type holding EquipmentPrice items, with ordinary List behaviour.
 */
namespace Lanlavik.PV.Common.Economic.Equipment
{
    public class EquipmentPriceCollection : System.Collections.Generic.List<EquipmentPrice>
    {
    }
}
