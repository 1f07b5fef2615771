/*
 * Groups the inputs for loading equipment costs: the equipment ids and kind, a period given by
 * kind and optional dates or a harvest year, a farm, a depreciation display flag and a supply cost
 * kind.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic;
using System;
using System.Collections.Generic;
namespace Lanlavik.PV.Engine.DataAccess.Equipment
{
    public sealed class LoadEquipmentCostsParameters
    {
        public IEnumerable<Guid>        EquipmentIds        { get; set; }
        public int                      EquipmentKindId     { get; set; }
        public PeriodKind               PeriodKind          { get; set; }
        /// <summary>
        /// Both bounds are nullable, and this class enforces no order between them.
        /// </summary>
        public Nullable<DateTime>       StartingDate        { get; set; }
        public Nullable<DateTime>       EndingDate          { get; set; }
        public Guid                     HarvestYearId       { get; set; }
        public Guid                     FarmId              { get; set; }
        public bool                     DisplayDepreciation { get; set; }
        public SupplyCostKind           SupplyCostKind      { get; set; }
    }
}
