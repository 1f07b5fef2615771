using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>A farm as lookup lists show it: its group and company, identifiers, city and map aspect.</summary>
    public class LookupFarm : Lanlavik.PV.Common.Lookup.LookupEntity
    {
        public string Name { get; set; }

        public Guid FarmGroupId { get; set; }

        public string FarmGroupName { get; set; }

        public Guid CompanyId { get; set; }

        public string FarmCode { get; set; }

        public string NationalIdentification { get; set; }

        public string PACIdentification { get; set; }

        public Guid CityId { get; set; }

        public string CityName { get; set; }

        public JuridicalStatusKinds JuridicalStatusId { get; set; }

        /// <summary>Whether the farm produces organically (the smallint the farm row holds).</summary>
        public short IsBioProduction { get; set; }

        /// <summary>The farm this one was bought from, if any, and when that last changed.</summary>
        public Guid? PurchaseFarmId { get; set; }

        public DateTime? PurchaseFarmIdLastChange { get; set; }

        public Aspect Aspect { get; set; }

        /// <summary>The addresses of the crop-protection advice tools the farm uses (empty when none).</summary>
        public List<OADPhytoKindFarm> OADPhytoUrls { get; set; }
    }
}
