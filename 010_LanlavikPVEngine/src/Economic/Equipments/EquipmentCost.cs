/*
 * Holds cost figures for one equipment in one harvest year: total depreciation, total cost,
 * duration and worked surface, as plain settable properties with no logic.
 */
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Engine.Economic.Equipments;

public class EquipmentCost
{
    public Guid EquipmentId { get; set; }
    public Guid HarvestYearId { get; set; }

    public decimal TotalDepreciation { get; set; }
    public decimal TotalCost { get; set; }
    public decimal Duration { get; set; }
    public decimal WorkedSurface { get; set; }
}
