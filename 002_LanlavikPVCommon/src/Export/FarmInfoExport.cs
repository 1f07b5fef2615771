using System;

namespace Lanlavik.PV.Common.Export
{
    /// <summary>A farm as an export reads it: its identifiers (PACAGE, SIRET), farm group, company and country.</summary>
    public class FarmInfoExport
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>PAC identification of the farm (PV.Farm.PACIdentification).</summary>
        public string Pacage { get; set; }

        /// <summary>National identification of the farm's third (PV.Third.NationalIdentification).</summary>
        public string Siret { get; set; }

        public Guid FarmGroupId { get; set; }

        public Guid CompanyId { get; set; }

        public string CountryCodeISO { get; set; }
    }
}
