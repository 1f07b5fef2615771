using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>
    /// Description of a farm (its PV.Farm row): its farm group and company, codes and register numbers, the organisms
    /// controlling its organic, integrated and irrigated production, its map aspect, and the purchase farm it is linked to.
    /// </summary>
    public class FarmDescription
    {
        /// <summary>Set when the farm is managed (created by the farm itself).</summary>
        public Guid? PurchaseFarmId { get; set; }

        /// <summary>Last change of the purchase farm link; set for managed and purchase farms.</summary>
        public DateTime? PurchaseFarmIdLastChange { get; set; }

        public Guid CompanyId { get; set; }

        public Guid FarmGroupId { get; set; }

        public string FarmGroupName { get; set; }

        /// <summary>Customer id of the farm group (the mobile-only customer ids for the organism's clients).</summary>
        public string FarmGroupCustomerId { get; set; }

        /// <summary>The kind of client the farm group is for the organism.</summary>
        public OrganismClientKinds FarmGroupOrganismClientKind { get; set; }

        public Guid SupportId { get; set; }

        /// <summary>The farm's own code.</summary>
        public string FarmCode { get; set; }

        /// <summary>PAC (CAP) identification of the farm.</summary>
        public string PACIdentification { get; set; }

        // The farm's numbers in the national and provincial registers, and its regional office.
        public string NationalRegisterNumber { get; set; }

        public string ProvincialRegisterNumber { get; set; }

        public int? RegionalOfficeKindId { get; set; }

        // The organisms (and thirds) controlling the organic and the integrated production of the farm.
        public string OrganicFarmingControlsOrganism { get; set; }

        public string IntegratedProductionControlsOrganism { get; set; }

        public string OrganicFarmingControlsThird { get; set; }

        public string IntegratedProductionControlsThird { get; set; }

        // Irrigation: the class of the farm, the organism controlling it and the certificate number.
        public int? IrrigationClassKindId { get; set; }

        public string IrrigationControlsOrganism { get; set; }

        public string IrrigationCertificateNumber { get; set; }

        /// <summary>1 when the farm produces organically.</summary>
        public short IsBioProduction { get; set; }

        public short? EnvironmentalCertificationId { get; set; }

        /// <summary>1 when the farm has the paper option of the advice tool.</summary>
        public short IsOADPaperOption { get; set; }

        /// <summary>How many synchronisation baskets hold the farm.</summary>
        public int? SyncBasketCount { get; set; }

        /// <summary>The synchronisation baskets holding the farm's group (and who holds them).</summary>
        public List<SyncBasketDetail> SyncBasketDetails { get; set; }

        /// <summary>How the farm is drawn on the map.</summary>
        public Aspect Aspect { get; set; }
    }
}
