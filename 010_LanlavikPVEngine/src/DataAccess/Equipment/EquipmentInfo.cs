/*
 * Carries identifying data for one piece of equipment: its id, name and registration, plus a
 * control reference and purchase and last-control dates. The dates are nullable, so a missing date
 * stays null instead of DateTime.MinValue.
 */
using Lanlavik.PV.Common;
using System;
namespace Lanlavik.PV.Engine.DataAccess.Equipment
{
    public sealed class EquipmentInfo
    {
        public Guid Id
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Registration
        {
            get;
            set;
        }


        public DateTime? PurchaseDate
        {
            get;
            set;
        }

        public DateTime? LastControlDate
        {
            get;
            set;
        }

        public String ControlReference
        {
            get;
            set;
        }
    }
}
