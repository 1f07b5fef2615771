/*
 * Groups the inputs for loading equipment kinds. It matches the cost parameters but has no
 * equipment kind or supply cost kind, keeping the ids, period, harvest year, farm and depreciation
 * flag.
 */
using Lanlavik.PV.Common;
using System;
using System.Collections.Generic;
namespace Lanlavik.PV.Engine.DataAccess.Equipment
{
    public sealed class LoadEquipmentKindsParameters
    {
        public IEnumerable<Guid>        EquipmentIds        { get; set; }
        public PeriodKind               PeriodKind          { get; set; }
        public Nullable<DateTime>       StartingDate        { get; set; }
        public Nullable<DateTime>       EndingDate          { get; set; }
        public Guid                     HarvestYearId       { get; set; }
        public Guid                     FarmId              { get; set; }
        public bool                     DisplayDepreciation { get; set; }
    }
}
