/*
 * Describes one maintenance operation on equipment: its date, name, status, comment, supplier and
 * cost, and whether it counts as depreciation.
 */
using System;

namespace Lanlavik.PV.Engine.DataAccess.Equipment
{
    public sealed class EquipmentMaintenanceInfo
    {
        public Guid Id
        {
            get;
            set;
        }

        public bool IsDeprec
        {
            get;
            set;
        }

        public DateTime StartingDate
        {
            get;
            set;
        }

        public string OperationName
        {
            get;
            set;
        }

        /// <summary>
        /// Duration, SupplierCost and HarvestYearCount are nullable, so readers must handle absent
        /// values. StartingDate is not nullable and is DateTime.MinValue when unset.
        /// </summary>
        public decimal? Duration
        {
            get;
            set;
        }

        public string StatusLabel
        {
            get;
            set;
        }

        public string Comment
        {
            get;
            set;
        }

        public string SupplierName
        {
            get;
            set;
        }

        public decimal? SupplierCost
        {
            get;
            set;
        }

        public int? HarvestYearCount
        {
            get;
            set;
        }
    }

  

}
