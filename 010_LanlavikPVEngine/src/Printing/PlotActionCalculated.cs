/*
 * Holds one action's printing values as settable properties: counts, integer indicators, a volume,
 * dates and preformatted text. The class has no behaviour of its own. Nothing here computes or
 * checks these values; whatever fills the object sets them. Readers must allow for the defaults
 * noted below.
 */
using System;

namespace Lanlavik.PV.Engine.Printing
{
    public class PlotActionCalculated
    {
        /// <summary>
        /// This is the only numeric property with a non-zero default; every other number,
        /// DrenchVolumeByHa included, starts at zero until set.
        /// </summary>
        public decimal SurfaceUnitConversion { get; set; } = 10000;

        public int WaterSupplyNumber { get; set; }
        public int SeedSupplyNumber { get; set; }
        public int FertiSupplyNumber { get; set; }
        public int MineralFertiSupplyNumber { get; set; }
        public int OrderNumberOrganicFertiAction { get; set; }
        public int OrderNumberMineralFertiAction { get; set; }

        public int OrganicFertiSupplyNumber { get; set; }
        public int PhytoSupplyNumber { get; set; }
        public int HarvestSupplyNumber { get; set; }
        public int SupplyNumber { get; set; }
        /// <summary>
        /// These content indicators are ints rather than bools, so nothing in this class keeps them
        /// to 0 or 1.
        /// </summary>
        public int HasNContent { get; set; }
        public int HasPContent { get; set; }
        public int HasKContent { get; set; }
        public int HasMgContent { get; set; }
        public int HasSContent { get; set; }
        public int HasCaContent { get; set; }
        public decimal DrenchVolumeByHa { get; set; }
        public int MaxDAR { get; set; }
        public int OtherSupplyNumber { get; set; }
        public int EquipmentNumber { get; set; }
        public int ThirdNumber { get; set; }
        public int OtherSupplyWithoutWaterSupplyKindNumber { get; set; }
        /// <summary>
        /// The planned indicators follow the same int pattern as the HasNContent group and also
        /// start at zero.
        /// </summary>
        public int HasNContentPlanned { get; set; }
        public int HasPContentPlanned { get; set; }
        public int HasKContentPlanned { get; set; }
        public int MaxDAR1 { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value reads as default(DateTime), whereas GrazingDate below
        /// reads as null when unset.
        /// </summary>
        public DateTime PossibleHarvestDate1 { get; set; }
        public DateTime? GrazingDate { get; set; }
        /// <summary>
        /// Most text properties start as empty strings so they can be concatenated or printed
        /// without a null check.
        /// </summary>
        public string Thirds { get; set; } = string.Empty;
        public string ThirdsMultiRows { get; set; } = string.Empty;
        public string Equipments { get; set; } = string.Empty;

        public string ThirdOrders { get; set; } = string.Empty;
        public string EquipmentOrders { get; set; } = string.Empty;
        public string CadastralPlotOrders { get; set; } = string.Empty;

        public string ThirdsWithDuration { get; set; } = string.Empty;
        public string ThirdsWithPatentino { get; set; } = string.Empty;
        public string ThirdsWithPatentinoExpirationDate { get; set; } = string.Empty;
        public string ShortThirdsWithPatentino { get; set; } = string.Empty;

        /// <summary>
        /// Grouped horse power by equipments
        /// </summary>
        public string EquipmentHorsePower { get; set; } = string.Empty;

        /// <summary>
        /// Grouped capacity by equipments
        /// </summary>
        public string EquipmentCapacity { get; set; } = string.Empty;

        /// <summary>
        /// This property has no initializer, so it reads as null until assigned, unlike most other
        /// text properties here.
        /// </summary>
        public string SeedQuantities { get; set; }
        public string ActiveSubstanceQuantity { get; set; } = string.Empty;
        public string FarmLaborName { get; set; } = string.Empty;
        public string FarmLaborCertificate { get; set; } = string.Empty;
        public string AgronomistName { get; set; } = string.Empty;
        public string AgronomistAgreement { get; set; } = string.Empty;
        public string NationalIdWorkContractors { get; set; } = string.Empty;
        /// <summary>
        /// This property also has no initializer, so callers must handle null here.
        /// </summary>
        public string EquipmentsProperty { get; set; }

        /// <summary>
        /// Also an int rather than a bool, with a default of zero.
        /// </summary>
        public int IsSeedTreatment { get; set; }
    }
}
