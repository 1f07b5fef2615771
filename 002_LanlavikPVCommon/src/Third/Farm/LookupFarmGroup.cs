/*
 * A LookupEntity that adds a farm group's name, owning company, national identification, city,
 * client kind and customer id.
 */
using System;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>A farm group as lookup lists show it.</summary>
    public class LookupFarmGroup : Lanlavik.PV.Common.Lookup.LookupEntity
    {
        public string Name { get; set; }

        public Guid CompanyId { get; set; }

        public string NationalIdentification { get; set; }

        public string CityName { get; set; }

        public OrganismClientKinds OrganismClientKind { get; set; }

        public string CustomerId { get; set; }
    }
}
