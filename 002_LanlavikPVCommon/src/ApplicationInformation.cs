/*
 * Bundles the domain, farm group, company, country and user the title bar shows, with the number
 * of domains and the farm group Id.
 */
using System;
namespace Lanlavik.PV.Common
{
    /// <summary>What the title bar shows of the connected domain.</summary>
    public class ApplicationInformation
    {
        public int DomainCount { get; set; }

        public string CurrentDomainName { get; set; }

        public string FarmGroupName { get; set; }

        public string CompanyName { get; set; }

        public Guid FarmGroupId { get; set; }

        public string CountryName { get; set; }

        public Lanlavik.Progiciel.Data.Domain.User User { get; set; }
    }
}
