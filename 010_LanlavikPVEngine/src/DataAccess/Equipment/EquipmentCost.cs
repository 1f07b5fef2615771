/*
 * Carries five decimal values for equipment, with no logic of its own: supply, farm labor,
 * supplier and depreciation costs, plus a farm labor duration.
 */
namespace Lanlavik.PV.Engine.DataAccess.Equipment
{
    public sealed class EquipmentCost
    {
        public decimal SupplyCost
        {
            get;
            set;
        }

        public decimal FarmLaborCost
        {
            get;
            set;
        }

        public decimal FarmLaborDuration
        {
            get;
            set;
        }

        public decimal SupplierCost
        {
            get;
            set;
        }

        public decimal DeprecCost
        {
            get;
            set;
        }
    }
}
