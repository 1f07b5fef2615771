/*
 * WelmeTo farm group record with a domain id, a Guid, a name, a country string and the Guid of its
 * company.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.WelmeTo
{
    public class WelmeToFarmGroup
    {
        public int DomainId { get; set; }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Country { get; set; }

        public Guid CompanyId { get; set; }
    }
}
