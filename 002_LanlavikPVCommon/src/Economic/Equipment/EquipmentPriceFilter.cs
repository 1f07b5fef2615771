/*
 * An equipment price filter that adds no criteria to those it inherits from FilterBase.
 */
namespace Lanlavik.PV.Common.Economic.Equipment
{
    public class EquipmentPriceFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
    }
}
