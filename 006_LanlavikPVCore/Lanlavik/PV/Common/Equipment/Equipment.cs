using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>An equipment (PV.Equipment): its kind and its guidance settings.</summary>
    public class Equipment
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>Id of the equipment kind (an EquipmentKindKinds value).</summary>
        public int EquipmentKindId { get; set; }

        public EquipmentGuidance EquipmentGuidance { get; set; }

        public string Registration { get; set; }

        public decimal? HorsePower { get; set; }

        public string Comment { get; set; }

        public short IsVisible { get; set; }

        public Guid? FarmGroupId { get; set; }

        public Guid? CompanyId { get; set; }

        public Guid ImageId { get; set; }

        public Guid SupportId { get; set; }

        public short IsSelfPropelled { get; set; }

        public int? Order { get; set; }

        public string ROMANumber { get; set; }

        public DateTime? PurchaseDate { get; set; }

        public DateTime? LastControlDate { get; set; }

        public string ControlReference { get; set; }

        public string ReganipNumber { get; set; }

        public bool? Property { get; set; }

        public bool? ManualApplication { get; set; }

        public Guid? CapacityUnitId { get; set; }

        public decimal? Capacity { get; set; }

        public decimal? PurchaseAmount { get; set; }

        public int? DepreciationHarvestYearCount { get; set; }

        public Guid? PurchaseHarvestYearId { get; set; }

        /// <summary>The maintenances saved with the equipment (none when null).</summary>
        public List<EquipmentMaintenance> EquipmentMaintenances { get; set; }

        /// <summary>The spreading of the equipment over farm groups (loaded with EquipmentInfoLevels.EquipmentRepartitions).</summary>
        public List<EquipmentRepartition> EquipmentRepartitions { get; set; }
    }
}
